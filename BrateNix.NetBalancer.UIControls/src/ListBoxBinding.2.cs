/*
 * Tracks a list box by its SelectedItem: SaveValue stores it, ValueMatches compares the current
 * one with it, and SelectedValueChanged triggers checkDataChanged.
 */
using System;
using System.Windows.Forms;
internal class ListBoxBinding : ControlWatcher {
    public ListBoxBinding(ListBox listBox) : base(listBox) {
    }
    public override bool ValueMatches() {
        return (OldListState == ((ListBox)CheckInput).SelectedItem);
    }
    public override void Subscribe() {
        ((ListControl)((ListBox)CheckInput)).SelectedValueChanged += new EventHandler(checkDataChanged);
    }
    public override void SaveValue() {
        OldListState = ((ListBox)CheckInput).SelectedItem;
    }
}
