/*
 * Tracks a TrackBar's integer Value: CaptureControlValue saves it in wi, MatchesControlValue
 * compares the live Value with it, and ValueChanged is routed to a.
 */
using System.Windows.Forms;

internal class TrackBarBinding : ac
{
    public TrackBarBinding(TrackBar A_0)
        : base(A_0)
    { }

    public override bool MatchesControlValue()
    {
        return wi == ((TrackBar)vy).Value;
    }

    public override void HookValueChanged()
    {
        ((TrackBar)vy).ValueChanged += this.a;
    }

    public override void CaptureControlValue()
    {
        wi = ((TrackBar)vy).Value;
    }
}
