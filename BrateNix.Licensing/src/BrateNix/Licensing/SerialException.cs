using System;

namespace BrateNix.Licensing
{
    /// <summary>
    /// A serial can't be made or read as asked.
    /// </summary>
    public class SerialException : Exception
    {
        public SerialException(string message) : base(message)
        {
        }
    }
}
