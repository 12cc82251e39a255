/*
 * Tracks the Text of a TextBox or MaskedTextBox, and both constructors share the same Text-based
 * capture, comparison and TextChanged hook.
 */
using System.Windows.Forms;

internal class TextBoxBinding : ac
{
    public TextBoxBinding(TextBox A_0) : base(A_0)
    {

    }

    public TextBoxBinding(MaskedTextBox A_0) : base(A_0)
    {

    }

    public override bool MatchesControlValue()
    {
        return wa == vy.Text;
    }

    public override void HookValueChanged()
    {
        vy.TextChanged += this.a;
    }

    public override void CaptureControlValue()
    {
        wa = vy.Text;
    }
}
