using System;
using BrateNix.NetBalancer.Core.Utils;

namespace BrateNix.NetBalancer.Core
{
    /// <summary>
    /// Serializable so the settings can be saved and loaded with the rest of the configuration.
    /// </summary>
    [Serializable]
    public class NetworkPrioritiesFileSettings
    {
        private bool isLoadPrioritiesFromFile;

        public NetworkPrioritiesFileSettings()
        {
            // Defaults to a one-minute check interval.
            LoadPrioritiesInterval = 1;
        }

        /// <summary>
        /// Gets or sets the file path of the priority-configfile.
        /// </summary>
        /// <value>The file path.</value>
        public string NetworkPrioritiesFile { get; set; }

        /// <summary>
        /// Gets or sets if the file containing the network priorities is checked.
        /// </summary>
        /// <value><c>true</c> if is file path is checked; otherwise, <c>false</c>.</value>
        public bool IsLoadPrioritiesFromFile
        {
            get { return isLoadPrioritiesFromFile; }
            set { isLoadPrioritiesFromFile = value; }
        }

        /// <summary>
        /// Gets or sets the file check interval in minutes.
        /// </summary>
        /// <value>The file check interval in minutes.</value>
        public int LoadPrioritiesInterval { get; set; }
    }
}
