/*
 * Tracks a track bar's Value, converting the integer to decimal both when saving and when
 * comparing, so the snapshot and live value compare as decimals.
 */
using System;
using System.Windows.Forms;
internal class TrackBarBinding : ControlWatcher {
    public TrackBarBinding(TrackBar trackBar) : base(trackBar) {
    }
    public override bool ValueMatches() {
        return OldTrackBarValue == (decimal)((TrackBar)CheckInput).Value;
    }
    public override void Subscribe() {
        ((TrackBar)CheckInput).ValueChanged += new EventHandler(checkDataChanged);
    }
    public override void SaveValue() {
        OldTrackBarValue = (decimal)((TrackBar)CheckInput).Value;
    }
}
