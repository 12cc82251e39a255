/*
 * Serializable holder pairing a name string with a description string.
 */
using System;

namespace BrateNix.NetBalancer.Core.ProcessManaging
{
    [Serializable()]
    public class NameDerscriptionPair
    {
        public string Name, Description;
    }
}
