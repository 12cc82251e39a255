/*
 * Tracks a TextBox or MaskedTextBox by its Text; both constructors share the same snapshot,
 * compare and TextChanged subscription.
 */
using System;
using System.Windows.Forms;
internal class TextBoxBinding : ControlWatcher {
    public TextBoxBinding(TextBox textInput) : base(textInput) {
    }
    public TextBoxBinding(MaskedTextBox maskedInput) : base(maskedInput) {
    }
    public override bool ValueMatches() {
        return checkText == CheckInput.Text;
    }
    public override void Subscribe() {
        CheckInput.TextChanged += new EventHandler(checkDataChanged);
    }
    public override void SaveValue() {
        checkText = CheckInput.Text;
    }
}
