/*
 * Main window of a serial-number tool. It builds a SerialsManager from the developer name and key
 * held in SettingsManager plus the strength picked in the combo, generates key pairs, creates
 * serials over a consecutive ID range, and validates a pasted serial with the public key. Each
 * created serial arrives through the SerialCreated event, is split into dash-separated groups and
 * appended to the log box, while the count and start-ID boxes step down and up. Project state
 * round-trips as XML through ProjectData: DumpState feeds saves, OnLoadState applies loads, and a
 * DirtyValidator over the input controls decides whether CloseAll offers to save. Window placement
 * and the last project path persist through SettingsManager.
 */
#pragma warning disable 1591

namespace BrateNix.Ellipter.UI
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using BrateNix.Licensing;
	using Validation.DirtyValidation;


	/// <summary>
	/// 
	/// </summary>
	public partial class MainForm : Form
	{
		#region Constants & Members
		/// <summary>
		/// 
		/// </summary>
		public const string ProjectFileExtension = "ell";

		private const string SettingsManagerKey	= "Ellipter";

		private const string SettingsManagerGroup = "BrateNix";

		private const string FAQDocumentPath = @"../Help/FAQ.chm";

		private const string DocumentationPath = @"../Help/Ellipter.chm";

		private const string OnlineDocumentation = @"http://product-help.example/docs";

		/// <summary>
		/// Flipped on each press of the create button, so the same button both starts a run and,
		/// pressed again during it, stops it.
		/// </summary>
		private bool _isProcessing;

		// If not null a project file is in use and it should be updated when the save command is used
		private string _currentProjectFile;

		private DirtyValidator _dirtyValidator;

		/// <summary>
		/// Snapshot taken when a run starts: this field holds the serial count and the next one the
		/// starting ID, so the "Last" link can put both back after the run has stepped them.
		/// </summary>
		private decimal _fromIDMinValue = 10;
		private decimal _fromIDMaxValue = 128;
		
		private SerialsManager _serialsManager;

		/// <summary>
		/// Key pairs typed or generated per strength, keyed by combo index plus a suffix, e.g.
		/// "2PAIRPUBLIC" and "2PAIRPRIVATE", so switching strength and back restores that
		/// strength's keys.
		/// </summary>
		private readonly Dictionary<string, string> _keysCache = new Dictionary<string, string>();
		/// <summary>
		/// Set while OnSecretStrengthComboChanged fills the key boxes, so their TextChanged handler
		/// does not write those values back into the cache.
		/// </summary>
		private bool m_SettingupKeyPair;
		#endregion Constants & Members

		#region Initialization & Disposal
		/// <summary>
		/// 
		/// </summary>
		public MainForm(string[] args)
		{
			this.InitializeComponent();

			// Goes through the property setter, which sets the window title to the untitled form.
			this.CurrentProjectFile = null;

			// Check if arguments were passed. If so, consider the first argument as a project file and ignore everything else.
			if (args.Length > 0 && File.Exists(args[0]))
			{
				// A project loaded here runs before PrepareDirtyValidation, which is why
				// OpenProject checks the validator for null.
				this.OpenProject(args[0]);
			}
			else
			{
				// Check if a project file associated with the current environment is available.
				var lastProjectFileOpened = SettingsManager.Get("LastProjectOpened", String.Empty);
				if (lastProjectFileOpened.Length > 0)
				{
					this.OpenProject(lastProjectFileOpened);
				}
			}
			
			// Check if a strength has been selected
			if (m_SecretStrengthCombo.SelectedIndex < 0)
			{
				// Index 1 maps to KeyStrength value 0; index 0 is "Default", which builds the
				// manager without a strength.
				m_SecretStrengthCombo.SelectedIndex = 1;
			}

			// Initializes the key generator
			this.RecreateKeyPair();
			// Built after any project has been loaded, so the validator starts from the loaded
			// values.
			this.PrepareDirtyValidation();

			var state = SettingsManager.Get<FormWindowState>(@"WindowState", this.WindowState);
			this.WindowState = state;
			// A maximized window keeps its stored state only; location and size apply just to
			// normal windows.
			if (state != FormWindowState.Maximized)
			{
				Location = SettingsManager.Get<Point>(@"Location", Location);
				Size = SettingsManager.Get("WindowSize", Size);
			}
		}

		/// <summary>
		/// Replaces the manager on every call; combo index 0 or -1 uses the constructor without
		/// strength, any other index n passes KeyStrength n-1, e.g. index 3 gives strength 2.
		/// </summary>
		private void RecreateKeyPair()
		{
			if (m_SecretStrengthCombo.SelectedIndex == 0 ||
				m_SecretStrengthCombo.SelectedIndex == -1)
			{
				var key = SettingsManager.Get(@"DeveloperName", String.Empty);
				var signature = SettingsManager.Get(@"DeveloperKey", String.Empty);

				_serialsManager = new SerialsManager(key, signature);
			}
			else
			{
				var key = SettingsManager.Get(@"DeveloperName", String.Empty);
				var signature = SettingsManager.Get(@"DeveloperKey", String.Empty);
				var keyStrength = (KeyStrength) (m_SecretStrengthCombo.SelectedIndex - 1);

				_serialsManager = new SerialsManager(key, signature, keyStrength);
			}

			// The picker range follows the new manager, since each manager supplies its own
			// expiration bounds.
			m_ActiveUntilPicker.MaxDate = _serialsManager.MaxExpirationDate;
			m_ActiveUntilPicker.MinDate = _serialsManager.MinExpirationDate;
			// Each new manager needs its own subscription, or created serials would no longer
			// reach the log box.
			_serialsManager.SerialCreated += OnSerialCreated;
		}

		/// <summary>
		/// Edits in these nine controls count as unsaved content for CloseAll; DoSaveProject and
		/// OpenProject call Refresh to mark the current values as saved.
		/// </summary>
		private void PrepareDirtyValidation()
		{
			_dirtyValidator = new Validation.DirtyValidation.DirtyValidator();
			_dirtyValidator.AddSourceControl( new TextBoxSource( m_PrivateKeyText ) );
			_dirtyValidator.AddSourceControl( new TextBoxSource( m_PublicKeyText ) );
			_dirtyValidator.AddSourceControl( new TextBoxSource( m_ProductInfoText ) );
			_dirtyValidator.AddSourceControl( new TextBoxSource( m_SerialsText ) );	
			_dirtyValidator.AddSourceControl( new TextBoxSource( m_SerialToValidateText ) );
			_dirtyValidator.AddSourceControl( new NumericUpDownSource( m_FromID ) );
			_dirtyValidator.AddSourceControl( new NumericUpDownSource( m_SerialsToGenerate ) );
			_dirtyValidator.AddSourceControl( new NumericUpDownSource( m_DelimitEvery ) );
			_dirtyValidator.AddSourceControl( new ComboBoxSource( m_SecretStrengthCombo ) );
		}
		#endregion Initialization & Disposal


		#region Misc Event Handlers
		private void OnSerialCreated(object sender, SerialCreatedEventArgs e)
		{
			var serial = e.Serial;
			var delimitEvery = (int) m_DelimitEvery.Value;

			// Insert a delimiter after every group of characters.
			if (delimitEvery > 0 && delimitEvery < serial.Length - 1)
			{
				for (var index = 0; delimitEvery * (index + 1) + index < serial.Length; index++)
				{
					serial = serial.Insert(delimitEvery * (index + 1) + index, "-");
				}
			}

			m_SerialsText.Text = m_SerialsText.Text + serial + Environment.NewLine;
			// Stepping both boxes per serial leaves them showing the remaining count and the next
			// unused ID, so a cancelled run can be resumed from where it stopped.
			m_SerialsToGenerate.Value--;
			m_FromID.Value++;

			// Pumps pending window messages so the log repaints and a second press of the create
			// button can reach OnCreateProductClick and stop the run.
			Application.DoEvents();
		}

		/// <summary>
		/// Asks the current manager for a new pair; setting the boxes fires
		/// OnPrivateKeyTextChanged, which caches the pair under the current strength.
		/// </summary>
		private void OnGenerateKeyClick(object sender, EventArgs e)
		{
			_serialsManager.CreatePrivatePublicKeys();
			m_PrivateKeyText.Text = _serialsManager.PrivateKey;
			m_PublicKeyText.Text = _serialsManager.PublicKey;
		}

		private void OnCreateProductClick(object sender, EventArgs e)
		{
			try
			{
				// The toggled value decides the branch: false means a run is in progress and this
				// press stops it.
				bool state = _isProcessing = !_isProcessing;

				if (state == false)
				{
					_serialsManager.StopCreatingSerials();
				}
				else
				{
					// At this point a creation process is in action.
			
					if (m_PrivateKeyText.Text.Trim().Length == 0)
					{
						MessageBox.Show(RefResources.SKeyInformationIsMissing);
						_isProcessing = false;
						return;
					}

					// The create button stays enabled because it is not in EnableUserInterface,
					// and its caption becomes the cancel text.
					EnableUserInterface = false;
					m_CreateProductBtn.Text = RefResources.SCancel;

					// Set the private key.
					_serialsManager.PrivateKey = m_PrivateKeyText.Text;

					if (m_SerialsToGenerate.Value >= 1)
					{
						// Captured before CreateSerials, since OnSerialCreated changes both boxes
						// during the run.
						_fromIDMinValue = m_SerialsToGenerate.Value;
						_fromIDMaxValue = m_FromID.Value;

						if (m_ActiveUntilCheck.Checked)
						{
							// The range is inclusive: start 128 with a count of 10 gives IDs 128
							// to 137; the arguments are read before any serial is created.
							_serialsManager.CreateSerials(	(long)m_FromID.Value, 
								(long)(m_SerialsToGenerate.Value + m_FromID.Value - 1), 
								m_ActiveUntilPicker.Value,
								m_ProductInfoText.Text);
						}
						else
						{
							_serialsManager.CreateSerials(	(long)m_FromID.Value, 
								(long)(m_SerialsToGenerate.Value + m_FromID.Value - 1), 
								m_ProductInfoText.Text);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, RefResources.EAnErrorOccurred, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// At this point the process is complete.
			EnableUserInterface = true;
			m_CreateProductBtn.Text = RefResources.SCreateProducts;
			_isProcessing = false;
		}

		/// <summary>
		/// Write-only switch over the inputs that must not change during a run; the create button
		/// is left out so it can serve as cancel.
		/// </summary>
		private bool EnableUserInterface
		{
			set
			{
				m_FromID.Enabled =
					m_SerialsToGenerate.Enabled =
					m_ProductInfoText.Enabled =
					m_PrivateKeyText.Enabled =
					m_PublicKeyText.Enabled =
					m_GenerateKeyBtn.Enabled =
					m_ValidateBtn.Enabled =
					m_ClearLogBtn.Enabled =
					m_DelimitEvery.Enabled = 
					m_DeveloperKeyLink.Enabled = value;
			}
		}

		private void OnValidateKeyClick(object sender, EventArgs e)
		{
			try
			{
				if (m_PublicKeyText.Text.Trim().Length == 0)
				{
					MessageBox.Show(RefResources.SPublicKeyRequired);
					return;
				}

				if (m_SerialToValidateText.Text.Trim().Length == 0)
				{
					MessageBox.Show(RefResources.SValidationFieldIsEmpty);
					return;
				}

				var serial = m_SerialToValidateText.Text.Trim();

				// The typed public key is pushed into the manager on every validation, so edits in
				// the box take effect without regenerating.
				_serialsManager.PublicKey = m_PublicKeyText.Text;

				if (_serialsManager.IsValid(serial))
				{
					// ID, info and expiry are only read after IsValid succeeds; an invalid serial
					// leaves the previous results in the read-only boxes.
					var id = _serialsManager.GetID(serial);
					var info = _serialsManager.GetInfo(serial);

					m_KeyIDText.Text = id.ToString(CultureInfo.InvariantCulture);
					m_KeyInfoText.Text = info;
					if (_serialsManager.HasExpirationDate(serial))
					{
						var sd = _serialsManager.GetExpirationDate(serial);
						m_ActiveUntilText.Text = sd.ToShortDateString();
					}
					else
					{
						m_ActiveUntilText.Text = RefResources.SDoesNotExpire;	
					}
					MessageBox.Show(RefResources.SKeyIsValid, RefResources.STitleInvalidData, MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				MessageBox.Show(RefResources.EInvalidKey, RefResources.EAnErrorOccurred, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, RefResources.EInvalidKey, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void OnClearLog(object sender, EventArgs e)
		{
			m_SerialsText.Text = null;
		}

		private void OnDeveloperKeyLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Puts back the count and starting ID captured when the last run began, undoing the
			// stepping done by OnSerialCreated.
			m_SerialsToGenerate.Value = _fromIDMinValue;
			m_FromID.Value = _fromIDMaxValue;
		}

		private void OnExitMenu(object sender, EventArgs e)
		{
			this.Close();
		}

		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			// Called on every close; answering No to the save prompt discards changes, and there
			// is no option that keeps the window open.
			this.CloseAll();
		}

		private void OnLoadState(ProjectData projectData)
		{
			if (projectData.KeyStrength.HasValue)
			{
				// Inverse of the mapping in DumpState: stored strength n selects index n+1, a
				// missing strength selects "Default".
				m_SecretStrengthCombo.SelectedIndex = ((int) projectData.KeyStrength.Value) + 1;
			}
			else
			{
				m_SecretStrengthCombo.SelectedIndex = 0;
			}

			// The combo is set first because its change handler loads cached keys into these
			// boxes; assigning the project's keys afterwards overrides them.
			m_PrivateKeyText.Text = projectData.PrivateKey;
			m_PublicKeyText.Text = projectData.PublicKey;
			m_FromID.Value = (decimal) projectData.StartFromID;
			m_SerialsToGenerate.Value = (decimal) projectData.SerialsToGenerate;
			m_ProductInfoText.Text = projectData.ProductInfo;
			m_DelimitEvery.Value = (decimal) projectData.DelimitEvery;
			m_SerialsText.Lines = projectData.Serials;
			m_SerialToValidateText.Text = projectData.SerialToValidate;
			m_ActiveUntilCheck.Checked = projectData.Expires;
			m_ActiveUntilPicker.Value = projectData.ExpirationDate;
		}

		private ProjectData DumpState()
		{
			var result = new ProjectData
			             	{
			             		PrivateKey = m_PrivateKeyText.Text,
			             		PublicKey = m_PublicKeyText.Text,
			             		StartFromID = (long) m_FromID.Value,
			             		SerialsToGenerate = (int) m_SerialsToGenerate.Value,
			             		ProductInfo = m_ProductInfoText.Text,
			             		DelimitEvery = (int) m_DelimitEvery.Value,
			             		Serials = m_SerialsText.Lines,
								SerialToValidate = m_SerialToValidateText.Text,
								Expires = m_ActiveUntilCheck.Checked,
								ExpirationDate = m_ActiveUntilPicker.Value,
			             		KeyStrength = m_SecretStrengthCombo.SelectedIndex != 0 ? (KeyStrength?) (m_SecretStrengthCombo.SelectedIndex - 1) : null
			             	};

			return result;
		}
		private void OnSaveProjectAs(object sender, EventArgs e)
		{
			this.SaveProjectAs();
		}

		private void SaveProjectAs()
		{
			try
			{
				var saveDialog = new SaveFileDialog
				                 	{
				                 		Title = RefResources.SSaveProject,
				                 		CheckFileExists = false,
				                 		CheckPathExists = true,
				                 		AddExtension = true,
				                 		DefaultExt = MainForm.ProjectFileExtension,
				                 		Filter = String.Format(RefResources.SProjectFileType, MainForm.ProjectFileExtension),
				                 		RestoreDirectory = true
				                 	};

				// Check the save dialog box
				if (saveDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}

				var fileName = saveDialog.FileName;
				// The title and current file only change after a successful write, so a failed
				// save leaves the previous file in use.
				this.DoSaveProject(fileName);
				this.CurrentProjectFile = fileName;
				MessageBox.Show(RefResources.SProjectSavedOK, RefResources.STitleInformation, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unable to save the project. " + ex.Message, RefResources.STitleInformation, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void DoSaveProject(string fileName)
		{
			var xmlSerializer = new XmlSerializer(typeof (ProjectData));

			// Overwrites any existing file rather than appending.
			using (var writer = new StreamWriter(fileName, false))
			{
				xmlSerializer.Serialize(writer, DumpState());
			}

			// Remember the last file that was used for easy access next time.
			SettingsManager.Set("LastProjectOpened", fileName);
			// Marks the saved values as the clean baseline, so CloseAll stops prompting until the
			// next edit.
			_dirtyValidator.Refresh();
		}

		/// <summary>
		/// Loads a project file into the form.
		/// </summary>
		public void OpenProject(string fileName)
		{
			var xmlSerializer = new XmlSerializer(typeof (ProjectData));

			using (var reader = new StreamReader(fileName))
			{
				// OnLoadState sets the controls, which fires their change handlers, including
				// key-pair recreation through the strength combo.
				OnLoadState((ProjectData) xmlSerializer.Deserialize(reader));
			}

			this.CurrentProjectFile = fileName;
			// Before the form is set up, the validator is made after the project is loaded.
			if (_dirtyValidator != null)
			{
				_dirtyValidator.Refresh();
			}
		}

		private void OnOpenProject(object sender, EventArgs e)
		{
			var projectFileName = String.Empty;
			try
			{
				var openProjectDialog = new OpenFileDialog
				                        	{
				                        		Title = RefResources.SOpenProject,
				                        		CheckFileExists = true,
				                        		CheckPathExists = true,
				                        		AddExtension = true,
				                        		DefaultExt = ".xml",
				                        		Filter = String.Format(RefResources.SProjectFileType, MainForm.ProjectFileExtension, "xml"),
				                        		RestoreDirectory = true,
				                        		Multiselect = false
				                        	};

				if (openProjectDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}

				// Lets the user save the current project before it is replaced.
				this.CloseAll();
				projectFileName = openProjectDialog.FileName;

				this.OpenProject(projectFileName);
				SettingsManager.Set(@"LastProjectOpened", projectFileName);
			}
			catch (Exception ex)
			{
				MessageBox.Show(RefResources.SOpenProject + ex.Message, RefResources.STitleInformation, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void OnSaveProject(object sender, EventArgs args)
		{
			try
			{
				// Saves in place when a file is known, otherwise falls back to the Save As dialog.
				if (CurrentProjectFile != null)
				{
					this.DoSaveProject(CurrentProjectFile);
				}
				else
				{
					this.SaveProjectAs();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Unable to save the project. " + ex.Message, RefResources.ETitleUnableToAccess, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void CloseAll()
		{
			// Keep the previous window size / position.
			if (WindowState != FormWindowState.Minimized)
			{
				SettingsManager.Set<FormWindowState>(@"WindowState", WindowState);
				if (WindowState != FormWindowState.Maximized)
				{
					SettingsManager.Set(@"Location", Location);
					SettingsManager.Set(@"WindowSize", Size);
				}
			}

			if (ContentIsDirty)
			{
				var dr = MessageBox.Show(RefResources.SDoYouWantToSaveTheProject, RefResources.SSave, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (dr == DialogResult.Yes)
				{
					// Same in-place or Save As choice as OnSaveProject; cancelling the Save As
					// dialog skips saving.
					if (CurrentProjectFile != null)
					{
						this.DoSaveProject(CurrentProjectFile);
					}
					else
					{
						this.SaveProjectAs();					
					}
				}
			}
		}

		private bool ContentIsDirty
		{
			get
			{
				return _dirtyValidator.IsDirty;
			}
		}

		private void OnNewProject(object sender, EventArgs e)
		{
			// Offers to save first; CloseAll also stores the window placement.
			this.CloseAll();

			CurrentProjectFile = null;
			// Index 2 selects KeyStrength 1; the change handler loads any cached pair, then
			// clearing the key boxes also clears that cached pair through OnPrivateKeyTextChanged.
			m_SecretStrengthCombo.SelectedIndex = 2;
			m_PrivateKeyText.Text = null;
			m_PublicKeyText.Text = null;
			m_ProductInfoText.Text = null;
			m_SerialsText.Text = null;
		}

		/// <summary>
		/// 
		/// </summary>
		public string CurrentProjectFile
		{
			get
			{
				return _currentProjectFile;
			}
			// Besides storing the path, the setter rebuilds the window title from the file name,
			// or the untitled text when null, plus the library version.
			set
			{
				_currentProjectFile = value;
				if (null == _currentProjectFile)
				{
					this.Text = String.Format("{0} [{1}] - {2}", RefResources.RProductName, RefResources.SUntitled, SerialsManager.LibraryVersion);
					return;
				}
				var fileInfo = new FileInfo(_currentProjectFile);

				this.Text = String.Format("{0} [{1}] - {2}", fileInfo.Name, RefResources.SProjectType, SerialsManager.LibraryVersion);
			}
		}
		#endregion Main Event Handlers

		#region Help & About / Misc Data Output
		private void OnAboutMenu(object sender, EventArgs e)
		{
			string machineID;

			try
			{
				// Get the machine ID.
				machineID = SerialsManager.GetMachineID().ToString(CultureInfo.InvariantCulture);
			}
			catch (Exception ex)
			{
				// The error text is shown in place of the ID so the About box still opens.
				machineID = ex.Message;
			}

			new AboutForm(machineID, _serialsManager).ShowDialog();
		}

		private void OnDeveloperKeyMenu(object sender, EventArgs e)
		{
			var developerKeyForm = new DeveloperKeyForm(_serialsManager);
			developerKeyForm.ShowDialog();
		}

		private void OnInstallationFAQClick(object sender, EventArgs e)
		{
			try
			{
				// The relative path is resolved against the current working directory, and the
				// file opens with its associated program.
				Process.Start(new FileInfo(MainForm.FAQDocumentPath).FullName);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, RefResources.EError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void OnActiveUntilCheckChanged(object sender, EventArgs e)
		{
			m_ActiveUntilPicker.Enabled = m_ActiveUntilCheck.Checked;
		}

		private void OnSaveLogClick(object sender, EventArgs e)
		{
			try
			{
				// Trimmed text is saved, so a log that is only whitespace counts as empty.
				var toSave = m_SerialsText.Text.Trim();

				if ( toSave.Length == 0 )
				{
					MessageBox.Show( RefResources.SSerialLogIsEmpty, RefResources.STitleInformation, MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
					return;
				}

				SaveFileDialog saveSerialsDialog;

				saveSerialsDialog = new SaveFileDialog();
				saveSerialsDialog.Title = RefResources.SSaveSerialsDialogTitle;
				saveSerialsDialog.CheckFileExists = false;
				saveSerialsDialog.CheckPathExists = true;
				saveSerialsDialog.AddExtension = true;
				saveSerialsDialog.DefaultExt = "txt";
				saveSerialsDialog.Filter = string.Format( RefResources.STXTFileType );
				saveSerialsDialog.RestoreDirectory = true;

				if ( saveSerialsDialog.ShowDialog() != DialogResult.OK )
				{
					return;
				}

				var fileName = saveSerialsDialog.FileName;
				using ( var sw = new StreamWriter( fileName, false ) )
				{
					sw.Write( toSave );
				}

				MessageBox.Show( RefResources.SSerialLogSuccess, RefResources.STitleInformation, MessageBoxButtons.OK, MessageBoxIcon.Information );
			}
			catch ( Exception ex )
			{
				MessageBox.Show( ex.Message, RefResources.STitleInformation, MessageBoxButtons.OK, MessageBoxIcon.Hand );
			}
		}

		private void OnDocumentationClick(object sender, EventArgs e)
		{
			try
			{
				Process.Start(new FileInfo(MainForm.DocumentationPath).FullName);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, RefResources.EError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void OnOnlineDocumentationClick(object sender, EventArgs e)
		{
			try
			{
				Process.Start(MainForm.OnlineDocumentation);
			}
			catch
			{
				try
				{
					// Fallback that hands the address to the shell's URL protocol handler when
					// starting it directly fails.
					Process.Start("rundll32.exe", "url.dll,FileProtocolHandler " + MainForm.OnlineDocumentation);
				}
				catch (Exception ex)
				{
					MessageBox.Show(String.Format(RefResources.EBrowserManualFailed, MainForm.OnlineDocumentation) + ex.Message, RefResources.EError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			
		}

		private void OnChecksumMenu(object sender, EventArgs e)
		{
			new ChecksumForm().ShowDialog();
		}

		private void OnSecretStrengthComboChanged(object sender, EventArgs e)
		{
			try
			{
				m_SettingupKeyPair = true;
				
				// Rebuilds the manager for the new strength before filling the keys, so generation
				// and validation use the selected strength.
				this.RecreateKeyPair();

				string key;

				// TryGetValue leaves the key null when no pair is cached for this index, which
				// clears the box.
				_keysCache.TryGetValue(m_SecretStrengthCombo.SelectedIndex + @"PAIRPUBLIC", out key);
				m_PublicKeyText.Text = key;

				_keysCache.TryGetValue(m_SecretStrengthCombo.SelectedIndex + @"PAIRPRIVATE", out key);
				m_PrivateKeyText.Text = key;
			}
			finally
			{
				m_SettingupKeyPair = false;
			}
		}

		private void OnPrivateKeyTextChanged(object sender, EventArgs e)
		{
			if (m_SettingupKeyPair)
			{
				return;
			}

			// Both key boxes are wired to this handler, so a change in either stores the whole
			// pair under the current strength.
			_keysCache[m_SecretStrengthCombo.SelectedIndex + @"PAIRPUBLIC"] = m_PublicKeyText.Text;
			_keysCache[m_SecretStrengthCombo.SelectedIndex + @"PAIRPRIVATE"] = m_PrivateKeyText.Text;
		}
		private void OnMachineIDMenu(object sender, EventArgs e)
		{
			new MachineForm().ShowDialog();
		}
		#endregion Help & About / Misc Data Output
	}
}
	#pragma warning restore 1591
