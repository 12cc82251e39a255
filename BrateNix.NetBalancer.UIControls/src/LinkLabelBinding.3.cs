/*
 * Records a link label's LinkColor and reports the control unchanged while the color still equals
 * it; HookChangeEvent subscribes a to LinkClicked.
 */
using System.Windows.Forms;


public class LinkLabelBinding : d5
{

    public LinkLabelBinding(LinkLabel linkLabel) : base(linkLabel)
    {
    }

    public override void CaptureValue()
    {
        ew = ((LinkLabel)ec).LinkColor;
    }

    public override bool IsUnchanged()
    {
        return ew == ((LinkLabel)ec).LinkColor;
    }

    public override void HookChangeEvent()
    {
        ((LinkLabel)ec).LinkClicked += new LinkLabelLinkClickedEventHandler(a);
    }
}
