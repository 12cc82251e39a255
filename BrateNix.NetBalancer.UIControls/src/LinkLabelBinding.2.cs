/*
 * Snapshots a link label's LinkColor and compares against it; the change notification is driven by
 * LinkClicked, not by a color change event.
 */
using System.Windows.Forms;
public class LinkLabelBinding : ControlWatcher {
    public LinkLabelBinding(LinkLabel linkLabel) : base(linkLabel) {
    }
    public override void SaveValue() {
        OldLinkColor = ((LinkLabel)CheckInput).LinkColor;
    }
    public override bool ValueMatches() {
        return (OldLinkColor == ((LinkLabel)CheckInput).LinkColor);
    }
    public override void Subscribe() {
        ((LinkLabel)CheckInput).LinkClicked += new LinkLabelLinkClickedEventHandler(checkDataChanged);
    }
}
