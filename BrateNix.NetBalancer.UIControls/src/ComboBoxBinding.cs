/*
 * Tracks a ComboBox through three values, Text, SelectedIndex and SelectedItem, which
 * CaptureControlValue saves together and MatchesControlValue compares together.
 */
using System;
using System.Windows.Forms;

internal class ComboBoxBinding : ac
{
    public ComboBoxBinding(ComboBox A_0)
        : base(A_0)
    { }

    public override bool MatchesControlValue()
    {
        // All three must equal their saved copies, and the first mismatch returns false.
        if (wg != ((ComboBox)vy).SelectedItem)
        {
            return false;
        }

        if (we != ((ComboBox)vy).SelectedIndex)
        {
            return false;
        }

        return wf == vy.Text;
    }

    public override void HookValueChanged()
    {
        // One handler is attached to three events, so a single selection can invoke it more than
        // once.
        EventHandler handler = this.a;

        ((ComboBox)vy).SelectedIndexChanged += handler;
        ((ComboBox)vy).SelectedValueChanged += handler;
        vy.TextChanged += handler;
    }

    public override void CaptureControlValue()
    {
        wf = vy.Text;
        we = ((ComboBox)vy).SelectedIndex;
        wg = ((ComboBox)vy).SelectedItem;
    }
}
