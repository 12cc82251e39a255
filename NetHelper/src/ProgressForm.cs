using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The post-installer's window: a status line over a progress bar.
/// </summary>
class ProgressForm : Form
{
	Label status = new Label();
	ProgressBar progress = new ProgressBar();

	public ProgressForm()
	{
		ClientSize = new Size(281, 67);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		StartPosition = FormStartPosition.CenterScreen;
		status.SetBounds(12, 9, 257, 13);
		progress.SetBounds(12, 32, 257, 23);
		Controls.Add(status);
		Controls.Add(progress);
	}

	/// <summary>
	/// The handler runs when the window is being closed.
	/// </summary>
	public void AddConfirmed(EventHandler handler)
	{
		FormClosing += (sender, e) => handler(sender, e);
	}

	public void SetStatusText(string text)
	{
		status.Text = text;
	}

	public void SetProgress(int value)
	{
		progress.Value = Math.Max(progress.Minimum, Math.Min(progress.Maximum, value));
	}
}
