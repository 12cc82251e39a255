/*
 * Records a check box's Checked state in eh; IsUnchanged compares the live state with it, so it is
 * meaningful only after CaptureValue has run.
 */
using System;
using System.Windows.Forms;


internal class CheckBoxBinding : d5
{

    public CheckBoxBinding(CheckBox checkBox) : base(checkBox)
    {
    }

    public override bool IsUnchanged()
    {
        return eh == ((CheckBox)ec).Checked;
    }

    public override void HookChangeEvent()
    {
        ((CheckBox)ec).CheckedChanged += new EventHandler(a);
    }

    public override void CaptureValue()
    {
        eh = ((CheckBox)ec).Checked;
    }
}
