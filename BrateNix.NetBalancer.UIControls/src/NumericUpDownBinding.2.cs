/*
 * Tracks a numeric up-down's decimal Value: SaveValue stores a baseline, ValueMatches compares
 * against it, and ValueChanged triggers checkDataChanged.
 */
using System;
using System.Windows.Forms;
internal class NumericUpDownBinding : ControlWatcher {
    public NumericUpDownBinding(NumericUpDown control) : base(control) {
    }
    public override bool ValueMatches() {
        return OldNumericValue == ((NumericUpDown)CheckInput).Value;
    }
    public override void Subscribe() {
        ((NumericUpDown)CheckInput).ValueChanged += new EventHandler(checkDataChanged);
    }
    public override void SaveValue() {
        OldNumericValue = ((NumericUpDown)CheckInput).Value;
    }
}
