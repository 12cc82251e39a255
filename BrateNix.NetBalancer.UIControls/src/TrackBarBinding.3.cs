/*
 * Stores a track bar's integer Value in ev and reports the control unchanged while its position
 * still equals it; ValueChanged is routed to a.
 */
using System;
using System.Windows.Forms;


internal class TrackBarBinding : d5
{

    public TrackBarBinding(TrackBar trackBar) : base(trackBar)
    {
    }

    public override bool IsUnchanged()
    {
        return ev == ((TrackBar)ec).Value;
    }

    public override void HookChangeEvent()
    {
        ((TrackBar)ec).ValueChanged += new EventHandler(a);
    }

    public override void CaptureValue()
    {
        ev = ((TrackBar)ec).Value;
    }
}
