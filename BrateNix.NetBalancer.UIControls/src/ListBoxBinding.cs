/*
 * Tracks a ListBox's SelectedItem: CaptureControlValue saves it in wd, MatchesControlValue
 * compares the live selection with it, and SelectedValueChanged is routed to a.
 */
using System.Windows.Forms;

internal class ListBoxBinding : ac
{
    public ListBoxBinding(ListBox A_0)
        : base(A_0)
    { }

    public override bool MatchesControlValue()
    {
        return wd == ((ListBox)vy).SelectedItem;
    }

    public override void HookValueChanged()
    {
        ((ListBox)vy).SelectedValueChanged += this.a;
    }

    public override void CaptureControlValue()
    {
        // With nothing selected, SelectedItem is null, and that null is saved and compared like
        // any other value.
        wd = ((ListBox)vy).SelectedItem;
    }
}
