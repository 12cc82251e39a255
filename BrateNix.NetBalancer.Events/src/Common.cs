/*
 * Two name-value holders, one pairing a name with a string array and one with a 64-bit number,
 * both shown in the debugger as "name = value".
 */
using System.Diagnostics;
using System.Security.Cryptography;

namespace Events
{
    [DebuggerDisplay("{Name} = {Value}")]
    public class NameStringArray
    {
        public string Name { get; set; }
        public string[] Value { get; set; }
    }

    [DebuggerDisplay("{Name} = {Value}")]
    public class NameNumber
    {
        public string Name { get; set; }
        public long Value { get; set; }
    }
}
