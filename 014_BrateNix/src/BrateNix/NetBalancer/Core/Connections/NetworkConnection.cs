using System;

namespace BrateNix.NetBalancer.Core.Connections
{
    /// <summary>
    /// A connection the packet engine sees.
    /// </summary>
    [Serializable]
    public class NetworkConnection
    {
        public Guid Id { get; set; }

        public Country Country { get; set; }
    }
}
