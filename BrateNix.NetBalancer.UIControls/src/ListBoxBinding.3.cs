/*
 * Stores a list box's SelectedItem in en and later compares the current selection with it; a is
 * subscribed to SelectedValueChanged.
 */
using System;
using System.Windows.Forms;


internal class ListBoxBinding : d5
{

    public ListBoxBinding(ListBox listBox) : base(listBox)
    {
    }

    public override bool IsUnchanged()
    {
        return en == ((ListBox)ec).SelectedItem;
    }

    public override void HookChangeEvent()
    {
        ((ListBox)ec).SelectedValueChanged += new EventHandler(a);
    }

    public override void CaptureValue()
    {
        en = ((ListBox)ec).SelectedItem;
    }
}
