/*
 * Tracks a NumericUpDown's Value: CaptureControlValue saves it in wh, MatchesControlValue compares
 * the live Value with it, and ValueChanged is routed to a.
 */
using System.Windows.Forms;

internal class NumericUpDownBinding : ac
{
    public NumericUpDownBinding(NumericUpDown A_0)
        : base(A_0)
    { }

    public override bool MatchesControlValue()
    {
        // Value is a decimal, so 1.0 and 1.00 compare equal, but any other difference, however
        // small, is a mismatch.
        return wh == ((NumericUpDown)vy).Value;
    }

    public override void HookValueChanged()
    {
        ((NumericUpDown)vy).ValueChanged += this.a;
    }

    public override void CaptureControlValue()
    {
        wh = ((NumericUpDown)vy).Value;
    }
}
