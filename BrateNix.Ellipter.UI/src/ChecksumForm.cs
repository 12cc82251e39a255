/*
 * Shows the CRC-16 and CRC-32 of the text in the input box and recomputes both on every
 * TextChanged event. The constructor builds the controls and then clears the input. Clearing it
 * fires the handler once, so both read-only result boxes start filled.
 */
namespace BrateNix.Ellipter.UI
{
	using System;
	using System.Globalization;
	using System.Windows.Forms;

	/// <summary>
	/// CRC checksum calculator form.
	/// </summary>
	public class ChecksumForm : Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblString;
		private System.Windows.Forms.TextBox txtString;
		private System.Windows.Forms.TextBox txtChecksum;
		private System.Windows.Forms.Label lblChecksum;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.TextBox txtChecksum32;
		private System.Windows.Forms.Label lblChecksum32;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ChecksumForm()
		{
			this.InitializeComponent();
			// This must follow InitializeComponent, which wires TextChanged. Replacing the
			// designer placeholder text raises that event, so OnStringChanged runs once and the
			// result boxes show the checksums of the empty string.
			this.txtString.Text = string.Empty;
		}
		
		/// <summary>
		/// Event handler for string change notifications.
		/// </summary>
		/// <param name="sender">Sender of this event.</param>
		/// <param name="e">Event arguments.</param>
		private void OnStringChanged(object sender, EventArgs e)
		{
			// Both values are formatted with the invariant culture so the digits read the same
			// under any regional setting. Each keystroke recomputes both checksums over the whole
			// string.
			this.txtChecksum.Text = Crc16Calculator.ComputeChecksum16(this.txtString.Text).ToString(CultureInfo.InvariantCulture);			
			this.txtChecksum32.Text = Crc32Calculator.ComputeCrc32(this.txtString.Text).ToString(CultureInfo.InvariantCulture);
		}
		
		/// <summary>
		/// Event handler for close button clicks.
		/// </summary>
		/// <param name="sender">Sender of this event.</param>
		/// <param name="e">Event arguments.</param>
		private void OnCloseClicked(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (this.components != null) {
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChecksumForm));
			this.lblString = new System.Windows.Forms.Label();
			this.txtString = new System.Windows.Forms.TextBox();
			this.txtChecksum = new System.Windows.Forms.TextBox();
			this.lblChecksum = new System.Windows.Forms.Label();
			this.btnClose = new System.Windows.Forms.Button();
			this.txtChecksum32 = new System.Windows.Forms.TextBox();
			this.lblChecksum32 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblString
			// 
			this.lblString.AutoSize = true;
			this.lblString.Location = new System.Drawing.Point(12, 9);
			this.lblString.Name = "lblString";
			this.lblString.Size = new System.Drawing.Size(114, 13);
			this.lblString.TabIndex = 0;
			this.lblString.Text = "String to calculate CRC:";
			// 
			// txtString
			// 
			this.txtString.Location = new System.Drawing.Point(12, 25);
			this.txtString.Name = "txtString";
			this.txtString.Size = new System.Drawing.Size(364, 20);
			this.txtString.TabIndex = 1;
			this.txtString.Text = "txtString";
			this.txtString.TextChanged += new System.EventHandler(this.OnStringChanged);
			// 
			// txtChecksum
			// 
			this.txtChecksum.Location = new System.Drawing.Point(12, 71);
			this.txtChecksum.Name = "txtChecksum";
			this.txtChecksum.ReadOnly = true;
			this.txtChecksum.Size = new System.Drawing.Size(162, 20);
			this.txtChecksum.TabIndex = 3;
			// 
			// lblChecksum
			// 
			this.lblChecksum.AutoSize = true;
			this.lblChecksum.Location = new System.Drawing.Point(12, 55);
			this.lblChecksum.Name = "lblChecksum";
			this.lblChecksum.Size = new System.Drawing.Size(125, 13);
			this.lblChecksum.TabIndex = 2;
			this.lblChecksum.Text = "CRC-16 Result:";
			// 
			// btnClose
			// 
			this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnClose.Location = new System.Drawing.Point(298, 109);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 4;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.OnCloseClicked);
			// 
			// txtChecksum32
			// 
			this.txtChecksum32.Location = new System.Drawing.Point(211, 71);
			this.txtChecksum32.Name = "txtChecksum32";
			this.txtChecksum32.ReadOnly = true;
			this.txtChecksum32.Size = new System.Drawing.Size(162, 20);
			this.txtChecksum32.TabIndex = 6;
			// 
			// lblChecksum32
			// 
			this.lblChecksum32.AutoSize = true;
			this.lblChecksum32.Location = new System.Drawing.Point(211, 55);
			this.lblChecksum32.Name = "lblChecksum32";
			this.lblChecksum32.Size = new System.Drawing.Size(125, 13);
			this.lblChecksum32.TabIndex = 5;
			this.lblChecksum32.Text = "CRC-32 Result:";
			// 
			// ChecksumForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(385, 144);
			this.Controls.Add(this.txtChecksum32);
			this.Controls.Add(this.lblChecksum32);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.txtChecksum);
			this.Controls.Add(this.lblChecksum);
			this.Controls.Add(this.txtString);
			this.Controls.Add(this.lblString);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChecksumForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "CRC Checksum";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
