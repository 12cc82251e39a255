using System;

namespace BrateNix.NetBalancer.Core.Exceptions
{
    /// <summary>
    /// The packet filter driver named in the message could not be opened.
    /// </summary>
    [Serializable]
    public class DriverLoadException : Exception
    {
        public DriverLoadException(string driver) : base("The packet filter driver " + driver + " could not be opened.")
        {
        }
    }
}
