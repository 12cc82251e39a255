/*
 * Keeps a radio button's Checked state in ek for IsUnchanged; CheckedChanged goes to a, so being
 * cleared by another button in its group also reaches it.
 */
using System;
using System.Windows.Forms;


internal class RadioButtonBinding : d5
{

    public RadioButtonBinding(RadioButton radioButton) : base(radioButton)
    {
    }

    public override bool IsUnchanged()
    {
        return ek == ((RadioButton)ec).Checked;
    }

    public override void HookChangeEvent()
    {
        ((RadioButton)ec).CheckedChanged += new EventHandler(a);
    }

    public override void CaptureValue()
    {
        ek = ((RadioButton)ec).Checked;
    }
}
