#pragma warning disable 1591

namespace BrateNix.Ellipter.UI
{
	partial class MainForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.m_PrivateKeyLabel = new System.Windows.Forms.Label();
			this.m_PublicKeyLabel = new System.Windows.Forms.Label();
			this.m_GenerateKeyBtn = new System.Windows.Forms.Button();
			this.m_KeysGroup = new System.Windows.Forms.GroupBox();
			this.m_SecretStrengthCombo = new System.Windows.Forms.ComboBox();
			this.m_SecretStrengthLabel = new System.Windows.Forms.Label();
			this.m_KeysHintLabel = new System.Windows.Forms.Label();
			this.m_PrivateKeyText = new System.Windows.Forms.TextBox();
			this.m_PublicKeyText = new System.Windows.Forms.TextBox();
			this.m_SerialsGroup = new System.Windows.Forms.GroupBox();
			this.m_CreateProductBtn = new System.Windows.Forms.Button();
			this.m_ClearLogBtn = new System.Windows.Forms.Button();
			this.m_ActiveUntilCheck = new System.Windows.Forms.CheckBox();
			this.m_ActiveUntilPicker = new System.Windows.Forms.DateTimePicker();
			this.m_DeveloperKeyLink = new System.Windows.Forms.LinkLabel();
			this.m_CharactersLabel = new System.Windows.Forms.Label();
			this.m_DelimitEveryLabel = new System.Windows.Forms.Label();
			this.m_DelimitEvery = new System.Windows.Forms.NumericUpDown();
			this.m_ProductInfoText = new System.Windows.Forms.TextBox();
			this.m_ProductInfoLabel = new System.Windows.Forms.Label();
			this.m_FromIDLabel = new System.Windows.Forms.Label();
			this.m_FromID = new System.Windows.Forms.NumericUpDown();
			this.m_SerialsToGenerateLabel = new System.Windows.Forms.Label();
			this.m_SerialsToGenerate = new System.Windows.Forms.NumericUpDown();
			this.m_SerialsText = new System.Windows.Forms.TextBox();
			this.m_SerialsLabel = new System.Windows.Forms.Label();
			this.m_ValidationGroup = new System.Windows.Forms.GroupBox();
			this.m_ActiveUntilText = new System.Windows.Forms.TextBox();
			this.m_ActiveUntilLabel = new System.Windows.Forms.Label();
			this.m_KeyInfoText = new System.Windows.Forms.TextBox();
			this.m_KeyInfoLabel = new System.Windows.Forms.Label();
			this.m_KeyIDText = new System.Windows.Forms.TextBox();
			this.m_KeyIDLabel = new System.Windows.Forms.Label();
			this.m_ValidateBtn = new System.Windows.Forms.Button();
			this.m_SerialToValidateText = new System.Windows.Forms.TextBox();
			this.m_SerialToValidateLabel = new System.Windows.Forms.Label();
			this.m_MainMenu = new System.Windows.Forms.MenuStrip();
			this.m_FileMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_NewProjectMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_SaveProjectMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_SaveProjectAsMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_OpenProjectMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_FileSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.m_SaveLogMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_FileSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.m_ExitMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_ToolsMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_ChecksumMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_HelpMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_DocumentationMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_InstallationFAQMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_OnlineDocumentationMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_HelpSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.m_DeveloperKeyMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_AboutMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_MachineIDMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_KeysGroup.SuspendLayout();
			this.m_SerialsGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_DelimitEvery)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_FromID)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_SerialsToGenerate)).BeginInit();
			this.m_ValidationGroup.SuspendLayout();
			this.m_MainMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_PrivateKeyLabel
			// 
			this.m_PrivateKeyLabel.Location = new System.Drawing.Point(6, 41);
			this.m_PrivateKeyLabel.Name = "m_PrivateKeyLabel";
			this.m_PrivateKeyLabel.Size = new System.Drawing.Size(78, 13);
			this.m_PrivateKeyLabel.TabIndex = 0;
			this.m_PrivateKeyLabel.Text = "Private Key:";
			this.m_PrivateKeyLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// m_PublicKeyLabel
			// 
			this.m_PublicKeyLabel.Location = new System.Drawing.Point(6, 66);
			this.m_PublicKeyLabel.Name = "m_PublicKeyLabel";
			this.m_PublicKeyLabel.Size = new System.Drawing.Size(78, 13);
			this.m_PublicKeyLabel.TabIndex = 2;
			this.m_PublicKeyLabel.Text = "Public Key:";
			this.m_PublicKeyLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// m_GenerateKeyBtn
			// 
			this.m_GenerateKeyBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_GenerateKeyBtn.Location = new System.Drawing.Point(529, 92);
			this.m_GenerateKeyBtn.Name = "m_GenerateKeyBtn";
			this.m_GenerateKeyBtn.Size = new System.Drawing.Size(123, 23);
			this.m_GenerateKeyBtn.TabIndex = 3;
			this.m_GenerateKeyBtn.Text = "Generate Keys";
			this.m_GenerateKeyBtn.UseVisualStyleBackColor = true;
			this.m_GenerateKeyBtn.Click += new System.EventHandler(this.OnGenerateKeyClick);
			// 
			// m_KeysGroup
			// 
			this.m_KeysGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_KeysGroup.Controls.Add(this.m_SecretStrengthCombo);
			this.m_KeysGroup.Controls.Add(this.m_SecretStrengthLabel);
			this.m_KeysGroup.Controls.Add(this.m_KeysHintLabel);
			this.m_KeysGroup.Controls.Add(this.m_GenerateKeyBtn);
			this.m_KeysGroup.Controls.Add(this.m_PrivateKeyText);
			this.m_KeysGroup.Controls.Add(this.m_PublicKeyText);
			this.m_KeysGroup.Controls.Add(this.m_PrivateKeyLabel);
			this.m_KeysGroup.Controls.Add(this.m_PublicKeyLabel);
			this.m_KeysGroup.Location = new System.Drawing.Point(2, 27);
			this.m_KeysGroup.Name = "m_KeysGroup";
			this.m_KeysGroup.Size = new System.Drawing.Size(658, 124);
			this.m_KeysGroup.TabIndex = 0;
			this.m_KeysGroup.TabStop = false;
			this.m_KeysGroup.Text = "Keys";
			// 
			// m_SecretStrengthCombo
			// 
			this.m_SecretStrengthCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_SecretStrengthCombo.Items.AddRange(new object[] {
			"Default",
			"Strength 1",
			"Strength 2",
			"Strength 3",
			"Strength 4",
			"Strength 5",
			"Strength 6",
			"Strength 7"});
			this.m_SecretStrengthCombo.Location = new System.Drawing.Point(90, 13);
			this.m_SecretStrengthCombo.Name = "m_SecretStrengthCombo";
			this.m_SecretStrengthCombo.Size = new System.Drawing.Size(165, 21);
			this.m_SecretStrengthCombo.TabIndex = 0;
			this.m_SecretStrengthCombo.SelectedIndexChanged += new System.EventHandler(this.OnSecretStrengthComboChanged);
			// 
			// m_SecretStrengthLabel
			// 
			this.m_SecretStrengthLabel.Location = new System.Drawing.Point(6, 16);
			this.m_SecretStrengthLabel.Name = "m_SecretStrengthLabel";
			this.m_SecretStrengthLabel.Size = new System.Drawing.Size(78, 13);
			this.m_SecretStrengthLabel.TabIndex = 6;
			this.m_SecretStrengthLabel.Text = "Key Strength:";
			this.m_SecretStrengthLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// m_KeysHintLabel
			// 
			this.m_KeysHintLabel.AutoSize = true;
			this.m_KeysHintLabel.Location = new System.Drawing.Point(87, 97);
			this.m_KeysHintLabel.Name = "m_KeysHintLabel";
			this.m_KeysHintLabel.Size = new System.Drawing.Size(251, 13);
			this.m_KeysHintLabel.TabIndex = 5;
			this.m_KeysHintLabel.Text = "Keep the private key secret.";
			// 
			// m_PrivateKeyText
			// 
			this.m_PrivateKeyText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_PrivateKeyText.Font = new System.Drawing.Font("Courier New", 9F);
			this.m_PrivateKeyText.Location = new System.Drawing.Point(90, 40);
			this.m_PrivateKeyText.Name = "m_PrivateKeyText";
			this.m_PrivateKeyText.Size = new System.Drawing.Size(562, 19);
			this.m_PrivateKeyText.TabIndex = 1;
			this.m_PrivateKeyText.TextChanged += new System.EventHandler(this.OnPrivateKeyTextChanged);
			// 
			// m_PublicKeyText
			// 
			this.m_PublicKeyText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_PublicKeyText.Font = new System.Drawing.Font("Courier New", 9F);
			this.m_PublicKeyText.Location = new System.Drawing.Point(90, 65);
			this.m_PublicKeyText.Name = "m_PublicKeyText";
			this.m_PublicKeyText.Size = new System.Drawing.Size(562, 19);
			this.m_PublicKeyText.TabIndex = 2;
			this.m_PublicKeyText.TextChanged += new System.EventHandler(this.OnPrivateKeyTextChanged);
			// 
			// m_SerialsGroup
			// 
			this.m_SerialsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_SerialsGroup.Controls.Add(this.m_CreateProductBtn);
			this.m_SerialsGroup.Controls.Add(this.m_ClearLogBtn);
			this.m_SerialsGroup.Controls.Add(this.m_ActiveUntilCheck);
			this.m_SerialsGroup.Controls.Add(this.m_ActiveUntilPicker);
			this.m_SerialsGroup.Controls.Add(this.m_DeveloperKeyLink);
			this.m_SerialsGroup.Controls.Add(this.m_CharactersLabel);
			this.m_SerialsGroup.Controls.Add(this.m_DelimitEveryLabel);
			this.m_SerialsGroup.Controls.Add(this.m_DelimitEvery);
			this.m_SerialsGroup.Controls.Add(this.m_ProductInfoText);
			this.m_SerialsGroup.Controls.Add(this.m_ProductInfoLabel);
			this.m_SerialsGroup.Controls.Add(this.m_FromIDLabel);
			this.m_SerialsGroup.Controls.Add(this.m_FromID);
			this.m_SerialsGroup.Controls.Add(this.m_SerialsToGenerateLabel);
			this.m_SerialsGroup.Controls.Add(this.m_SerialsToGenerate);
			this.m_SerialsGroup.Controls.Add(this.m_SerialsText);
			this.m_SerialsGroup.Controls.Add(this.m_SerialsLabel);
			this.m_SerialsGroup.Location = new System.Drawing.Point(2, 157);
			this.m_SerialsGroup.Name = "m_SerialsGroup";
			this.m_SerialsGroup.Size = new System.Drawing.Size(658, 274);
			this.m_SerialsGroup.TabIndex = 1;
			this.m_SerialsGroup.TabStop = false;
			this.m_SerialsGroup.Text = "Serials";
			// 
			// m_CreateProductBtn
			// 
			this.m_CreateProductBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_CreateProductBtn.Location = new System.Drawing.Point(529, 27);
			this.m_CreateProductBtn.Name = "m_CreateProductBtn";
			this.m_CreateProductBtn.Size = new System.Drawing.Size(123, 23);
			this.m_CreateProductBtn.TabIndex = 7;
			this.m_CreateProductBtn.Text = "Create Serials";
			this.m_CreateProductBtn.UseVisualStyleBackColor = true;
			this.m_CreateProductBtn.Click += new System.EventHandler(this.OnCreateProductClick);
			// 
			// m_ClearLogBtn
			// 
			this.m_ClearLogBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_ClearLogBtn.Location = new System.Drawing.Point(529, 55);
			this.m_ClearLogBtn.Name = "m_ClearLogBtn";
			this.m_ClearLogBtn.Size = new System.Drawing.Size(123, 23);
			this.m_ClearLogBtn.TabIndex = 8;
			this.m_ClearLogBtn.Text = "Clear Log";
			this.m_ClearLogBtn.UseVisualStyleBackColor = true;
			this.m_ClearLogBtn.Click += new System.EventHandler(this.OnClearLog);
			// 
			// m_ActiveUntilCheck
			// 
			this.m_ActiveUntilCheck.AutoSize = true;
			this.m_ActiveUntilCheck.Location = new System.Drawing.Point(244, 82);
			this.m_ActiveUntilCheck.Name = "m_ActiveUntilCheck";
			this.m_ActiveUntilCheck.Size = new System.Drawing.Size(122, 17);
			this.m_ActiveUntilCheck.TabIndex = 15;
			this.m_ActiveUntilCheck.Text = "Active until:";
			this.m_ActiveUntilCheck.UseVisualStyleBackColor = true;
			this.m_ActiveUntilCheck.CheckedChanged += new System.EventHandler(this.OnActiveUntilCheckChanged);
			// 
			// m_ActiveUntilPicker
			// 
			this.m_ActiveUntilPicker.Enabled = false;
			this.m_ActiveUntilPicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.m_ActiveUntilPicker.Location = new System.Drawing.Point(372, 79);
			this.m_ActiveUntilPicker.Name = "m_ActiveUntilPicker";
			this.m_ActiveUntilPicker.Size = new System.Drawing.Size(101, 20);
			this.m_ActiveUntilPicker.TabIndex = 14;
			// 
			// m_DeveloperKeyLink
			// 
			this.m_DeveloperKeyLink.AutoSize = true;
			this.m_DeveloperKeyLink.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.m_DeveloperKeyLink.Location = new System.Drawing.Point(287, 11);
			this.m_DeveloperKeyLink.Name = "m_DeveloperKeyLink";
			this.m_DeveloperKeyLink.Size = new System.Drawing.Size(25, 13);
			this.m_DeveloperKeyLink.TabIndex = 13;
			this.m_DeveloperKeyLink.TabStop = true;
			this.m_DeveloperKeyLink.Text = "Last";
			this.m_DeveloperKeyLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnDeveloperKeyLinkClick);
			// 
			// m_CharactersLabel
			// 
			this.m_CharactersLabel.AutoSize = true;
			this.m_CharactersLabel.Location = new System.Drawing.Point(420, 57);
			this.m_CharactersLabel.Name = "m_CharactersLabel";
			this.m_CharactersLabel.Size = new System.Drawing.Size(33, 13);
			this.m_CharactersLabel.TabIndex = 12;
			this.m_CharactersLabel.Text = "chars";
			// 
			// m_DelimitEveryLabel
			// 
			this.m_DelimitEveryLabel.Location = new System.Drawing.Point(265, 57);
			this.m_DelimitEveryLabel.Name = "m_DelimitEveryLabel";
			this.m_DelimitEveryLabel.Size = new System.Drawing.Size(101, 13);
			this.m_DelimitEveryLabel.TabIndex = 11;
			this.m_DelimitEveryLabel.Text = "Delimit every:";
			this.m_DelimitEveryLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// m_DelimitEvery
			// 
			this.m_DelimitEvery.Location = new System.Drawing.Point(372, 53);
			this.m_DelimitEvery.Name = "m_DelimitEvery";
			this.m_DelimitEvery.Size = new System.Drawing.Size(42, 20);
			this.m_DelimitEvery.TabIndex = 6;
			this.m_DelimitEvery.Value = new decimal(new int[] {
			6,
			0,
			0,
			0});
			// 
			// m_ProductInfoText
			// 
			this.m_ProductInfoText.Location = new System.Drawing.Point(120, 52);
			this.m_ProductInfoText.Name = "m_ProductInfoText";
			this.m_ProductInfoText.Size = new System.Drawing.Size(120, 20);
			this.m_ProductInfoText.TabIndex = 5;
			// 
			// m_ProductInfoLabel
			// 
			this.m_ProductInfoLabel.Location = new System.Drawing.Point(30, 55);
			this.m_ProductInfoLabel.Name = "m_ProductInfoLabel";
			this.m_ProductInfoLabel.Size = new System.Drawing.Size(84, 13);
			this.m_ProductInfoLabel.TabIndex = 6;
			this.m_ProductInfoLabel.Text = "Product Info:";
			this.m_ProductInfoLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// m_FromIDLabel
			// 
			this.m_FromIDLabel.Location = new System.Drawing.Point(5, 29);
			this.m_FromIDLabel.Name = "m_FromIDLabel";
			this.m_FromIDLabel.Size = new System.Drawing.Size(108, 13);
			this.m_FromIDLabel.TabIndex = 8;
			this.m_FromIDLabel.Text = "Start from ID:";
			this.m_FromIDLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// m_FromID
			// 
			this.m_FromID.Location = new System.Drawing.Point(120, 27);
			this.m_FromID.Maximum = new decimal(new int[] {
			-1530494977,
			232830,
			0,
			0});
			this.m_FromID.Name = "m_FromID";
			this.m_FromID.Size = new System.Drawing.Size(120, 20);
			this.m_FromID.TabIndex = 3;
			this.m_FromID.Value = new decimal(new int[] {
			128,
			0,
			0,
			0});
			// 
			// m_SerialsToGenerateLabel
			// 
			this.m_SerialsToGenerateLabel.Location = new System.Drawing.Point(259, 29);
			this.m_SerialsToGenerateLabel.Name = "m_SerialsToGenerateLabel";
			this.m_SerialsToGenerateLabel.Size = new System.Drawing.Size(106, 13);
			this.m_SerialsToGenerateLabel.TabIndex = 6;
			this.m_SerialsToGenerateLabel.Text = "Serials to create:";
			this.m_SerialsToGenerateLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// m_SerialsToGenerate
			// 
			this.m_SerialsToGenerate.Location = new System.Drawing.Point(372, 27);
			this.m_SerialsToGenerate.Maximum = new decimal(new int[] {
			10000000,
			0,
			0,
			0});
			this.m_SerialsToGenerate.Name = "m_SerialsToGenerate";
			this.m_SerialsToGenerate.Size = new System.Drawing.Size(101, 20);
			this.m_SerialsToGenerate.TabIndex = 4;
			this.m_SerialsToGenerate.Value = new decimal(new int[] {
			10,
			0,
			0,
			0});
			// 
			// m_SerialsText
			// 
			this.m_SerialsText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_SerialsText.Font = new System.Drawing.Font("Courier New", 9F);
			this.m_SerialsText.Location = new System.Drawing.Point(6, 105);
			this.m_SerialsText.Multiline = true;
			this.m_SerialsText.Name = "m_SerialsText";
			this.m_SerialsText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.m_SerialsText.Size = new System.Drawing.Size(646, 163);
			this.m_SerialsText.TabIndex = 9;
			// 
			// m_SerialsLabel
			// 
			this.m_SerialsLabel.AutoSize = true;
			this.m_SerialsLabel.Location = new System.Drawing.Point(7, 86);
			this.m_SerialsLabel.Name = "m_SerialsLabel";
			this.m_SerialsLabel.Size = new System.Drawing.Size(38, 13);
			this.m_SerialsLabel.TabIndex = 2;
			this.m_SerialsLabel.Text = "Serials:";
			// 
			// m_ValidationGroup
			// 
			this.m_ValidationGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_ValidationGroup.Controls.Add(this.m_ActiveUntilText);
			this.m_ValidationGroup.Controls.Add(this.m_ActiveUntilLabel);
			this.m_ValidationGroup.Controls.Add(this.m_KeyInfoText);
			this.m_ValidationGroup.Controls.Add(this.m_KeyInfoLabel);
			this.m_ValidationGroup.Controls.Add(this.m_KeyIDText);
			this.m_ValidationGroup.Controls.Add(this.m_KeyIDLabel);
			this.m_ValidationGroup.Controls.Add(this.m_ValidateBtn);
			this.m_ValidationGroup.Controls.Add(this.m_SerialToValidateText);
			this.m_ValidationGroup.Controls.Add(this.m_SerialToValidateLabel);
			this.m_ValidationGroup.Location = new System.Drawing.Point(2, 437);
			this.m_ValidationGroup.Name = "m_ValidationGroup";
			this.m_ValidationGroup.Size = new System.Drawing.Size(658, 75);
			this.m_ValidationGroup.TabIndex = 2;
			this.m_ValidationGroup.TabStop = false;
			this.m_ValidationGroup.Text = "Validation";
			// 
			// m_ActiveUntilText
			// 
			this.m_ActiveUntilText.Location = new System.Drawing.Point(428, 45);
			this.m_ActiveUntilText.Name = "m_ActiveUntilText";
			this.m_ActiveUntilText.ReadOnly = true;
			this.m_ActiveUntilText.Size = new System.Drawing.Size(95, 20);
			this.m_ActiveUntilText.TabIndex = 15;
			// 
			// m_ActiveUntilLabel
			// 
			this.m_ActiveUntilLabel.Location = new System.Drawing.Point(375, 48);
			this.m_ActiveUntilLabel.Name = "m_ActiveUntilLabel";
			this.m_ActiveUntilLabel.Size = new System.Drawing.Size(47, 13);
			this.m_ActiveUntilLabel.TabIndex = 14;
			this.m_ActiveUntilLabel.Text = "Expires:";
			this.m_ActiveUntilLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// m_KeyInfoText
			// 
			this.m_KeyInfoText.Location = new System.Drawing.Point(265, 45);
			this.m_KeyInfoText.Name = "m_KeyInfoText";
			this.m_KeyInfoText.ReadOnly = true;
			this.m_KeyInfoText.Size = new System.Drawing.Size(104, 20);
			this.m_KeyInfoText.TabIndex = 13;
			// 
			// m_KeyInfoLabel
			// 
			this.m_KeyInfoLabel.Location = new System.Drawing.Point(194, 48);
			this.m_KeyInfoLabel.Name = "m_KeyInfoLabel";
			this.m_KeyInfoLabel.Size = new System.Drawing.Size(65, 13);
			this.m_KeyInfoLabel.TabIndex = 7;
			this.m_KeyInfoLabel.Text = "Info:";
			this.m_KeyInfoLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// m_KeyIDText
			// 
			this.m_KeyIDText.Location = new System.Drawing.Point(90, 45);
			this.m_KeyIDText.Name = "m_KeyIDText";
			this.m_KeyIDText.ReadOnly = true;
			this.m_KeyIDText.Size = new System.Drawing.Size(98, 20);
			this.m_KeyIDText.TabIndex = 12;
			// 
			// m_KeyIDLabel
			// 
			this.m_KeyIDLabel.Location = new System.Drawing.Point(10, 48);
			this.m_KeyIDLabel.Name = "m_KeyIDLabel";
			this.m_KeyIDLabel.Size = new System.Drawing.Size(74, 13);
			this.m_KeyIDLabel.TabIndex = 5;
			this.m_KeyIDLabel.Text = "Key ID:";
			this.m_KeyIDLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// m_ValidateBtn
			// 
			this.m_ValidateBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_ValidateBtn.Location = new System.Drawing.Point(529, 43);
			this.m_ValidateBtn.Name = "m_ValidateBtn";
			this.m_ValidateBtn.Size = new System.Drawing.Size(123, 23);
			this.m_ValidateBtn.TabIndex = 11;
			this.m_ValidateBtn.Text = "Validate";
			this.m_ValidateBtn.UseVisualStyleBackColor = true;
			this.m_ValidateBtn.Click += new System.EventHandler(this.OnValidateKeyClick);
			// 
			// m_SerialToValidateText
			// 
			this.m_SerialToValidateText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.m_SerialToValidateText.Font = new System.Drawing.Font("Courier New", 9F);
			this.m_SerialToValidateText.Location = new System.Drawing.Point(90, 19);
			this.m_SerialToValidateText.Name = "m_SerialToValidateText";
			this.m_SerialToValidateText.Size = new System.Drawing.Size(558, 19);
			this.m_SerialToValidateText.TabIndex = 10;
			// 
			// m_SerialToValidateLabel
			// 
			this.m_SerialToValidateLabel.Location = new System.Drawing.Point(6, 20);
			this.m_SerialToValidateLabel.Name = "m_SerialToValidateLabel";
			this.m_SerialToValidateLabel.Size = new System.Drawing.Size(78, 13);
			this.m_SerialToValidateLabel.TabIndex = 0;
			this.m_SerialToValidateLabel.Text = "Serial:";
			this.m_SerialToValidateLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// m_MainMenu
			// 
			this.m_MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_FileMenu,
			this.m_ToolsMenu,
			this.m_HelpMenu});
			this.m_MainMenu.Location = new System.Drawing.Point(0, 0);
			this.m_MainMenu.Name = "m_MainMenu";
			this.m_MainMenu.Size = new System.Drawing.Size(662, 24);
			this.m_MainMenu.TabIndex = 7;
			this.m_MainMenu.Text = "MainMenu";
			// 
			// m_FileMenu
			// 
			this.m_FileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_NewProjectMenu,
			this.m_SaveProjectMenu,
			this.m_SaveProjectAsMenu,
			this.m_OpenProjectMenu,
			this.m_FileSeparator1,
			this.m_SaveLogMenu,
			this.m_FileSeparator2,
			this.m_ExitMenu});
			this.m_FileMenu.Name = "m_FileMenu";
			this.m_FileMenu.Size = new System.Drawing.Size(37, 20);
			this.m_FileMenu.Text = "&File";
			// 
			// m_NewProjectMenu
			// 
			this.m_NewProjectMenu.Name = "m_NewProjectMenu";
			this.m_NewProjectMenu.Size = new System.Drawing.Size(172, 22);
			this.m_NewProjectMenu.Text = "&New Project";
			this.m_NewProjectMenu.Click += new System.EventHandler(this.OnNewProject);
			// 
			// m_SaveProjectMenu
			// 
			this.m_SaveProjectMenu.Name = "m_SaveProjectMenu";
			this.m_SaveProjectMenu.Size = new System.Drawing.Size(172, 22);
			this.m_SaveProjectMenu.Text = "&Save Project";
			this.m_SaveProjectMenu.Click += new System.EventHandler(this.OnSaveProject);
			// 
			// m_SaveProjectAsMenu
			// 
			this.m_SaveProjectAsMenu.Name = "m_SaveProjectAsMenu";
			this.m_SaveProjectAsMenu.Size = new System.Drawing.Size(172, 22);
			this.m_SaveProjectAsMenu.Text = "Save Project &As...";
			this.m_SaveProjectAsMenu.Click += new System.EventHandler(this.OnSaveProjectAs);
			// 
			// m_OpenProjectMenu
			// 
			this.m_OpenProjectMenu.Name = "m_OpenProjectMenu";
			this.m_OpenProjectMenu.Size = new System.Drawing.Size(172, 22);
			this.m_OpenProjectMenu.Text = "&Open Project...";
			this.m_OpenProjectMenu.Click += new System.EventHandler(this.OnOpenProject);
			// 
			// m_FileSeparator1
			// 
			this.m_FileSeparator1.Name = "m_FileSeparator1";
			this.m_FileSeparator1.Size = new System.Drawing.Size(169, 6);
			// 
			// m_SaveLogMenu
			// 
			this.m_SaveLogMenu.Name = "m_SaveLogMenu";
			this.m_SaveLogMenu.Size = new System.Drawing.Size(172, 22);
			this.m_SaveLogMenu.Text = "Save Serials &Log...";
			this.m_SaveLogMenu.Click += new System.EventHandler(this.OnSaveLogClick);
			// 
			// m_FileSeparator2
			// 
			this.m_FileSeparator2.Name = "m_FileSeparator2";
			this.m_FileSeparator2.Size = new System.Drawing.Size(169, 6);
			// 
			// m_ExitMenu
			// 
			this.m_ExitMenu.Name = "m_ExitMenu";
			this.m_ExitMenu.Size = new System.Drawing.Size(172, 22);
			this.m_ExitMenu.Text = "E&xit";
			this.m_ExitMenu.Click += new System.EventHandler(this.OnExitMenu);
			// 
			// m_ToolsMenu
			// 
			this.m_ToolsMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_ChecksumMenu,
			this.m_MachineIDMenu});
			this.m_ToolsMenu.Name = "m_ToolsMenu";
			this.m_ToolsMenu.Size = new System.Drawing.Size(47, 20);
			this.m_ToolsMenu.Text = "&Tools";
			// 
			// m_ChecksumMenu
			// 
			this.m_ChecksumMenu.Name = "m_ChecksumMenu";
			this.m_ChecksumMenu.Size = new System.Drawing.Size(191, 22);
			this.m_ChecksumMenu.Text = "&Checksum...";
			this.m_ChecksumMenu.Click += new System.EventHandler(this.OnChecksumMenu);
			// 
			// m_HelpMenu
			// 
			this.m_HelpMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_DocumentationMenu,
			this.m_InstallationFAQMenu,
			this.m_OnlineDocumentationMenu,
			this.m_HelpSeparator,
			this.m_DeveloperKeyMenu,
			this.m_AboutMenu});
			this.m_HelpMenu.Name = "m_HelpMenu";
			this.m_HelpMenu.Size = new System.Drawing.Size(44, 20);
			this.m_HelpMenu.Text = "&Help";
			// 
			// m_DocumentationMenu
			// 
			this.m_DocumentationMenu.Name = "m_DocumentationMenu";
			this.m_DocumentationMenu.Size = new System.Drawing.Size(195, 22);
			this.m_DocumentationMenu.Text = "&Documentation";
			this.m_DocumentationMenu.Click += new System.EventHandler(this.OnDocumentationClick);
			// 
			// m_InstallationFAQMenu
			// 
			this.m_InstallationFAQMenu.Name = "m_InstallationFAQMenu";
			this.m_InstallationFAQMenu.Size = new System.Drawing.Size(195, 22);
			this.m_InstallationFAQMenu.Text = "Installation &FAQ";
			this.m_InstallationFAQMenu.Click += new System.EventHandler(this.OnInstallationFAQClick);
			// 
			// m_OnlineDocumentationMenu
			// 
			this.m_OnlineDocumentationMenu.Name = "m_OnlineDocumentationMenu";
			this.m_OnlineDocumentationMenu.Size = new System.Drawing.Size(195, 22);
			this.m_OnlineDocumentationMenu.Text = "&Online Documentation";
			this.m_OnlineDocumentationMenu.Click += new System.EventHandler(this.OnOnlineDocumentationClick);
			// 
			// m_HelpSeparator
			// 
			this.m_HelpSeparator.Name = "m_HelpSeparator";
			this.m_HelpSeparator.Size = new System.Drawing.Size(192, 6);
			// 
			// m_DeveloperKeyMenu
			// 
			this.m_DeveloperKeyMenu.Name = "m_DeveloperKeyMenu";
			this.m_DeveloperKeyMenu.Size = new System.Drawing.Size(195, 22);
			this.m_DeveloperKeyMenu.Text = "Developer &Key...";
			this.m_DeveloperKeyMenu.Click += new System.EventHandler(this.OnDeveloperKeyMenu);
			// 
			// m_AboutMenu
			// 
			this.m_AboutMenu.Name = "m_AboutMenu";
			this.m_AboutMenu.Size = new System.Drawing.Size(195, 22);
			this.m_AboutMenu.Text = "&About";
			this.m_AboutMenu.Click += new System.EventHandler(this.OnAboutMenu);
			// 
			// m_MachineIDMenu
			// 
			this.m_MachineIDMenu.Name = "m_MachineIDMenu";
			this.m_MachineIDMenu.Size = new System.Drawing.Size(191, 22);
			this.m_MachineIDMenu.Text = "Machine &ID...";
			this.m_MachineIDMenu.Click += new System.EventHandler(this.OnMachineIDMenu);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(662, 515);
			this.Controls.Add(this.m_ValidationGroup);
			this.Controls.Add(this.m_SerialsGroup);
			this.Controls.Add(this.m_KeysGroup);
			this.Controls.Add(this.m_MainMenu);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Location = new System.Drawing.Point(100, 100);
			this.MainMenuStrip = this.m_MainMenu;
			this.MinimumSize = new System.Drawing.Size(583, 491);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Ellipter";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.m_KeysGroup.ResumeLayout(false);
			this.m_KeysGroup.PerformLayout();
			this.m_SerialsGroup.ResumeLayout(false);
			this.m_SerialsGroup.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_DelimitEvery)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_FromID)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_SerialsToGenerate)).EndInit();
			this.m_ValidationGroup.ResumeLayout(false);
			this.m_ValidationGroup.PerformLayout();
			this.m_MainMenu.ResumeLayout(false);
			this.m_MainMenu.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label m_PrivateKeyLabel;
		private System.Windows.Forms.TextBox m_PrivateKeyText;
		private System.Windows.Forms.TextBox m_PublicKeyText;
		private System.Windows.Forms.Label m_PublicKeyLabel;
		private System.Windows.Forms.Button m_GenerateKeyBtn;
		private System.Windows.Forms.GroupBox m_KeysGroup;
		private System.Windows.Forms.Label m_KeysHintLabel;
		private System.Windows.Forms.GroupBox m_SerialsGroup;
		private System.Windows.Forms.Button m_CreateProductBtn;
		private System.Windows.Forms.TextBox m_SerialsText;
		private System.Windows.Forms.Label m_SerialsLabel;
		private System.Windows.Forms.Label m_SerialsToGenerateLabel;
		private System.Windows.Forms.NumericUpDown m_SerialsToGenerate;
		private System.Windows.Forms.GroupBox m_ValidationGroup;
		private System.Windows.Forms.Label m_SerialToValidateLabel;
		private System.Windows.Forms.Button m_ValidateBtn;
		private System.Windows.Forms.TextBox m_SerialToValidateText;
		private System.Windows.Forms.Label m_FromIDLabel;
		private System.Windows.Forms.NumericUpDown m_FromID;
		private System.Windows.Forms.TextBox m_ProductInfoText;
		private System.Windows.Forms.Label m_ProductInfoLabel;
		private System.Windows.Forms.TextBox m_KeyInfoText;
		private System.Windows.Forms.Label m_KeyInfoLabel;
		private System.Windows.Forms.TextBox m_KeyIDText;
		private System.Windows.Forms.Label m_KeyIDLabel;
		private System.Windows.Forms.Button m_ClearLogBtn;
		private System.Windows.Forms.Label m_DelimitEveryLabel;
		private System.Windows.Forms.NumericUpDown m_DelimitEvery;
		private System.Windows.Forms.LinkLabel m_DeveloperKeyLink;
		private System.Windows.Forms.MenuStrip m_MainMenu;
		private System.Windows.Forms.ToolStripMenuItem m_FileMenu;
		private System.Windows.Forms.ToolStripMenuItem m_HelpMenu;
		private System.Windows.Forms.ToolStripMenuItem m_ExitMenu;
		private System.Windows.Forms.ToolStripMenuItem m_SaveProjectAsMenu;
		private System.Windows.Forms.ToolStripMenuItem m_OpenProjectMenu;
		private System.Windows.Forms.ToolStripSeparator m_FileSeparator1;
		private System.Windows.Forms.ToolStripMenuItem m_NewProjectMenu;
		private System.Windows.Forms.ToolStripMenuItem m_SaveProjectMenu;
		private System.Windows.Forms.ToolStripMenuItem m_AboutMenu;
		private System.Windows.Forms.ToolStripMenuItem m_DeveloperKeyMenu;
		private System.Windows.Forms.ToolStripMenuItem m_InstallationFAQMenu;
		private System.Windows.Forms.ToolStripSeparator m_HelpSeparator;
		private System.Windows.Forms.Label m_CharactersLabel;
		private System.Windows.Forms.CheckBox m_ActiveUntilCheck;
		private System.Windows.Forms.DateTimePicker m_ActiveUntilPicker;
		private System.Windows.Forms.TextBox m_ActiveUntilText;
		private System.Windows.Forms.Label m_ActiveUntilLabel;
		private System.Windows.Forms.ToolStripMenuItem m_SaveLogMenu;
		private System.Windows.Forms.ToolStripSeparator m_FileSeparator2;
		private System.Windows.Forms.ToolStripMenuItem m_DocumentationMenu;
		private System.Windows.Forms.ToolStripMenuItem m_OnlineDocumentationMenu;
		private System.Windows.Forms.ToolStripMenuItem m_ToolsMenu;
		private System.Windows.Forms.ToolStripMenuItem m_ChecksumMenu;
		private System.Windows.Forms.ComboBox m_SecretStrengthCombo;
		private System.Windows.Forms.Label m_SecretStrengthLabel;
		private System.Windows.Forms.ToolStripMenuItem m_MachineIDMenu;
	}
}
#pragma warning restore 1591
