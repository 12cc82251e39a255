using System;

namespace BrateNix.NetBalancer.Core.Exceptions
{
    /// <summary>
    /// The feature named in the message needs a licence.
    /// </summary>
    [Serializable]
    public class ProOnlyException : Exception
    {
        public ProOnlyException(string feature) : base(feature + " need a licensed version.")
        {
        }

        // the refusal reaches IPC clients
        protected ProOnlyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
