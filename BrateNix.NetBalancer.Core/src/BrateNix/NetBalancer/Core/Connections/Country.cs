using System;

namespace BrateNix.NetBalancer.Core.Connections
{
    /// <summary>
    /// Represents internet country data.
    /// </summary>
    [Serializable]
    public class Country
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
    }
}
