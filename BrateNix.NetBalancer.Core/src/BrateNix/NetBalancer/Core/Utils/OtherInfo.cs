using BrateNix.NetBalancer.Core.Priorities;
using BrateNix.NetBalancer.Core.Rules;
using System;
using BrateNix.NetBalancer.Core.Filters;

namespace BrateNix.NetBalancer.Core.Utils
{
    /// <summary>
    ///     Contains other needed information, which will be included in error reports
    /// </summary>
    [Serializable]
    public class OtherInfo
    {
        /// <summary>
        ///     App priorities
        /// </summary>
        public AppPriority[] Priorities { get; set; }

        /// <summary>
        ///     App rules
        /// </summary>
        public TrafficRule[] Rules { get; set; }

        /// <summary>
        ///     App filters
        /// </summary>
        public TrafficFilter[] Filters { get; set; }
    }
}
