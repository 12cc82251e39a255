/*
 * Compares a text box's current Text with the copy CaptureValue put in eg; plain and masked text
 * boxes share this binding, since only Text and TextChanged are used.
 */
using System;
using System.Windows.Forms;


internal class TextBoxBinding : d5
{

    public TextBoxBinding(TextBox textBox) : base(textBox)
    {
    }

    public TextBoxBinding(MaskedTextBox maskedTextBox) : base(maskedTextBox)
    {
    }

    public override bool IsUnchanged()
    {
        return eg == ec.Text;
    }

    public override void HookChangeEvent()
    {
        ec.TextChanged += new EventHandler(a);
    }

    public override void CaptureValue()
    {
        eg = ec.Text;
    }
}
