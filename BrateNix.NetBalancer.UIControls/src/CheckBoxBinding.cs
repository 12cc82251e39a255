/*
 * Tracks a CheckBox's Checked state: CaptureControlValue saves it in wb, MatchesControlValue
 * compares the live state with it, and CheckedChanged is routed to a.
 */
using System.Windows.Forms;

internal class CheckBoxBinding : ac
{
    public CheckBoxBinding(CheckBox A_0)
        : base(A_0)
    { }

    public override bool MatchesControlValue()
    {
        return wb == ((CheckBox)vy).Checked;
    }

    public override void HookValueChanged()
    {
        ((CheckBox)vy).CheckedChanged += this.a;
    }

    public override void CaptureControlValue()
    {
        wb = ((CheckBox)vy).Checked;
    }
}
