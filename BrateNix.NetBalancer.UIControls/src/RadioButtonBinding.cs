/*
 * Tracks a RadioButton's Checked state: CaptureControlValue saves it in wc, MatchesControlValue
 * compares the live state with it, and CheckedChanged is routed to a.
 */
using System.Windows.Forms;

internal class RadioButtonBinding : ac
{
    public RadioButtonBinding(RadioButton A_0)
        : base(A_0)
    { }

    public override bool MatchesControlValue()
    {
        return wc == ((RadioButton)vy).Checked;
    }

    /// <summary>
    /// Checking another button in the same group clears this one, so this event also fires when a
    /// sibling is chosen.
    /// </summary>
    public override void HookValueChanged()
    {
        ((RadioButton)vy).CheckedChanged += this.a;
    }

    public override void CaptureControlValue()
    {
        wc = ((RadioButton)vy).Checked;
    }
}
