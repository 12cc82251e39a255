/*
 * Tracks a combo box through its selected item, selected index and text together, so edits typed
 * into the text count as changes as well as list picks.
 */
using System;
using System.Windows.Forms;
internal class ComboBoxBinding : ControlWatcher {
    public ComboBoxBinding(ComboBox comboBox) : base(comboBox) {
    }
    /// <summary>
    /// The three checks run in order and the first mismatch returns false; the result is true only
    /// when item, index and text all equal the snapshot.
    /// </summary>
    public override bool ValueMatches() {
        if (OldComboItem != ((ComboBox)CheckInput).SelectedItem)
            return false;
        if (ListIndex != ((ListControl)((ComboBox)CheckInput)).SelectedIndex)
            return false;
        return OldComboText == CheckInput.Text;
    }
    public override void Subscribe() {
        // One handler is attached to three events, so a single selection change may call
        // checkDataChanged more than once.
        EventHandler changeHandler = new EventHandler(checkDataChanged);
        ((ComboBox)CheckInput).SelectedIndexChanged += changeHandler;
        ((ListControl)((ComboBox)CheckInput)).SelectedValueChanged += changeHandler;
        CheckInput.TextChanged += changeHandler;
    }
    public override void SaveValue() {
        OldComboText = CheckInput.Text;
        ListIndex = ((ListControl)((ComboBox)CheckInput)).SelectedIndex;
        OldComboItem = ((ComboBox)CheckInput).SelectedItem;
    }
}
