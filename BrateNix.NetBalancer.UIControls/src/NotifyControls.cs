using System;
using System.Windows.Forms;

/// <summary>
/// class implementes check boxes interaction with 
/// mediator
/// </summary>
internal class CheckBoxBinding : ControlBinding
{
    /// <summary>
    /// Only a CheckBox is accepted, so the casts to CheckBox in the other members cannot fail.
    /// </summary>
    public CheckBoxBinding(CheckBox cbSource)
        : base(cbSource)
    { }

    /// <summary>
    /// check if control have default value.
    /// used in process of control validation
    /// </summary>
    /// <returns>
    /// true - control has default value.
    /// false - something else.
    /// </returns>
    public override bool HasSameValue()
    {
        // Both a check and an uncheck count as a change. Toggling back to the saved state counts
        // as unchanged again.
        if (m_defaultCheckBoxState == ((CheckBox)m_sourceCtrl).Checked)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// subscribes source control to CheckedChanged event to track activity
    /// </summary>
    public override void Subscribe()
    {
        ((CheckBox)m_sourceCtrl).CheckedChanged += new EventHandler(OnControlStateChanged);
    }

    /// <summary>
    /// get default value
    /// </summary>
    public override void SaveValue()
    {
        // Until this runs, the saved state is the field's default. Call it after the window is
        // filled so that HasSameValue compares against the loaded setting.
        m_defaultCheckBoxState = ((CheckBox)m_sourceCtrl).Checked;
    }  //  end of SaveValue method
} // end of CheckBoxBinding class

/// <summary>
/// class implementes ListBox interaction with 
/// mediator
/// </summary>
internal class ListBoxBinding : ControlBinding
{
    /// <summary>
    /// The casts to ListBox below rely on this constructor being the only way in.
    /// </summary>
    public ListBoxBinding(ListBox source)
        : base(source)
    { }

    /// <summary>
    /// check if control have default value.
    /// used in process of control validation
    /// </summary>
    /// <returns>
    /// true - control has default value.
    /// false - something else.
    /// </returns>
    public override bool HasSameValue()
    {
        // SelectedItem is typed object, so == compares references here. An item that is equal but
        // is a separate instance counts as changed. A null on both sides, meaning nothing was
        // selected, counts as unchanged.
        if (m_defaultListBoxItem == ((ListBox)m_sourceCtrl).SelectedItem)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// subscribes source control to SelectedValueChanged event to track activity
    /// </summary>
    public override void Subscribe()
    {
        ((ListBox)m_sourceCtrl).SelectedValueChanged += new EventHandler(OnControlStateChanged);
    }

    /// <summary>
    /// get selected item
    /// </summary>
    public override void SaveValue()
    {
        // With no selection this stores null, and clearing the selection later still matches it.
        m_defaultListBoxItem = ((ListBox)m_sourceCtrl).SelectedItem;
    }  //  end of SaveValue method
} // end of ListBoxBinding class

/// <summary>
/// class implementes combo box interaction with 
/// mediator
/// </summary>
internal class ComboBoxBinding : ControlBinding
{
    public ComboBoxBinding(ComboBox source)
        : base(source)
    { }

    /// <summary>
    /// check if control have default value.
    /// used in process of control validation
    /// </summary>
    /// <returns>
    /// true - control has default value.
    /// false - something else.
    /// </returns>
    public override bool HasSameValue()
    {
        // All three parts must match. An edited text with the same index, or a different item at
        // the same index after the list is refilled, counts as changed. The string == compares
        // characters, not references.
        if ((m_defaultValueText == m_sourceCtrl.Text) &&
            (m_defaultSelectedIndex == ((ComboBox)m_sourceCtrl).SelectedIndex)&&
            (m_defaultSelectedItem == ((ComboBox)m_sourceCtrl).SelectedItem))
            return true;

        return false;
    }

    /// <summary>
    /// subscribes source control to:
    /// SelectedIndexChanged use to track activity
    /// SelectedValueChanged use to track activity
    /// TextChanged use to track activity
    /// </summary>
    public override void Subscribe()
    {
        // One handler instance is shared by three events. A single user pick can raise it more
        // than once, so the handler must tolerate repeated calls.
        EventHandler eh = new EventHandler(OnControlStateChanged);
        ((ComboBox)m_sourceCtrl).SelectedIndexChanged += eh;
        ((ComboBox)m_sourceCtrl).SelectedValueChanged += eh;
        m_sourceCtrl.TextChanged += eh;
    }

    /// <summary>
    /// get selected item, control text and index
    /// </summary>
    public override void SaveValue()
    {
        // Saved together with the index and item so the three stay in step. Saving only some of
        // them would make HasSameValue compare mismatched snapshots.
        m_defaultValueText = m_sourceCtrl.Text;
        m_defaultSelectedIndex = ((ComboBox)m_sourceCtrl).SelectedIndex;
        m_defaultSelectedItem = ((ComboBox)m_sourceCtrl).SelectedItem;
    }  //  end of SaveValue method
} // end of ComboBoxBinding class
