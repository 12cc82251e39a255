/*
 * Tracks one radio button's Checked state; selecting a sibling in the same group also fires
 * CheckedChanged here when this button clears.
 */
using System;
using System.Windows.Forms;
internal class RadioButtonBinding : ControlWatcher {
    public RadioButtonBinding(RadioButton checkRadio) : base(checkRadio) {
    }
    public override bool ValueMatches() {
        return OldRadioState == ((RadioButton)CheckInput).Checked;
    }
    public override void Subscribe() {
        ((RadioButton)CheckInput).CheckedChanged += new EventHandler(checkDataChanged);
    }
    public override void SaveValue() {
        OldRadioState = ((RadioButton)CheckInput).Checked;
    }
}
