using System;
using System.Windows.Forms;

/// <summary>
/// class implementes text boxs interaction with 
/// mediator
/// </summary>
internal class TextBoxBinding : ControlBinding
{
    public TextBoxBinding(TextBox tbSource)
        : base(tbSource)
    { }

    /// <summary>
    /// A MaskedTextBox shares the same Text-based logic. Its Text follows its TextMaskFormat, so
    /// the prompt and literal characters may or may not be part of what is compared.
    /// </summary>
    public TextBoxBinding(MaskedTextBox mtbSource)
        : base(mtbSource)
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
        // Ordinal string comparison, so a change in letter case or whitespace counts as changed.
        if (m_defaultText == m_sourceCtrl.Text)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// subscribes source control to TextChanged event to track activity
    /// </summary>
    public override void Subscribe()
    {
        // TextChanged also fires when code sets Text, not only when the user types.
        m_sourceCtrl.TextChanged += new EventHandler(OnControlStateChanged);
    }

    /// <summary>
    /// get text to m_defaultText
    /// </summary>
    public override void SaveValue()
    {
        m_defaultText = m_sourceCtrl.Text;
    }  //  end of SaveValue method 
} // end of TextBoxBinding class
