/*
 * Captures a NumericUpDown's decimal Value in eu and treats the control as unchanged while Value
 * still equals it; ValueChanged is routed to a.
 */
using System;
using System.Windows.Forms;


internal class NumericUpDownBinding : d5
{

    public NumericUpDownBinding(NumericUpDown numericUpDown) : base(numericUpDown)
    {
    }

    public override bool IsUnchanged()
    {
        return eu == ((NumericUpDown)ec).Value;
    }

    public override void HookChangeEvent()
    {
        ((NumericUpDown)ec).ValueChanged += new EventHandler(a);
    }

    public override void CaptureValue()
    {
        eu = ((NumericUpDown)ec).Value;
    }
}
