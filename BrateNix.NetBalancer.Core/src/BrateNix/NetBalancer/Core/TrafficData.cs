using System;
using BrateNix.NetBalancer.Core.Connections;
using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Processes;
using BrateNix.NetBalancer.Core.Rules;

namespace BrateNix.NetBalancer.Core
{
    /// <summary>
    /// Represents traffic data bundle.
    /// </summary>
    /// <typeparam name="T">Some case-specific key object: ProcessInfo, NetworkAdapter, TrafficRule</typeparam>
    [Serializable]
    public class TrafficData<T>
    {
        /// <summary>
        /// Gets or sets the incoming data amount.
        /// </summary>
        /// <value>
        /// The incoming data amount.
        /// </value>
        public ulong Incoming { get; set; }

        /// <summary>
        /// Gets or sets the outgoing data amount.
        /// </summary>
        /// <value>
        /// The outgoing data amount.
        /// </value>
        public ulong Outgoing { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public T Id { get; set; }
    }

    /// <summary>
    /// Represents packet data bundle.
    /// </summary>
    /// <typeparam name="T">Some case-specific key object: ProcessInfo, NetworkAdapter, TrafficRule</typeparam>
    [Serializable]
    public class PacketData<T>
    {
        /// <summary>
        /// Gets or sets the incoming packet amount.
        /// </summary>
        public ulong In { get; set; }

        /// <summary>
        /// Gets or sets the outgoing packet amount.
        /// </summary>
        public ulong Out { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public T Id { get; set; }
    }
}
