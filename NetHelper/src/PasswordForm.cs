using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Asks for a password.
/// </summary>
class PasswordForm : Form
{
	TextBox password = new TextBox { UseSystemPasswordChar = true };

	public PasswordForm()
	{
		ClientSize = new Size(281, 70);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		StartPosition = FormStartPosition.CenterScreen;
		password.SetBounds(12, 9, 257, 20);
		Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
		Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
		ok.SetBounds(113, 38, 75, 23);
		cancel.SetBounds(194, 38, 75, 23);
		Controls.AddRange(new Control[] { password, ok, cancel });
		AcceptButton = ok;
		CancelButton = cancel;
	}

	/// <summary>
	/// The password entered, or null when the dialog is cancelled.
	/// </summary>
	public string PromptPassword()
	{
		using (this)
			return ShowDialog() == DialogResult.OK ? password.Text : null;
	}
}
