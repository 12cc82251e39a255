using System;
using System.Windows.Forms;

/// <summary>
/// class implementes NumericUpDown interaction with 
/// mediator
/// </summary>
internal class NumericUpDownBinding : ControlBinding
{
    public NumericUpDownBinding(NumericUpDown source)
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
        // decimal == compares numeric value, so 1.0 and 1.00 count as the same.
        if (m_defaultNumericValue == ((NumericUpDown)m_sourceCtrl).Value)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// subscribes source control to ValueChanged event to track activity
    /// </summary>
    public override void Subscribe()
    {
        ((NumericUpDown)m_sourceCtrl).ValueChanged += new EventHandler(OnControlStateChanged);
    }

    /// <summary>
    /// get current value
    /// </summary>
    public override void SaveValue()
    {
        // Value is always within Minimum..Maximum. Narrowing that range later can clamp Value and
        // make it differ from what was saved here.
        m_defaultNumericValue = ((NumericUpDown)m_sourceCtrl).Value;
    }  //  end of SaveValue method
} // end of NumericUpDownBinding class


/// <summary>
/// class implementes TrackBar interaction with 
/// mediator
/// </summary>
internal class TrackBarBinding : ControlBinding
{
    public TrackBarBinding(TrackBar source)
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
        // Integer comparison. A slider moved away and back to the same tick counts as unchanged.
        if (m_defaultTrackBarValue == ((TrackBar)m_sourceCtrl).Value)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// subscribes source control to ValueChanged event to track activity
    /// </summary>
    public override void Subscribe()
    {
        ((TrackBar)m_sourceCtrl).ValueChanged += new EventHandler(OnControlStateChanged);
    }

    /// <summary>
    /// get current value
    /// </summary>
    public override void SaveValue()
    {
        // Value is always within Minimum..Maximum. Narrowing that range later can clamp Value and
        // make it differ from what was saved here.
        m_defaultTrackBarValue = ((TrackBar)m_sourceCtrl).Value;
    }  //  end of SaveValue method

} // end of TrackBarBinding class


/// <summary>
/// class implementes LinkLabel interaction with 
/// mediator
/// </summary>
public class LinkLabelBinding : ControlBinding
{
    public LinkLabelBinding(LinkLabel source)
        : base(source)
    { }

    /// <summary>
    /// get current link color
    /// </summary>
    public override void SaveValue()
    {
        // Only the link color is remembered. The Text and the link target play no part in
        // HasSameValue.
        m_defaultLinkColor = ((LinkLabel)m_sourceCtrl).LinkColor;
    }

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
        // A click alone changes nothing here. It counts as a change only if something else
        // recolors the link.
        if (m_defaultLinkColor == ((LinkLabel)m_sourceCtrl).LinkColor)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// subscribes source control to LinkClicked event to track activity
    /// </summary>
    public override void Subscribe()
    {
        ((LinkLabel)m_sourceCtrl).LinkClicked += new LinkLabelLinkClickedEventHandler(OnControlStateChanged);
    }
} // end of LinkLabelBinding class
