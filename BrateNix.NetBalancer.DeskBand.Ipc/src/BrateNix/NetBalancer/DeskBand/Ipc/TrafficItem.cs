/*
 * Holds one traffic record: a string identifier plus incoming and outgoing counts as 64-bit
 * integers.
 */
using System;

namespace BrateNix.NetBalancer.DeskBand.Ipc
{
    /// <summary>
    /// Lets runtime serializers copy the auto-property backing fields.
    /// </summary>
    [Serializable]
    public class TrafficItem
    {
        public string Id
        {
            get;
            set;
        }
        public long In
        {
            get;
            set;
        }
        public long Out
        {
            get;
            set;
        }
    }
}
