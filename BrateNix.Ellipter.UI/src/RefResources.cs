namespace BrateNix.Ellipter.UI
{
	/// <summary>
	/// Texts of the key generator's windows.
	/// </summary>
	internal static class RefResources
	{
		public const string RProductName = "Ellipter";
		public const string SUntitled = "Untitled";
		public const string SProjectType = "Ellipter project";
		public const string SProjectFileType = "Ellipter project (*.{0})|*.{0}|All files (*.*)|*.*";
		public const string STXTFileType = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
		public const string SCancel = "Cancel";
		public const string SCreateProducts = "Create Serials";
		public const string SSave = "Save";
		public const string SSaveProject = "Save project";
		public const string SOpenProject = "Open project";
		public const string SProjectSavedOK = "The project was saved.";
		public const string SDoYouWantToSaveTheProject = "Do you want to save the project?";
		public const string SKeyInformationIsMissing = "Generate or type a private key first.";
		public const string SPublicKeyRequired = "A public key is needed to validate a serial.";
		public const string SValidationFieldIsEmpty = "Type the serial to validate.";
		public const string SKeyIsValid = "The serial is valid.";
		public const string SDoesNotExpire = "Does not expire";
		public const string SSerialLogIsEmpty = "The serials log is empty.";
		public const string SSaveSerialsDialogTitle = "Save serials log";
		public const string SSerialLogSuccess = "The serials log was saved.";
		public const string STitleInformation = "Information";
		public const string STitleInvalidData = "Validation";
		public const string ETitleUnableToAccess = "Unable to access the file";
		public const string EAnErrorOccurred = "An error occurred";
		public const string EInvalidKey = "Invalid serial";
		public const string EError = "Error";
		public const string EBrowserManualFailed = "Could not open a browser; visit {0} yourself. ";
	}
}
