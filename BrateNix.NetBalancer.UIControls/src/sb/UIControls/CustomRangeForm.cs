namespace sb.UIControls
{
    using BrateNix.NetBalancer.Core.Utils.TrafficHistory;
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// "Custom Traffic Range...": how many seconds, minutes, hours or days the traffic chart shows.
    /// </summary>
    public class CustomRangeForm : Form
    {
        public CustomRangeForm()
        {
            Text = Localizer.Localize("Custom Traffic Range...", 0x264, new object[0]);
            // Minimum and Maximum are set before Value because NumericUpDown rejects a Value
            // outside its range. The stored setting must therefore lie between 1 and 10000.
            var amount = new NumericUpDown { Minimum = 1, Maximum = 10000, Value = RegistrySettings.GetValue("TraficChartTime", 60), Dock = DockStyle.Top };
            var unit = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(TimeUnit)), Dock = DockStyle.Top };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // Settings are written only on OK; closing the form any other way leaves them
            // unchanged.
            ok.Click += delegate
            {
                RegistrySettings.SetValue("TraficChartTime", (int)amount.Value);
                RegistrySettings.SetValue("TraficChartTimeUnit", (TimeUnit)unit.SelectedItem);
            };
            // Set on Load because a data-bound ComboBox has no items until it gets a binding
            // context.
            Load += delegate { unit.SelectedItem = RegistrySettings.GetValue("TraficChartTimeUnit", TimeUnit.Second); };
            AcceptButton = ok;
            ClientSize = new System.Drawing.Size(220, 80);
            // Docking runs from the last control in the collection, so amount sits above unit.
            Controls.AddRange(new Control[] { ok, unit, amount });
        }
    }
}
