/*
 * Collects a developer name and key, checks them through the given SerialsManager, and saves them
 * to settings only when registration succeeds. The constructor prefills both fields from saved
 * settings and shows the machine ID. OK, which is also the Accept button, closes with
 * DialogResult.OK on success. Cancel or Escape closes with DialogResult.Cancel.
 */
namespace BrateNix.Ellipter.UI
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.Windows.Forms;
	using BrateNix.Licensing;

	/// <summary>
	/// Developer key management form.
	/// </summary>
	public class DeveloperKeyForm : Form
	{
		/// <summary>
		/// Serial manager instance.
		/// </summary>
		private readonly SerialsManager manager;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Button btnKeyOk;
		private System.Windows.Forms.Button btnKeyCancel;
		private System.Windows.Forms.Label lblDeveloperName;
		private System.Windows.Forms.TextBox txtKey;
		private System.Windows.Forms.LinkLabel linkRegister;
		private System.Windows.Forms.TextBox txtMachineID;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblMachIDError;

		/// <summary>
		/// Initializes a new instance of the <see cref="DeveloperKeyForm"/> class.
		/// </summary>
		/// <param name="manager">Serial manager instance to use.</param>
		public DeveloperKeyForm(SerialsManager manager)
		{
			this.InitializeComponent();
			// The manager is kept for the registration check in OnKeyRefresh and the Mono test in
			// OnLinkClicked.
			this.manager = manager;

			this.txtKey.Text = SettingsManager.Get("DeveloperKey", string.Empty);
			this.txtName.Text = SettingsManager.Get("DeveloperName", string.Empty);
			try {
				this.txtMachineID.Text = SerialsManager.GetMachineID().ToString(
					CultureInfo.InvariantCulture);
			}
			catch(Exception ex) {
				// On failure the read-only box holds the exception message in place of an ID, and
				// the hidden red label is shown.
				this.txtMachineID.Text = ex.Message;
				this.lblMachIDError.Visible = true;
			}
		}
				
		/// <summary>
		/// Event handler for key refresh events.
		/// </summary>
		/// <param name="sender">Sender of this event.</param>
		/// <param name="e">Event arguments.</param>
		private void OnKeyRefresh(object sender, EventArgs e)
		{
			try {
				// Get strings...
				string key = this.txtKey.Text.Trim();
				string name;
					
				// Check for name and the right serial format.
				name = this.txtName.Text.Trim();
				// The name is checked before the key, so with both blank only the name prompt
				// appears. The form stays open after either prompt.
				if (string.IsNullOrEmpty(name)) {
					MessageBox.Show("Please type developer name.", "Ellipter",
						MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}				
				if (string.IsNullOrEmpty(key)) {
					MessageBox.Show("Please, type a enter a key.", "Developer key",
						MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
				// Validate them.
				if (this.manager.RegisterDeveloper(name, key) == false) {
					// A false result becomes a SerialException so it shows in the same error box
					// as one raised inside the block, and nothing is saved.
					throw new SerialException("Invalid developer key.");
				}
					
				// Store setting.
				SettingsManager.Set("DeveloperKey", key);
				SettingsManager.Set("DeveloperName", name);
				// This is reached only after registration succeeded and both settings were stored.
				// Setting OK before Close makes ShowDialog return OK to the caller. If storing
				// throws, the generic handler reports it and the form stays open.
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
			catch(SerialException ex) {
				// Serial invalid message.
				MessageBox.Show(ex.Message, "Developer key",
					MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch {
				// Generic error message.
				MessageBox.Show("Some error was encoutered, use cancel instead?",
					"Developer key", MessageBoxButtons.OK, MessageBoxIcon.Hand);				
			}
		}
		
		/// <summary>
		/// Event handler for cancel events.
		/// </summary>
		/// <param name="sender">Sender of this event.</param>
		/// <param name="e">Event arguments.</param>
		private void OnCancel(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
		
		/// <summary>
		/// Event handler for link label clicks.
		/// </summary>
		/// <param name="sender">Sender of this event.</param>
		/// <param name="e">Event arguments.</param>
		private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			string website = "http://www.vendor.example/";
			// Under Mono the link opens a different site than the default.
			if (this.manager.IsMono) {
				website = "http://www.mono-project.com/";
			}
			// Just try to open the website.
			try {
				// If the system cannot open the address, the message below names it so the user
				// can visit it by hand.
				Process.Start(website);
			}
			catch {
				MessageBox.Show(string.Format(
					CultureInfo.InvariantCulture,
					"Visit '{0}' to get developer key. Could not open this site automatically.",
					website), "Developer key");
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeveloperKeyForm));
			this.txtName = new System.Windows.Forms.TextBox();
			this.btnKeyOk = new System.Windows.Forms.Button();
			this.btnKeyCancel = new System.Windows.Forms.Button();
			this.lblDeveloperName = new System.Windows.Forms.Label();
			this.txtKey = new System.Windows.Forms.TextBox();
			this.linkRegister = new System.Windows.Forms.LinkLabel();
			this.txtMachineID = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.lblMachIDError = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// txtName
			// 
			this.txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.txtName.Location = new System.Drawing.Point(9, 28);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(489, 20);
			this.txtName.TabIndex = 1;
			// 
			// btnKeyOk
			// 
			this.btnKeyOk.Anchor = AnchorStyles.Bottom;
			this.btnKeyOk.Location = new System.Drawing.Point(345, 130);
			this.btnKeyOk.Name = "btnKeyOk";
			this.btnKeyOk.Size = new System.Drawing.Size(75, 23);
			this.btnKeyOk.TabIndex = 3;
			this.btnKeyOk.Text = "OK";
			this.btnKeyOk.UseVisualStyleBackColor = true;
			this.btnKeyOk.Click += new System.EventHandler(this.OnKeyRefresh);
			// 
			// btnKeyCancel
			// 
			this.btnKeyCancel.Anchor = AnchorStyles.Bottom;
			this.btnKeyCancel.DialogResult = DialogResult.Cancel;
			this.btnKeyCancel.Location = new System.Drawing.Point(426, 130);
			this.btnKeyCancel.Name = "btnKeyCancel";
			this.btnKeyCancel.Size = new System.Drawing.Size(75, 23);
			this.btnKeyCancel.TabIndex = 4;
			this.btnKeyCancel.Text = "Cancel";
			this.btnKeyCancel.UseVisualStyleBackColor = true;
			this.btnKeyCancel.Click += new System.EventHandler(this.OnCancel);
			// 
			// lblDeveloperName
			// 
			this.lblDeveloperName.AutoSize = true;
			this.lblDeveloperName.Location = new System.Drawing.Point(9, 9);
			this.lblDeveloperName.Name = "lblDeveloperName";
			this.lblDeveloperName.Size = new System.Drawing.Size(35, 13);
			this.lblDeveloperName.TabIndex = 0;
			this.lblDeveloperName.Text = "Name";
			// 
			// txtKey
			// 
			this.txtKey.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.txtKey.Location = new System.Drawing.Point(9, 73);
			this.txtKey.Name = "txtKey";
			this.txtKey.Size = new System.Drawing.Size(489, 20);
			this.txtKey.TabIndex = 2;
			// 
			// linkRegister
			// 
			this.linkRegister.AutoSize = true;
			this.linkRegister.Location = new System.Drawing.Point(9, 56);
			this.linkRegister.Name = "linkRegister";
			this.linkRegister.Size = new System.Drawing.Size(107, 13);
			this.linkRegister.TabIndex = 5;
			this.linkRegister.TabStop = true;
			this.linkRegister.Text = "Developer website...";
			this.linkRegister.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkClicked);
			// 
			// txtMachineID
			// 
			this.txtMachineID.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.txtMachineID.Location = new System.Drawing.Point(86, 101);
			this.txtMachineID.Name = "txtMachineID";
			this.txtMachineID.ReadOnly = true;
			this.txtMachineID.Size = new System.Drawing.Size(151, 20);
			this.txtMachineID.TabIndex = 8;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(9, 106);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(68, 13);
			this.label2.TabIndex = 7;
			this.label2.Text = "Machine ID:";
			// 
			// lblMachIDError
			// 
			this.lblMachIDError.AutoSize = true;
			this.lblMachIDError.ForeColor = System.Drawing.Color.Red;
			this.lblMachIDError.Location = new System.Drawing.Point(9, 130);
			this.lblMachIDError.Name = "lblMachIDError";
			this.lblMachIDError.Size = new System.Drawing.Size(216, 13);
			this.lblMachIDError.TabIndex = 9;
			this.lblMachIDError.Text = "Failed to read machine ID, refer to user guide.";
			this.lblMachIDError.Visible = false;
			// 
			// DeveloperKeyForm
			// 
			this.AcceptButton = this.btnKeyOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnKeyCancel;
			this.ClientSize = new System.Drawing.Size(513, 165);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.txtKey);
			this.Controls.Add(this.lblMachIDError);
			this.Controls.Add(this.txtMachineID);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnKeyCancel);
			this.Controls.Add(this.btnKeyOk);
			this.Controls.Add(this.linkRegister);
			this.Controls.Add(this.lblDeveloperName);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeveloperKeyForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Developer key";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
