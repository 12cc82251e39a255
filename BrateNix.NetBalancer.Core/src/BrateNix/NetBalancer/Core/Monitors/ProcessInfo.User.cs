using System;

namespace BrateNix.NetBalancer.Core.Processes
{
    public partial class ProcessInfo
    {
        /// <summary>
        /// The account the process runs under.
        /// </summary>
        public string user;

        /// <summary>
        /// What application priorities are keyed by: the lower-case executable path, or the name
        /// where the path is unknown.
        /// </summary>
        public string KeyLower
        {
            get { return ExecutablePathLower ?? (name == null ? null : name.ToLowerInvariant()); }
        }
    }

    /// <summary>
    /// Where ProcessInfo's WMI reads report their failures.
    /// </summary>
    internal static class Debug
    {
        public static void LogException(Exception e)
        {
            e.Report("ProcessInfo");
        }
    }
}
