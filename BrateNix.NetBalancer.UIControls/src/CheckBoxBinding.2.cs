/*
 * Keeps a snapshot of the check box's Checked state: SaveValue records it, ValueMatches compares
 * the live state with it, and Subscribe routes CheckedChanged to checkDataChanged.
 */
using System;
using System.Windows.Forms;
internal class CheckBoxBinding : ControlWatcher {
    public CheckBoxBinding(CheckBox checkBox) : base(checkBox) {
    }
    public override bool ValueMatches() {
        return OldCheckState == ((CheckBox)CheckInput).Checked;
    }
    public override void Subscribe() {
        ((CheckBox)CheckInput).CheckedChanged += new EventHandler(checkDataChanged);
    }
    public override void SaveValue() {
        OldCheckState = ((CheckBox)CheckInput).Checked;
    }
}
