/*
 * Tracks a combo box's text, selected index and selected item together, and counts it as unchanged
 * only when all three still equal what CaptureValue stored.
 */
using System;
using System.Windows.Forms;


internal class ComboBoxBinding : d5
{

    public ComboBoxBinding(ComboBox comboBox) : base(comboBox)
    {
    }

    public override bool IsUnchanged()
    {
        if (et != ((ComboBox)ec).SelectedItem)
        {
            return false;
        }

        if (eo != ((ComboBox)ec).SelectedIndex)
        {
            return false;
        }

        return eq == ec.Text;
    }

    public override void HookChangeEvent()
    {
        // One delegate serves three events, so a single selection may invoke a more than once.
        EventHandler f = new EventHandler(a);
        ((ComboBox)ec).SelectedIndexChanged += f;
        ((ComboBox)ec).SelectedValueChanged += f;
        ec.TextChanged += f;
    }

    public override void CaptureValue()
    {
        eq = ec.Text;
        eo = ((ComboBox)ec).SelectedIndex;
        et = ((ComboBox)ec).SelectedItem;
    }
}
