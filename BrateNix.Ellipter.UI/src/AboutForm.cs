namespace BrateNix.Ellipter.UI
{
	using System.Drawing;
	using System.Windows.Forms;
	using BrateNix.Licensing;

	/// <summary>
	/// Product, library version, developer registration and this machine's ID.
	/// </summary>
	public class AboutForm : Form
	{
		public AboutForm(string machineID, SerialsManager manager)
		{
			// Registration state is read once, when the dialog is built.
			var text = new Label
			{
				Dock = DockStyle.Fill,
				Padding = new Padding(12),
				Text = string.Format("{0}\r\nLibrary version {1}\r\n{2}\r\n\r\nMachine ID: {3}",
					RefResources.RProductName, SerialsManager.LibraryVersion,
					manager.IsDeveloperRegistered() ? "Registered to " + manager.DeveloperName : "No developer is registered.",
					machineID)
			};
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			// Docking runs from the last added control back: the button takes the bottom first,
			// and the label fills the rest.
			Controls.Add(text);
			Controls.Add(ok);
			AcceptButton = ok;
			ClientSize = new Size(320, 160);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "About " + RefResources.RProductName;
		}
	}
}
