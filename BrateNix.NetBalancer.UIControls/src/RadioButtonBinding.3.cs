using System;
using System.Windows.Forms;

/// <summary>
/// class implementes radio button interaction with 
/// mediator
/// </summary>
internal class RadioButtonBinding : ControlBinding
{
    /// <summary>
    /// Only a RadioButton is accepted, so the casts to RadioButton below hold.
    /// </summary>
    public RadioButtonBinding(RadioButton rbSource)
        : base(rbSource)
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
        // Selecting another button in the same group unchecks this one. That raises CheckedChanged
        // here as well, and this binding then reports a change too.
        if (m_defaultRadioButtonState == ((RadioButton)m_sourceCtrl).Checked)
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
        ((RadioButton)m_sourceCtrl).CheckedChanged += new EventHandler(OnControlStateChanged);
    }

    /// <summary>
    /// get default value
    /// </summary>
    public override void SaveValue()
    {
        // The group's selection is spread across one binding per button, so every button's state
        // must be saved.
        m_defaultRadioButtonState = ((RadioButton)m_sourceCtrl).Checked;
    }  //  end of SaveValue method
} // end of RadioButtonBinding class
