/*
 * Saves and compares a LinkLabel's LinkColor, while change notification comes from LinkClicked
 * rather than from a change of color.
 */
using System.Windows.Forms;
using LinkLabel = System.Windows.Forms.LinkLabel;

public class LinkLabelBinding : ac
{
    public LinkLabelBinding(LinkLabel A_0)
        : base(A_0)
    { }

    public override void CaptureControlValue()
    {
        // Only LinkColor is saved, so Text and visited state play no part in the comparison.
        wl = ((LinkLabel)vy).LinkColor;
    }

    public override bool MatchesControlValue()
    {
        return wl == ((LinkLabel)vy).LinkColor;
    }

    public override void HookValueChanged()
    {
        ((LinkLabel)vy).LinkClicked += this.a;
    }
}
