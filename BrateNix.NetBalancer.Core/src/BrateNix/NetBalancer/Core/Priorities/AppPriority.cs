using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrateNix.NetBalancer.Core.Priorities
{
    /// <summary>
    /// The priority of one application, found by its lower-case process path or name.
    /// </summary>
    [Serializable]
    public class AppPriority
    {
        public string ProcessName { get; set; }

        public Priority Priority { get; set; }

        [XmlIgnore]
        public string Key
        {
            get { return ProcessName == null ? null : ProcessName.ToLowerInvariant(); }
        }

        /// <summary>
        /// Two priorities are the same entry when their keys are.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<AppPriority>
        {
            public bool Equals(AppPriority x, AppPriority y)
            {
                return x == null ? y == null : y != null && x.Key == y.Key;
            }

            public int GetHashCode(AppPriority obj)
            {
                return obj.Key == null ? 0 : obj.Key.GetHashCode();
            }
        }
    }
}
