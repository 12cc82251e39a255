/*
 * Reads a set of hardware and account values through MachineInfoReader, shows each one beside its
 * CRC16 and CRC32 checksums, and lets the user pick which values feed the combined machine IDs.
 * The constructor fills every row once and then computes the IDs. After that, each row checkbox
 * recomputes both IDs through _changed, while "Select all" sets every row at once and recomputes
 * only once, using _doUpdate to hold back the per-box updates. The dialog is read-only; OK just
 * closes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace BrateNix.Ellipter.UI
{
    /// <summary>
    /// Each row is a checkbox, a read-only value box and two checksum boxes. The boxes whose names
    /// end in Md5 receive the ComputeChecksum16 result and sit next to a "CRC16:" label.
    /// </summary>
    public class MachineForm : Form
    {
        private IContainer components;
        private Button _ok;
        private CheckBox _processorIdChk;
        private TextBox _processorId;
        private Label _processorIdMd5Label;
        private TextBox _cpuChkMd5;
        private TextBox _cpuChkCrc;
        private Label _processorIdCrcLabel;
        private TextBox _macChkCrc;
        private Label _macCrcLabel;
        private TextBox _macChkMd5;
        private Label _macMd5Label;
        private TextBox _mac;
        private CheckBox _macChk;
        private TextBox _id;
        private Label _idLabel;
        private TextBox _id16;
        private Label _id16Label;
        private GroupBox _idGroup;
        private TextBox _memoryChkCrc;
        private Label _memoryCrcLabel;
        private TextBox _memoryChkMd5;
        private Label _memoryMd5Label;
        private TextBox _memory;
        private CheckBox _memoryChk;
        private TextBox _hddSerialChkCrc;
        private Label _hddSerialCrcLabel;
        private TextBox _hddSerialChkMd5;
        private Label _hddSerialMd5Label;
        private TextBox _hdd;
        private CheckBox _hddSerialChk;
        private TextBox _capacityChkCrc;
        private Label _capacityCrcLabel;
        private TextBox _capacityChkMd5;
        private Label _capacityMd5Label;
        private TextBox _capacity;
        private CheckBox _capacityChk;
        private TextBox _motherboardSerialChkCrc;
        private Label _motherboardSerialCrcLabel;
        private TextBox _motherboardSerialChkMd5;
        private Label _motherboardSerialMd5Label;
        private TextBox _motherboardSerial;
        /// <summary>
        /// The designer labels this box "Mainboard serial", and its row shows
        /// GetMainboardSerialNumber, but when checked it adds MachineInfo.Billing to the ID inputs.
        /// </summary>
        private CheckBox _bilingChk;
        private TextBox _biosChkCrc;
        private Label _biosCrcLabel;
        private TextBox _biosChkMd5;
        private Label _biosMd5Label;
        private TextBox _bios;
        private CheckBox _biosChk;
        private TextBox _machineChkCrc;
        private Label _machineCrcLabel;
        private TextBox _machineChkMd5;
        private Label _machineMd5Label;
        private TextBox _machine;
        private CheckBox _machineChk;
        private TextBox _domainChkCrc;
        private Label _domainCrcLabel;
        private TextBox _domainChkMd5;
        private Label _domainMd5Label;
        private TextBox _domain;
        private CheckBox _domainChk;
        private TextBox _userNameChkCrc;
        private Label _userNameCrcLabel;
        private TextBox _userNameChkMd5;
        private Label _userNameMd5Label;
        private TextBox _userName;
        private CheckBox _userNameChk;
        private TextBox _userSidChkCrc;
        private Label _userSidCrcLabel;
        private TextBox _userSidChkMd5;
        private Label _userSidMd5Label;
        private TextBox _userSid;
        private CheckBox _userSidChk;
        private TextBox _machineSidChkCrc;
        private Label _machineSidCrcLabel;
        private TextBox _machineSidChkMd5;
        private Label _machineSidMd5Label;
        private TextBox _machineSid;
        private CheckBox _machineSidChk;
        private CheckBox _all;
        /// <summary>
        /// While false, _updateID returns at once. _all_CheckedChanged clears it so the row
        /// checkboxes it changes do not each trigger a recomputation.
        /// </summary>
        private bool _doUpdate = true;

        public MachineForm()
        {
            // Must run first: every control field is null until InitializeComponent creates it.
            InitializeComponent();
            _processorId.Text = MachineInfoReader.GetProcessorID();
            UpdateCheckSum16( _processorId.Text, _cpuChkMd5, _cpuChkCrc );
            // Formatting with the invariant culture keeps the displayed text, and so its
            // checksums, the same whatever the user's regional settings are.
            _memory.Text = MachineInfoReader.GetMemoryAmount().ToString( CultureInfo.InvariantCulture );
            UpdateCheckSum16( _memory.Text, _memoryChkMd5, _memoryChkCrc );
            _hdd.Text = string.Join( ", ", MachineInfoReader.GetHddSerialNumbers() );
            UpdateCheckSum16( _hdd.Text, _hddSerialChkMd5, _hddSerialChkCrc );
            long[] caps = MachineInfoReader.GetHddCapacities();
            // Unlike the HDD serials and MAC addresses, capacities are joined with no separator.
            // For example, capacities of 500 and 250 give "500250", and that string is also what
            // gets checksummed.
            string capStr = "";
            for( int i = 0; i < caps.Length; i++ )
                capStr += caps[ i ].ToString( CultureInfo.InvariantCulture );
            _capacity.Text = capStr;
            UpdateCheckSum16( capStr, _capacityChkMd5, _capacityChkCrc );
            _mac.Text = string.Join( ", ", MachineInfoReader.GetNetworkCardMac() );
            UpdateCheckSum16( _mac.Text, _macChkMd5, _macChkCrc );
            _motherboardSerial.Text = MachineInfoReader.GetMainboardSerialNumber();
            UpdateCheckSum16( _motherboardSerial.Text, _motherboardSerialChkMd5, _motherboardSerialChkCrc );
            _bios.Text = MachineInfoReader.GetBiosVersion();
            UpdateCheckSum16( _bios.Text, _biosChkMd5, _biosChkCrc );
            _machine.Text = MachineInfoReader.GetMachineName();
            UpdateCheckSum16( _machine.Text, _machineChkMd5, _machineChkCrc );
            _domain.Text = MachineInfoReader.GetDomainName();
            UpdateCheckSum16( _domain.Text, _domainChkMd5, _domainChkCrc );
            _userName.Text = MachineInfoReader.GetUserName();
            UpdateCheckSum16( _userName.Text, _userNameChkMd5, _userNameChkCrc );
            _userSid.Text = MachineInfoReader.GetUserSid();
            UpdateCheckSum16( _userSid.Text, _userSidChkMd5, _userSidChkCrc );
            _machineSid.Text = MachineInfoReader.GetMachineSid();
            UpdateCheckSum16( _machineSid.Text, _machineSidChkMd5, _machineSidChkCrc );
            // This is the first ID computation. The designer sets each checkbox's Checked before
            // attaching _changed, so no ID is computed during InitializeComponent.
            _updateID();
        }
        /// <summary>
        /// Writes both checksums of one string into the given pair of boxes. The checksums are
        /// computed from the string passed in, not read back from a text box.
        /// </summary>
        private void UpdateCheckSum16( string str, TextBox textMd5, TextBox textCrc )
        {
            textMd5.Text = Crc16Calculator.ComputeChecksum16( str ).ToString( CultureInfo.InvariantCulture );
            textCrc.Text = Crc32Calculator.ComputeCrc32( str ).ToString( CultureInfo.InvariantCulture );
        }
        private void _all_CheckedChanged( object sender, EventArgs e )
        {
            _doUpdate = false;
            bool _state = _all.Checked;
            // Walks only the form's direct children. Every row checkbox is added straight to the
            // form, and _idGroup holds only the ID boxes and labels, so all twelve row boxes are
            // reached.
            foreach( Control _ctrl in Controls )
            {
                CheckBox _check = _ctrl as CheckBox;
                if ( ( _check != null ) && ( _check != _all ) )
                {
                    _check.Checked = _state;
                }
            }
            // The flag is restored before the final call. Otherwise _updateID would return early
            // and the ID boxes would keep their old values.
            _doUpdate = true;
            _updateID();
        }
        private void _changed( object sender, EventArgs e )
        {
            _updateID();
        }
        
        /// <summary>
        /// Builds the MachineInfo list from the checked rows, in the fixed order written below, and
        /// passes it to both ID readers. The result goes into ID16 and ID as invariant-culture
        /// text.
        /// </summary>
        private void _updateID()
        {
            if( !_doUpdate ) return;
            List< MachineInfo > _what = new List< MachineInfo >();
            if ( _processorIdChk.Checked ) _what.Add( MachineInfo.ProcessorId );
            if ( _memoryChk.Checked ) _what.Add( MachineInfo.Memory );
            if ( _hddSerialChk.Checked ) _what.Add( MachineInfo.HddSerial );
            if ( _capacityChk.Checked ) _what.Add( MachineInfo.HddCapacity );
            if ( _macChk.Checked ) _what.Add( MachineInfo.NetworkMac );
            if ( _bilingChk.Checked ) _what.Add( MachineInfo.Billing );
            if ( _biosChk.Checked ) _what.Add( MachineInfo.BiosVersion );
            if ( _machineChk.Checked ) _what.Add( MachineInfo.MachineName );
            if ( _domainChk.Checked ) _what.Add( MachineInfo.DomainName );
            if ( _userNameChk.Checked ) _what.Add( MachineInfo.UserName );
            if ( _userSidChk.Checked ) _what.Add( MachineInfo.UserSid );
            if ( _machineSidChk.Checked ) _what.Add( MachineInfo.MachineSid );
            if( _what.Count > 0 )
            {
                _id16.Text = MachineInfoReader.ReadMachineID16( _what.ToArray() ).ToString( CultureInfo.InvariantCulture );
                _id.Text = MachineInfoReader.ReadMachineID( _what.ToArray() ).ToString( CultureInfo.InvariantCulture );
            }
            else
            {
                // With no row checked, neither reader is called, and both boxes show "000000", the
                // same text the designer gives them at start.
                _id16.Text = _id.Text = new string( '0', 6 );
            }
        }
        private void _ok_Click( object sender, EventArgs e )
        {
            Close();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Lays out the controls and wires the events. Each row checkbox starts checked and is
        /// wired to _changed; _all is wired to _all_CheckedChanged, and OK is wired to _ok_Click.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager( typeof( MachineForm ) );
            _ok = new Button();
            _processorIdChk = new CheckBox();
            _processorId = new TextBox();
            _processorIdMd5Label = new Label();
            _cpuChkMd5 = new TextBox();
            _cpuChkCrc = new TextBox();
            _processorIdCrcLabel = new Label();
            _macChkCrc = new TextBox();
            _macCrcLabel = new Label();
            _macChkMd5 = new TextBox();
            _macMd5Label = new Label();
            _mac = new TextBox();
            _macChk = new CheckBox();
            _id = new TextBox();
            _idLabel = new Label();
            _id16 = new TextBox();
            _id16Label = new Label();
            _idGroup = new GroupBox();
            _memoryChkCrc = new TextBox();
            _memoryCrcLabel = new Label();
            _memoryChkMd5 = new TextBox();
            _memoryMd5Label = new Label();
            _memory = new TextBox();
            _memoryChk = new CheckBox();
            _hddSerialChkCrc = new TextBox();
            _hddSerialCrcLabel = new Label();
            _hddSerialChkMd5 = new TextBox();
            _hddSerialMd5Label = new Label();
            _hdd = new TextBox();
            _hddSerialChk = new CheckBox();
            _capacityChkCrc = new TextBox();
            _capacityCrcLabel = new Label();
            _capacityChkMd5 = new TextBox();
            _capacityMd5Label = new Label();
            _capacity = new TextBox();
            _capacityChk = new CheckBox();
            _motherboardSerialChkCrc = new TextBox();
            _motherboardSerialCrcLabel = new Label();
            _motherboardSerialChkMd5 = new TextBox();
            _motherboardSerialMd5Label = new Label();
            _motherboardSerial = new TextBox();
            _bilingChk = new CheckBox();
            _biosChkCrc = new TextBox();
            _biosCrcLabel = new Label();
            _biosChkMd5 = new TextBox();
            _biosMd5Label = new Label();
            _bios = new TextBox();
            _biosChk = new CheckBox();
            _machineChkCrc = new TextBox();
            _machineCrcLabel = new Label();
            _machineChkMd5 = new TextBox();
            _machineMd5Label = new Label();
            _machine = new TextBox();
            _machineChk = new CheckBox();
            _domainChkCrc = new TextBox();
            _domainCrcLabel = new Label();
            _domainChkMd5 = new TextBox();
            _domainMd5Label = new Label();
            _domain = new TextBox();
            _domainChk = new CheckBox();
            _userNameChkCrc = new TextBox();
            _userNameCrcLabel = new Label();
            _userNameChkMd5 = new TextBox();
            _userNameMd5Label = new Label();
            _userName = new TextBox();
            _userNameChk = new CheckBox();
            _userSidChkCrc = new TextBox();
            _userSidCrcLabel = new Label();
            _userSidChkMd5 = new TextBox();
            _userSidMd5Label = new Label();
            _userSid = new TextBox();
            _userSidChk = new CheckBox();
            _machineSidChkCrc = new TextBox();
            _machineSidCrcLabel = new Label();
            _machineSidChkMd5 = new TextBox();
            _machineSidMd5Label = new Label();
            _machineSid = new TextBox();
            _machineSidChk = new CheckBox();
            _all = new CheckBox();
            _idGroup.SuspendLayout();
            SuspendLayout();
            // 
            // _ok
            // 
            _ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _ok.Location = new Point( 510, 389 );
            _ok.Name = "_ok";
            _ok.Size = new Size( 75, 23 );
            _ok.TabIndex = 5;
            _ok.Text = "OK";
            _ok.UseVisualStyleBackColor = true;
            _ok.Click += new EventHandler( _ok_Click );
            // 
            // _processorIdChk
            // 
            _processorIdChk.AutoSize = true;
            _processorIdChk.Checked = true;
            _processorIdChk.CheckState = CheckState.Checked;
            _processorIdChk.Location = new Point( 11, 37 );
            _processorIdChk.Name = "_processorIdChk";
            _processorIdChk.Size = new Size( 73, 17 );
            _processorIdChk.TabIndex = 6;
            _processorIdChk.Text = "Processor";
            _processorIdChk.UseVisualStyleBackColor = true;
            _processorIdChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _processorId
            // 
            _processorId.Location = new Point( 122, 36 );
            _processorId.Name = "_processorId";
            _processorId.ReadOnly = true;
            _processorId.Size = new Size( 129, 20 );
            _processorId.TabIndex = 7;
            // 
            // _processorIdMd5Label
            // 
            _processorIdMd5Label.AutoSize = true;
            _processorIdMd5Label.Location = new Point( 268, 39 );
            _processorIdMd5Label.Name = "_processorIdMd5Label";
            _processorIdMd5Label.Size = new Size( 41, 13 );
            _processorIdMd5Label.TabIndex = 8;
            _processorIdMd5Label.Text = "CRC16:";
            // 
            // _cpuChkMd5
            // 
            _cpuChkMd5.Location = new Point( 315, 36 );
            _cpuChkMd5.Name = "_cpuChkMd5";
            _cpuChkMd5.ReadOnly = true;
            _cpuChkMd5.Size = new Size( 90, 20 );
            _cpuChkMd5.TabIndex = 9;
            // 
            // _cpuChkCrc
            // 
            _cpuChkCrc.Location = new Point( 469, 35 );
            _cpuChkCrc.Name = "_cpuChkCrc";
            _cpuChkCrc.ReadOnly = true;
            _cpuChkCrc.Size = new Size( 118, 20 );
            _cpuChkCrc.TabIndex = 11;
            // 
            // _processorIdCrcLabel
            // 
            _processorIdCrcLabel.AutoSize = true;
            _processorIdCrcLabel.Location = new Point( 422, 38 );
            _processorIdCrcLabel.Name = "_processorIdCrcLabel";
            _processorIdCrcLabel.Size = new Size( 41, 13 );
            _processorIdCrcLabel.TabIndex = 10;
            _processorIdCrcLabel.Text = "CRC32:";
            // 
            // _macChkCrc
            // 
            _macChkCrc.Location = new Point( 470, 139 );
            _macChkCrc.Name = "_macChkCrc";
            _macChkCrc.ReadOnly = true;
            _macChkCrc.Size = new Size( 118, 20 );
            _macChkCrc.TabIndex = 17;
            // 
            // _macCrcLabel
            // 
            _macCrcLabel.AutoSize = true;
            _macCrcLabel.Location = new Point( 423, 142 );
            _macCrcLabel.Name = "_macCrcLabel";
            _macCrcLabel.Size = new Size( 41, 13 );
            _macCrcLabel.TabIndex = 16;
            _macCrcLabel.Text = "CRC32:";
            // 
            // _macChkMd5
            // 
            _macChkMd5.Location = new Point( 316, 140 );
            _macChkMd5.Name = "_macChkMd5";
            _macChkMd5.ReadOnly = true;
            _macChkMd5.Size = new Size( 90, 20 );
            _macChkMd5.TabIndex = 15;
            // 
            // _macMd5Label
            // 
            _macMd5Label.AutoSize = true;
            _macMd5Label.Location = new Point( 269, 143 );
            _macMd5Label.Name = "_macMd5Label";
            _macMd5Label.Size = new Size( 41, 13 );
            _macMd5Label.TabIndex = 14;
            _macMd5Label.Text = "CRC16:";
            // 
            // _mac
            // 
            _mac.Location = new Point( 123, 140 );
            _mac.Name = "_mac";
            _mac.ReadOnly = true;
            _mac.Size = new Size( 129, 20 );
            _mac.TabIndex = 13;
            // 
            // _macChk
            // 
            _macChk.AutoSize = true;
            _macChk.Checked = true;
            _macChk.CheckState = CheckState.Checked;
            _macChk.Location = new Point( 12, 141 );
            _macChk.Name = "_macChk";
            _macChk.Size = new Size( 96, 17 );
            _macChk.TabIndex = 12;
            _macChk.Text = "Network MAC";
            _macChk.UseVisualStyleBackColor = true;
            _macChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _id
            // 
            _id.Location = new Point( 213, 18 );
            _id.Name = "_id";
            _id.ReadOnly = true;
            _id.Size = new Size( 166, 20 );
            _id.TabIndex = 39;
            _id.Text = "000000";
            // 
            // _idLabel
            // 
            _idLabel.AutoSize = true;
            _idLabel.Location = new Point( 166, 21 );
            _idLabel.Name = "_idLabel";
            _idLabel.Size = new Size( 41, 13 );
            _idLabel.TabIndex = 38;
            _idLabel.Text = "ID:";
            // 
            // _id16
            // 
            _id16.Location = new Point( 59, 19 );
            _id16.Name = "_id16";
            _id16.ReadOnly = true;
            _id16.Size = new Size( 90, 20 );
            _id16.TabIndex = 37;
            _id16.Text = "000000";
            // 
            // _id16Label
            // 
            _id16Label.AutoSize = true;
            _id16Label.Location = new Point( 12, 22 );
            _id16Label.Name = "_id16Label";
            _id16Label.Size = new Size( 41, 13 );
            _id16Label.TabIndex = 36;
            _id16Label.Text = "ID16:";
            // 
            // _idGroup
            // 
            _idGroup.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            _idGroup.Controls.Add( _id16 );
            _idGroup.Controls.Add( _id );
            _idGroup.Controls.Add( _id16Label );
            _idGroup.Controls.Add( _idLabel );
            _idGroup.Location = new Point( 11, 365 );
            _idGroup.Name = "_idGroup";
            _idGroup.Size = new Size( 394, 48 );
            _idGroup.TabIndex = 40;
            _idGroup.TabStop = false;
            _idGroup.Text = "Machine ID";
            // 
            // _memoryChkCrc
            // 
            _memoryChkCrc.Location = new Point( 469, 61 );
            _memoryChkCrc.Name = "_memoryChkCrc";
            _memoryChkCrc.ReadOnly = true;
            _memoryChkCrc.Size = new Size( 118, 20 );
            _memoryChkCrc.TabIndex = 46;
            // 
            // _memoryCrcLabel
            // 
            _memoryCrcLabel.AutoSize = true;
            _memoryCrcLabel.Location = new Point( 422, 64 );
            _memoryCrcLabel.Name = "_memoryCrcLabel";
            _memoryCrcLabel.Size = new Size( 41, 13 );
            _memoryCrcLabel.TabIndex = 45;
            _memoryCrcLabel.Text = "CRC32:";
            // 
            // _memoryChkMd5
            // 
            _memoryChkMd5.Location = new Point( 315, 62 );
            _memoryChkMd5.Name = "_memoryChkMd5";
            _memoryChkMd5.ReadOnly = true;
            _memoryChkMd5.Size = new Size( 90, 20 );
            _memoryChkMd5.TabIndex = 44;
            // 
            // _memoryMd5Label
            // 
            _memoryMd5Label.AutoSize = true;
            _memoryMd5Label.Location = new Point( 268, 65 );
            _memoryMd5Label.Name = "_memoryMd5Label";
            _memoryMd5Label.Size = new Size( 41, 13 );
            _memoryMd5Label.TabIndex = 43;
            _memoryMd5Label.Text = "CRC16:";
            // 
            // _memory
            // 
            _memory.Location = new Point( 122, 62 );
            _memory.Name = "_memory";
            _memory.ReadOnly = true;
            _memory.Size = new Size( 129, 20 );
            _memory.TabIndex = 42;
            // 
            // _memoryChk
            // 
            _memoryChk.AutoSize = true;
            _memoryChk.Checked = true;
            _memoryChk.CheckState = CheckState.Checked;
            _memoryChk.Location = new Point( 11, 63 );
            _memoryChk.Name = "_memoryChk";
            _memoryChk.Size = new Size( 63, 17 );
            _memoryChk.TabIndex = 41;
            _memoryChk.Text = "Memory";
            _memoryChk.UseVisualStyleBackColor = true;
            _memoryChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _hddSerialChkCrc
            // 
            _hddSerialChkCrc.Location = new Point( 469, 87 );
            _hddSerialChkCrc.Name = "_hddSerialChkCrc";
            _hddSerialChkCrc.ReadOnly = true;
            _hddSerialChkCrc.Size = new Size( 118, 20 );
            _hddSerialChkCrc.TabIndex = 52;
            // 
            // _hddSerialCrcLabel
            // 
            _hddSerialCrcLabel.AutoSize = true;
            _hddSerialCrcLabel.Location = new Point( 422, 90 );
            _hddSerialCrcLabel.Name = "_hddSerialCrcLabel";
            _hddSerialCrcLabel.Size = new Size( 41, 13 );
            _hddSerialCrcLabel.TabIndex = 51;
            _hddSerialCrcLabel.Text = "CRC32:";
            // 
            // _hddSerialChkMd5
            // 
            _hddSerialChkMd5.Location = new Point( 315, 88 );
            _hddSerialChkMd5.Name = "_hddSerialChkMd5";
            _hddSerialChkMd5.ReadOnly = true;
            _hddSerialChkMd5.Size = new Size( 90, 20 );
            _hddSerialChkMd5.TabIndex = 50;
            // 
            // _hddSerialMd5Label
            // 
            _hddSerialMd5Label.AutoSize = true;
            _hddSerialMd5Label.Location = new Point( 268, 91 );
            _hddSerialMd5Label.Name = "_hddSerialMd5Label";
            _hddSerialMd5Label.Size = new Size( 41, 13 );
            _hddSerialMd5Label.TabIndex = 49;
            _hddSerialMd5Label.Text = "CRC16:";
            // 
            // _hdd
            // 
            _hdd.Location = new Point( 122, 88 );
            _hdd.Name = "_hdd";
            _hdd.ReadOnly = true;
            _hdd.Size = new Size( 129, 20 );
            _hdd.TabIndex = 48;
            // 
            // _hddSerialChk
            // 
            _hddSerialChk.AutoSize = true;
            _hddSerialChk.Checked = true;
            _hddSerialChk.CheckState = CheckState.Checked;
            _hddSerialChk.Location = new Point( 11, 89 );
            _hddSerialChk.Name = "_hddSerialChk";
            _hddSerialChk.Size = new Size( 79, 17 );
            _hddSerialChk.TabIndex = 47;
            _hddSerialChk.Text = "HDD serial";
            _hddSerialChk.UseVisualStyleBackColor = true;
            _hddSerialChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _capacityChkCrc
            // 
            _capacityChkCrc.Location = new Point( 469, 113 );
            _capacityChkCrc.Name = "_capacityChkCrc";
            _capacityChkCrc.ReadOnly = true;
            _capacityChkCrc.Size = new Size( 118, 20 );
            _capacityChkCrc.TabIndex = 58;
            // 
            // _capacityCrcLabel
            // 
            _capacityCrcLabel.AutoSize = true;
            _capacityCrcLabel.Location = new Point( 422, 116 );
            _capacityCrcLabel.Name = "_capacityCrcLabel";
            _capacityCrcLabel.Size = new Size( 41, 13 );
            _capacityCrcLabel.TabIndex = 57;
            _capacityCrcLabel.Text = "CRC32:";
            // 
            // _capacityChkMd5
            // 
            _capacityChkMd5.Location = new Point( 315, 114 );
            _capacityChkMd5.Name = "_capacityChkMd5";
            _capacityChkMd5.ReadOnly = true;
            _capacityChkMd5.Size = new Size( 90, 20 );
            _capacityChkMd5.TabIndex = 56;
            // 
            // _capacityMd5Label
            // 
            _capacityMd5Label.AutoSize = true;
            _capacityMd5Label.Location = new Point( 268, 117 );
            _capacityMd5Label.Name = "_capacityMd5Label";
            _capacityMd5Label.Size = new Size( 41, 13 );
            _capacityMd5Label.TabIndex = 55;
            _capacityMd5Label.Text = "CRC16:";
            // 
            // _capacity
            // 
            _capacity.Location = new Point( 122, 114 );
            _capacity.Name = "_capacity";
            _capacity.ReadOnly = true;
            _capacity.Size = new Size( 129, 20 );
            _capacity.TabIndex = 54;
            // 
            // _capacityChk
            // 
            _capacityChk.AutoSize = true;
            _capacityChk.Checked = true;
            _capacityChk.CheckState = CheckState.Checked;
            _capacityChk.Location = new Point( 11, 115 );
            _capacityChk.Name = "_capacityChk";
            _capacityChk.Size = new Size( 94, 17 );
            _capacityChk.TabIndex = 53;
            _capacityChk.Text = "HDD capacity";
            _capacityChk.UseVisualStyleBackColor = true;
            _capacityChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _motherboardSerialChkCrc
            // 
            _motherboardSerialChkCrc.Location = new Point( 470, 165 );
            _motherboardSerialChkCrc.Name = "_motherboardSerialChkCrc";
            _motherboardSerialChkCrc.ReadOnly = true;
            _motherboardSerialChkCrc.Size = new Size( 118, 20 );
            _motherboardSerialChkCrc.TabIndex = 64;
            // 
            // _motherboardSerialCrcLabel
            // 
            _motherboardSerialCrcLabel.AutoSize = true;
            _motherboardSerialCrcLabel.Location = new Point( 423, 168 );
            _motherboardSerialCrcLabel.Name = "_motherboardSerialCrcLabel";
            _motherboardSerialCrcLabel.Size = new Size( 41, 13 );
            _motherboardSerialCrcLabel.TabIndex = 63;
            _motherboardSerialCrcLabel.Text = "CRC32:";
            // 
            // _motherboardSerialChkMd5
            // 
            _motherboardSerialChkMd5.Location = new Point( 316, 166 );
            _motherboardSerialChkMd5.Name = "_motherboardSerialChkMd5";
            _motherboardSerialChkMd5.ReadOnly = true;
            _motherboardSerialChkMd5.Size = new Size( 90, 20 );
            _motherboardSerialChkMd5.TabIndex = 62;
            // 
            // _motherboardSerialMd5Label
            // 
            _motherboardSerialMd5Label.AutoSize = true;
            _motherboardSerialMd5Label.Location = new Point( 269, 169 );
            _motherboardSerialMd5Label.Name = "_motherboardSerialMd5Label";
            _motherboardSerialMd5Label.Size = new Size( 41, 13 );
            _motherboardSerialMd5Label.TabIndex = 61;
            _motherboardSerialMd5Label.Text = "CRC16:";
            // 
            // _motherboardSerial
            // 
            _motherboardSerial.Location = new Point( 123, 166 );
            _motherboardSerial.Name = "_motherboardSerial";
            _motherboardSerial.ReadOnly = true;
            _motherboardSerial.Size = new Size( 129, 20 );
            _motherboardSerial.TabIndex = 60;
            // 
            // _bilingChk
            // 
            _bilingChk.AutoSize = true;
            _bilingChk.Checked = true;
            _bilingChk.CheckState = CheckState.Checked;
            _bilingChk.Location = new Point( 12, 167 );
            _bilingChk.Name = "_bilingChk";
            _bilingChk.Size = new Size( 105, 17 );
            _bilingChk.TabIndex = 59;
            _bilingChk.Text = "Mainboard serial";
            _bilingChk.UseVisualStyleBackColor = true;
            _bilingChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _biosChkCrc
            // 
            _biosChkCrc.Location = new Point( 469, 191 );
            _biosChkCrc.Name = "_biosChkCrc";
            _biosChkCrc.ReadOnly = true;
            _biosChkCrc.Size = new Size( 118, 20 );
            _biosChkCrc.TabIndex = 70;
            // 
            // _biosCrcLabel
            // 
            _biosCrcLabel.AutoSize = true;
            _biosCrcLabel.Location = new Point( 422, 194 );
            _biosCrcLabel.Name = "_biosCrcLabel";
            _biosCrcLabel.Size = new Size( 41, 13 );
            _biosCrcLabel.TabIndex = 69;
            _biosCrcLabel.Text = "CRC32:";
            // 
            // _biosChkMd5
            // 
            _biosChkMd5.Location = new Point( 315, 192 );
            _biosChkMd5.Name = "_biosChkMd5";
            _biosChkMd5.ReadOnly = true;
            _biosChkMd5.Size = new Size( 90, 20 );
            _biosChkMd5.TabIndex = 68;
            // 
            // _biosMd5Label
            // 
            _biosMd5Label.AutoSize = true;
            _biosMd5Label.Location = new Point( 268, 195 );
            _biosMd5Label.Name = "_biosMd5Label";
            _biosMd5Label.Size = new Size( 41, 13 );
            _biosMd5Label.TabIndex = 67;
            _biosMd5Label.Text = "CRC16:";
            // 
            // _bios
            // 
            _bios.Location = new Point( 122, 192 );
            _bios.Name = "_bios";
            _bios.ReadOnly = true;
            _bios.Size = new Size( 129, 20 );
            _bios.TabIndex = 66;
            // 
            // _biosChk
            // 
            _biosChk.AutoSize = true;
            _biosChk.Checked = true;
            _biosChk.CheckState = CheckState.Checked;
            _biosChk.Location = new Point( 11, 193 );
            _biosChk.Name = "_biosChk";
            _biosChk.Size = new Size( 89, 17 );
            _biosChk.TabIndex = 65;
            _biosChk.Text = "BIOS version";
            _biosChk.UseVisualStyleBackColor = true;
            _biosChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _machineChkCrc
            // 
            _machineChkCrc.Location = new Point( 469, 217 );
            _machineChkCrc.Name = "_machineChkCrc";
            _machineChkCrc.ReadOnly = true;
            _machineChkCrc.Size = new Size( 118, 20 );
            _machineChkCrc.TabIndex = 76;
            // 
            // _machineCrcLabel
            // 
            _machineCrcLabel.AutoSize = true;
            _machineCrcLabel.Location = new Point( 422, 220 );
            _machineCrcLabel.Name = "_machineCrcLabel";
            _machineCrcLabel.Size = new Size( 41, 13 );
            _machineCrcLabel.TabIndex = 75;
            _machineCrcLabel.Text = "CRC32:";
            // 
            // _machineChkMd5
            // 
            _machineChkMd5.Location = new Point( 315, 218 );
            _machineChkMd5.Name = "_machineChkMd5";
            _machineChkMd5.ReadOnly = true;
            _machineChkMd5.Size = new Size( 90, 20 );
            _machineChkMd5.TabIndex = 74;
            // 
            // _machineMd5Label
            // 
            _machineMd5Label.AutoSize = true;
            _machineMd5Label.Location = new Point( 268, 221 );
            _machineMd5Label.Name = "_machineMd5Label";
            _machineMd5Label.Size = new Size( 41, 13 );
            _machineMd5Label.TabIndex = 73;
            _machineMd5Label.Text = "CRC16:";
            // 
            // _machine
            // 
            _machine.Location = new Point( 122, 218 );
            _machine.Name = "_machine";
            _machine.ReadOnly = true;
            _machine.Size = new Size( 129, 20 );
            _machine.TabIndex = 72;
            // 
            // _machineChk
            // 
            _machineChk.AutoSize = true;
            _machineChk.Checked = true;
            _machineChk.CheckState = CheckState.Checked;
            _machineChk.Location = new Point( 11, 219 );
            _machineChk.Name = "_machineChk";
            _machineChk.Size = new Size( 98, 17 );
            _machineChk.TabIndex = 71;
            _machineChk.Text = "Machine name";
            _machineChk.UseVisualStyleBackColor = true;
            _machineChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _domainChkCrc
            // 
            _domainChkCrc.Location = new Point( 469, 243 );
            _domainChkCrc.Name = "_domainChkCrc";
            _domainChkCrc.ReadOnly = true;
            _domainChkCrc.Size = new Size( 118, 20 );
            _domainChkCrc.TabIndex = 82;
            // 
            // _domainCrcLabel
            // 
            _domainCrcLabel.AutoSize = true;
            _domainCrcLabel.Location = new Point( 422, 246 );
            _domainCrcLabel.Name = "_domainCrcLabel";
            _domainCrcLabel.Size = new Size( 41, 13 );
            _domainCrcLabel.TabIndex = 81;
            _domainCrcLabel.Text = "CRC32:";
            // 
            // _domainChkMd5
            // 
            _domainChkMd5.Location = new Point( 315, 244 );
            _domainChkMd5.Name = "_domainChkMd5";
            _domainChkMd5.ReadOnly = true;
            _domainChkMd5.Size = new Size( 90, 20 );
            _domainChkMd5.TabIndex = 80;
            // 
            // _domainMd5Label
            // 
            _domainMd5Label.AutoSize = true;
            _domainMd5Label.Location = new Point( 268, 247 );
            _domainMd5Label.Name = "_domainMd5Label";
            _domainMd5Label.Size = new Size( 41, 13 );
            _domainMd5Label.TabIndex = 79;
            _domainMd5Label.Text = "CRC16:";
            // 
            // _domain
            // 
            _domain.Location = new Point( 122, 244 );
            _domain.Name = "_domain";
            _domain.ReadOnly = true;
            _domain.Size = new Size( 129, 20 );
            _domain.TabIndex = 78;
            // 
            // _domainChk
            // 
            _domainChk.AutoSize = true;
            _domainChk.Checked = true;
            _domainChk.CheckState = CheckState.Checked;
            _domainChk.Location = new Point( 11, 245 );
            _domainChk.Name = "_domainChk";
            _domainChk.Size = new Size( 93, 17 );
            _domainChk.TabIndex = 77;
            _domainChk.Text = "Domain name";
            _domainChk.UseVisualStyleBackColor = true;
            _domainChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _userNameChkCrc
            // 
            _userNameChkCrc.Location = new Point( 469, 269 );
            _userNameChkCrc.Name = "_userNameChkCrc";
            _userNameChkCrc.ReadOnly = true;
            _userNameChkCrc.Size = new Size( 118, 20 );
            _userNameChkCrc.TabIndex = 88;
            // 
            // _userNameCrcLabel
            // 
            _userNameCrcLabel.AutoSize = true;
            _userNameCrcLabel.Location = new Point( 422, 272 );
            _userNameCrcLabel.Name = "_userNameCrcLabel";
            _userNameCrcLabel.Size = new Size( 41, 13 );
            _userNameCrcLabel.TabIndex = 87;
            _userNameCrcLabel.Text = "CRC32:";
            // 
            // _userNameChkMd5
            // 
            _userNameChkMd5.Location = new Point( 315, 270 );
            _userNameChkMd5.Name = "_userNameChkMd5";
            _userNameChkMd5.ReadOnly = true;
            _userNameChkMd5.Size = new Size( 90, 20 );
            _userNameChkMd5.TabIndex = 86;
            // 
            // _userNameMd5Label
            // 
            _userNameMd5Label.AutoSize = true;
            _userNameMd5Label.Location = new Point( 268, 273 );
            _userNameMd5Label.Name = "_userNameMd5Label";
            _userNameMd5Label.Size = new Size( 41, 13 );
            _userNameMd5Label.TabIndex = 85;
            _userNameMd5Label.Text = "CRC16:";
            // 
            // _userName
            // 
            _userName.Location = new Point( 122, 270 );
            _userName.Name = "_userName";
            _userName.ReadOnly = true;
            _userName.Size = new Size( 129, 20 );
            _userName.TabIndex = 84;
            // 
            // _userNameChk
            // 
            _userNameChk.AutoSize = true;
            _userNameChk.Checked = true;
            _userNameChk.CheckState = CheckState.Checked;
            _userNameChk.Location = new Point( 11, 271 );
            _userNameChk.Name = "_userNameChk";
            _userNameChk.Size = new Size( 79, 17 );
            _userNameChk.TabIndex = 83;
            _userNameChk.Text = "User name";
            _userNameChk.UseVisualStyleBackColor = true;
            _userNameChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _userSidChkCrc
            // 
            _userSidChkCrc.Location = new Point( 469, 295 );
            _userSidChkCrc.Name = "_userSidChkCrc";
            _userSidChkCrc.ReadOnly = true;
            _userSidChkCrc.Size = new Size( 118, 20 );
            _userSidChkCrc.TabIndex = 94;
            // 
            // _userSidCrcLabel
            // 
            _userSidCrcLabel.AutoSize = true;
            _userSidCrcLabel.Location = new Point( 422, 298 );
            _userSidCrcLabel.Name = "_userSidCrcLabel";
            _userSidCrcLabel.Size = new Size( 41, 13 );
            _userSidCrcLabel.TabIndex = 93;
            _userSidCrcLabel.Text = "CRC32:";
            // 
            // _userSidChkMd5
            // 
            _userSidChkMd5.Location = new Point( 315, 296 );
            _userSidChkMd5.Name = "_userSidChkMd5";
            _userSidChkMd5.ReadOnly = true;
            _userSidChkMd5.Size = new Size( 90, 20 );
            _userSidChkMd5.TabIndex = 92;
            // 
            // _userSidMd5Label
            // 
            _userSidMd5Label.AutoSize = true;
            _userSidMd5Label.Location = new Point( 268, 299 );
            _userSidMd5Label.Name = "_userSidMd5Label";
            _userSidMd5Label.Size = new Size( 41, 13 );
            _userSidMd5Label.TabIndex = 91;
            _userSidMd5Label.Text = "CRC16:";
            // 
            // _userSid
            // 
            _userSid.Location = new Point( 122, 296 );
            _userSid.Name = "_userSid";
            _userSid.ReadOnly = true;
            _userSid.Size = new Size( 129, 20 );
            _userSid.TabIndex = 90;
            // 
            // _userSidChk
            // 
            _userSidChk.AutoSize = true;
            _userSidChk.Checked = true;
            _userSidChk.CheckState = CheckState.Checked;
            _userSidChk.Location = new Point( 11, 297 );
            _userSidChk.Name = "_userSidChk";
            _userSidChk.Size = new Size( 69, 17 );
            _userSidChk.TabIndex = 89;
            _userSidChk.Text = "User SID";
            _userSidChk.UseVisualStyleBackColor = true;
            _userSidChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _machineSidChkCrc
            // 
            _machineSidChkCrc.Location = new Point( 469, 321 );
            _machineSidChkCrc.Name = "_machineSidChkCrc";
            _machineSidChkCrc.ReadOnly = true;
            _machineSidChkCrc.Size = new Size( 118, 20 );
            _machineSidChkCrc.TabIndex = 100;
            // 
            // _machineSidCrcLabel
            // 
            _machineSidCrcLabel.AutoSize = true;
            _machineSidCrcLabel.Location = new Point( 422, 324 );
            _machineSidCrcLabel.Name = "_machineSidCrcLabel";
            _machineSidCrcLabel.Size = new Size( 41, 13 );
            _machineSidCrcLabel.TabIndex = 99;
            _machineSidCrcLabel.Text = "CRC32:";
            // 
            // _machineSidChkMd5
            // 
            _machineSidChkMd5.Location = new Point( 315, 322 );
            _machineSidChkMd5.Name = "_machineSidChkMd5";
            _machineSidChkMd5.ReadOnly = true;
            _machineSidChkMd5.Size = new Size( 90, 20 );
            _machineSidChkMd5.TabIndex = 98;
            // 
            // _machineSidMd5Label
            // 
            _machineSidMd5Label.AutoSize = true;
            _machineSidMd5Label.Location = new Point( 268, 325 );
            _machineSidMd5Label.Name = "_machineSidMd5Label";
            _machineSidMd5Label.Size = new Size( 41, 13 );
            _machineSidMd5Label.TabIndex = 97;
            _machineSidMd5Label.Text = "CRC16:";
            // 
            // _machineSid
            // 
            _machineSid.Location = new Point( 122, 322 );
            _machineSid.Name = "_machineSid";
            _machineSid.ReadOnly = true;
            _machineSid.Size = new Size( 129, 20 );
            _machineSid.TabIndex = 96;
            // 
            // _machineSidChk
            // 
            _machineSidChk.AutoSize = true;
            _machineSidChk.Checked = true;
            _machineSidChk.CheckState = CheckState.Checked;
            _machineSidChk.Location = new Point( 11, 323 );
            _machineSidChk.Name = "_machineSidChk";
            _machineSidChk.Size = new Size( 88, 17 );
            _machineSidChk.TabIndex = 95;
            _machineSidChk.Text = "Machine SID";
            _machineSidChk.UseVisualStyleBackColor = true;
            _machineSidChk.CheckedChanged += new EventHandler( _changed );
            // 
            // _all
            // 
            _all.AutoSize = true;
            _all.Checked = true;
            _all.CheckState = CheckState.Checked;
            _all.Location = new Point( 12, 14 );
            _all.Name = "_all";
            _all.Size = new Size( 114, 17 );
            _all.TabIndex = 101;
            _all.Text = "Select all";
            _all.UseVisualStyleBackColor = true;
            _all.CheckedChanged += new EventHandler( _all_CheckedChanged );
            // 
            // MachineForm
            // 
            AutoScaleDimensions = new SizeF( 6F, 13F );
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size( 597, 424 );
            Controls.Add( _all );
            Controls.Add( _machineSidChkCrc );
            Controls.Add( _machineSidCrcLabel );
            Controls.Add( _machineSidChkMd5 );
            Controls.Add( _machineSidMd5Label );
            Controls.Add( _machineSid );
            Controls.Add( _machineSidChk );
            Controls.Add( _userSidChkCrc );
            Controls.Add( _userSidCrcLabel );
            Controls.Add( _userSidChkMd5 );
            Controls.Add( _userSidMd5Label );
            Controls.Add( _userSid );
            Controls.Add( _userSidChk );
            Controls.Add( _userNameChkCrc );
            Controls.Add( _userNameCrcLabel );
            Controls.Add( _userNameChkMd5 );
            Controls.Add( _userNameMd5Label );
            Controls.Add( _userName );
            Controls.Add( _userNameChk );
            Controls.Add( _domainChkCrc );
            Controls.Add( _domainCrcLabel );
            Controls.Add( _domainChkMd5 );
            Controls.Add( _domainMd5Label );
            Controls.Add( _domain );
            Controls.Add( _domainChk );
            Controls.Add( _machineChkCrc );
            Controls.Add( _machineCrcLabel );
            Controls.Add( _machineChkMd5 );
            Controls.Add( _machineMd5Label );
            Controls.Add( _machine );
            Controls.Add( _machineChk );
            Controls.Add( _biosChkCrc );
            Controls.Add( _biosCrcLabel );
            Controls.Add( _biosChkMd5 );
            Controls.Add( _biosMd5Label );
            Controls.Add( _bios );
            Controls.Add( _biosChk );
            Controls.Add( _motherboardSerialChkCrc );
            Controls.Add( _motherboardSerialCrcLabel );
            Controls.Add( _motherboardSerialChkMd5 );
            Controls.Add( _motherboardSerialMd5Label );
            Controls.Add( _motherboardSerial );
            Controls.Add( _bilingChk );
            Controls.Add( _capacityChkCrc );
            Controls.Add( _capacityCrcLabel );
            Controls.Add( _capacityChkMd5 );
            Controls.Add( _capacityMd5Label );
            Controls.Add( _capacity );
            Controls.Add( _capacityChk );
            Controls.Add( _hddSerialChkCrc );
            Controls.Add( _hddSerialCrcLabel );
            Controls.Add( _hddSerialChkMd5 );
            Controls.Add( _hddSerialMd5Label );
            Controls.Add( _hdd );
            Controls.Add( _hddSerialChk );
            Controls.Add( _memoryChkCrc );
            Controls.Add( _memoryCrcLabel );
            Controls.Add( _memoryChkMd5 );
            Controls.Add( _memoryMd5Label );
            Controls.Add( _memory );
            Controls.Add( _memoryChk );
            Controls.Add( _idGroup );
            Controls.Add( _macChkCrc );
            Controls.Add( _macCrcLabel );
            Controls.Add( _macChkMd5 );
            Controls.Add( _macMd5Label );
            Controls.Add( _mac );
            Controls.Add( _macChk );
            Controls.Add( _cpuChkCrc );
            Controls.Add( _processorIdCrcLabel );
            Controls.Add( _cpuChkMd5 );
            Controls.Add( _processorIdMd5Label );
            Controls.Add( _processorId );
            Controls.Add( _processorIdChk );
            Controls.Add( _ok );
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = ( (Icon)( resources.GetObject( "$this.Icon" ) ) );
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MachineForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Machine ID";
            _idGroup.ResumeLayout( false );
            _idGroup.PerformLayout();
            ResumeLayout( false );
            PerformLayout();
        }
    }
}
