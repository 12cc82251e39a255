using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrateNix.Ellipter;
using BrateNix.Ellipter.UI;
using BrateNix.Licensing;
using Xunit;
using static NetBalancer.Tests.FormDriver;

namespace NetBalancer.Tests
{
    public class EllipterUiTests
    {
        private static MainForm NewMainForm(params string[] args)
        {
            // The setting is cleared so that a new form doesn't open a project saved by an earlier
            // test.
            SettingsManager.Set("LastProjectOpened", string.Empty);
            return new MainForm(args);
        }

        [Fact]
        public void ProjectIsSavedAndReopenedWithItsKeysAndSettings()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ell");
            using (MainForm form = NewMainForm())
            {
                Field<ComboBox>(form, "m_SecretStrengthCombo").SelectedIndex = 3;
                // Keys are generated after the strength is chosen, so they are made at that
                // strength.
                Call(form, "OnGenerateKeyClick", null, EventArgs.Empty);
                Field<NumericUpDown>(form, "m_FromID").Value = 42;
                Field<TextBox>(form, "m_ProductInfoText").Text = "PRO";
                Field<CheckBox>(form, "m_ActiveUntilCheck").Checked = true;
                Field<DateTimePicker>(form, "m_ActiveUntilPicker").Value = new DateTime(2031, 1, 2);
                Call(form, "DoSaveProject", file);
                // Saving clears the unsaved-changes flag.
                Assert.False(Field<Validation.DirtyValidation.DirtyValidator>(form, "_dirtyValidator").IsDirty);

                using (MainForm reopened = NewMainForm(file))
                {
                    foreach (string box in new[] { "m_PrivateKeyText", "m_PublicKeyText", "m_ProductInfoText" })
                        Assert.Equal(Field<TextBox>(form, box).Text, Field<TextBox>(reopened, box).Text);
                    Assert.Equal(3, Field<ComboBox>(reopened, "m_SecretStrengthCombo").SelectedIndex);
                    Assert.Equal(42, Field<NumericUpDown>(reopened, "m_FromID").Value);
                    Assert.True(Field<CheckBox>(reopened, "m_ActiveUntilCheck").Checked);
                    // Only the date is compared, since the picker may also carry a time of day.
                    Assert.Equal(new DateTime(2031, 1, 2), Field<DateTimePicker>(reopened, "m_ActiveUntilPicker").Value.Date);
                    Assert.Equal(file, reopened.CurrentProjectFile);
                }
            }
        }

        [Fact]
        public void SerialsGoToTheLogWithTheChosenDelimiter()
        {
            using (MainForm form = NewMainForm())
            {
                Call(form, "OnGenerateKeyClick", null, EventArgs.Empty);
                Field<NumericUpDown>(form, "m_FromID").Value = 20;
                Field<NumericUpDown>(form, "m_SerialsToGenerate").Value = 3;
                Field<NumericUpDown>(form, "m_DelimitEvery").Value = 5;
                // Three serials from ID 20, with a dash after every 5 characters.
                Call(form, "OnCreateProductClick", null, EventArgs.Empty);

                string[] serials = Field<TextBox>(form, "m_SerialsText").Lines.Where(l => l.Length > 0).ToArray();
                Assert.Equal(3, serials.Length);
                foreach (string[] groups in serials.Select(s => s.Split('-')))
                    Assert.All(groups.Take(groups.Length - 1), group => Assert.Equal(5, group.Length));
                var manager = Field<SerialsManager>(form, "_serialsManager");
                // GetID reads a serial without its dashes.
                Assert.Equal(new long[] { 20, 21, 22 }, serials.Select(s => manager.GetID(s.Replace("-", ""))));
                // The start moves on to the first ID not yet used.
                Assert.Equal(23, Field<NumericUpDown>(form, "m_FromID").Value);

                // the "Last" link brings back the count and start of the last run
                Call(form, "OnDeveloperKeyLinkClick", null, null);
                Assert.Equal(20, Field<NumericUpDown>(form, "m_FromID").Value);
                Assert.Equal(3, Field<NumericUpDown>(form, "m_SerialsToGenerate").Value);

                Call(form, "OnClearLog", null, EventArgs.Empty);
                Assert.Equal("", Field<TextBox>(form, "m_SerialsText").Text);
            }
        }

        [Fact]
        public void ValidationShowsTheRefusalWhileNoDeveloperIsRegistered()
        {
            using (MainForm form = NewMainForm())
            {
                Call(form, "OnGenerateKeyClick", null, EventArgs.Empty);
                var manager = Field<SerialsManager>(form, "_serialsManager");
                // The form's manager is given the key from the box before a serial is made with
                // it.
                manager.PrivateKey = Field<TextBox>(form, "m_PrivateKeyText").Text;
                Field<TextBox>(form, "m_SerialToValidateText").Text = manager.CreateSerial(7);

                var captions = CloseDialogs(form, () => Call(form, "OnValidateKeyClick", null, EventArgs.Empty));

                // Even a serial made with the right key is refused while no developer is
                // registered, and no ID is shown.
                Assert.Equal(new[] { RefResources.EInvalidKey }, captions);
                Assert.Equal("", Field<TextBox>(form, "m_KeyIDText").Text);
            }
        }

        [Fact]
        public void AboutShowsAndExitAsksToSaveChanges()
        {
            using (MainForm form = NewMainForm())
            {
                Assert.Equal(new[] { "About " + RefResources.RProductName }, CloseDialogs(form, () => Call(form, "OnAboutMenu", null, EventArgs.Empty)));
                Field<TextBox>(form, "m_ProductInfoText").Text = "changed";
                form.Show();
                Assert.Contains(RefResources.SSave, CloseDialogs(form, () => Call(form, "OnExitMenu", null, EventArgs.Empty)));
            }
        }

        [Fact]
        public void WrongDeveloperKeyIsRefused()
        {
            // The stored developer key is cleared so that the check starts with none registered.
            SettingsManager.Set("DeveloperKey", string.Empty);
            var manager = new SerialsManager();
            using (var form = new DeveloperKeyForm(manager))
            {
                Field<TextBox>(form, "txtName").Text = "Someone";
                Field<TextBox>(form, "txtKey").Text = "ABCDEF1GHJK1APQR";
                var captions = CloseDialogs(form, () => Call(form, "OnKeyRefresh", null, EventArgs.Empty));

                Assert.Equal(new[] { "Developer key" }, captions);
                Assert.NotEqual(DialogResult.OK, form.DialogResult);
                // A refused key is not stored.
                Assert.Equal(string.Empty, SettingsManager.Get("DeveloperKey", string.Empty));
                Assert.False(manager.IsDeveloperRegistered());
            }
        }

        [Fact]
        public void ChecksumFormShowsCrc16AndCrc32OfTheText()
        {
            using (var form = new ChecksumForm())
            {
                Field<TextBox>(form, "txtString").Text = "123456789";
                // Both sums are shown as decimal numbers.
                Assert.Equal("47933", Field<TextBox>(form, "txtChecksum").Text);
                Assert.Equal("3421780262", Field<TextBox>(form, "txtChecksum32").Text);
            }
        }

        [Fact]
        public void MachineFormListsThisMachinesIdentifiers()
        {
            using (var form = new MachineForm())
            {
                Assert.Equal(Environment.MachineName, Field<TextBox>(form, "_machine").Text);
                Assert.Equal(string.Join(", ", MachineInfoReader.GetNetworkCardMac()), Field<TextBox>(form, "_mac").Text);
                // it opens with every identifier ticked, and the machine's ID of them all
                Assert.Equal(BrateNix.Licensing.SerialsManager.GetMachineID().ToString(), Field<TextBox>(form, "_id").Text);
                Field<CheckBox>(form, "_all").Checked = true;
                // Ticking "all" and then unticking it clears every identifier, which gives the ID
                // "000000".
                Field<CheckBox>(form, "_all").Checked = false;
                Assert.Equal("000000", Field<TextBox>(form, "_id").Text);
                Field<CheckBox>(form, "_machineChk").Checked = true;
                // With only the machine name ticked, the ID is the one read from the machine name
                // alone.
                Assert.Equal(MachineInfoReader.ReadMachineID(MachineInfo.MachineName).ToString(), Field<TextBox>(form, "_id").Text);
            }
        }
    }
}
