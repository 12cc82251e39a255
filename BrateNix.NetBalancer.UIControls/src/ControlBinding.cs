using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Follows one control of a settings window for its mediator: SaveValue keeps the value the window was
/// filled with, and each change of the control raises StateChanged, where HasSameValue tells whether
/// the control is back at that value (a change undone).
/// </summary>
public abstract class ControlBinding
{
    protected readonly Control m_sourceCtrl;

    protected bool m_defaultCheckBoxState;
    protected bool m_defaultRadioButtonState;
    protected object m_defaultListBoxItem;
    protected string m_defaultValueText;
    protected int m_defaultSelectedIndex;
    protected object m_defaultSelectedItem;
    protected decimal m_defaultNumericValue;
    protected int m_defaultTrackBarValue;
    protected Color m_defaultLinkColor;
    protected string m_defaultText;

    public event EventHandler StateChanged;

    protected ControlBinding(Control source)
    {
        m_sourceCtrl = source;
    }

    public abstract bool HasSameValue();

    public abstract void Subscribe();

    public abstract void SaveValue();

    protected void OnControlStateChanged(object sender, EventArgs e)
    {
        StateChanged?.Invoke(this, e);
    }
}
