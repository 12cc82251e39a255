using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace BrateNix.NetBalancer.Core.Utils
{
    /// <summary>
    /// Specialized generator for guids laid out similarly to a mongodb objectid
    /// </summary>
    public static class MongoGuidGenerator
    {
        /// <summary>
        /// Unique code for this machine and process
        /// </summary>
        private static readonly byte[] machineProcessID = GetMachineProcessID();

        /// <summary>
        /// Current value of generated counter
        /// </summary>
        private static int increment = GenerateIncrement();

        /// <summary>
        /// Returns unique code for this machine and process (5 bytes total)
        /// </summary>
        /// <returns></returns>
        private static byte[] GetMachineProcessID()
        {
            // The hash of the host name gives the same bytes on every run on one machine, so
            // process id and counter keep ids apart.
            byte[] machineValue = GetMachineID();
            int processId = GetProcessID();

            // Mix the high bytes of the process id into the machine bytes
            machineValue[1] ^= (byte)(processId >> 16);
            // Only bytes 0 to 2 of the 20-byte SHA1 hash are used; the rest are dropped.
            machineValue[2] ^= (byte)(processId >> 24);

            // Layout is the three mixed machine bytes in reverse order, then the low two process
            // id bytes, for five bytes in all.
            return new byte[] { machineValue[2], machineValue[1], machineValue[0], (byte)(processId >> 8), (byte)processId };
        }

        /// <summary>
        /// Returns unique code for this machine
        /// </summary>
        /// <returns></returns>
        private static byte[] GetMachineID()
        {
            string hostname = Environment.MachineName;

            // Hashing spreads similar host names across the bytes; the empty-name case is not
            // handled separately.
            SHA1 machineHash = SHA1.Create();
            return machineHash.ComputeHash(Encoding.UTF8.GetBytes(hostname));
        }

        /// <summary>
        /// Returns current process Id
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetProcessID()
        {
            return Process.GetCurrentProcess().Id;
        }

        /// <summary>
        /// Generates initial counter value
        /// </summary>
        /// <returns></returns>
        private static int GenerateIncrement()
        {
            RNGCryptoServiceProvider SCryptoRandomGenerator = new RNGCryptoServiceProvider();
            byte[] incrementBytes = new byte[4];
            SCryptoRandomGenerator.GetBytes(incrementBytes);

            // The mask keeps 24 bits so the start value fits the three counter bytes, for example
            // 0x12ABCDEF becomes 0xABCDEF.
            return BitConverter.ToInt32(incrementBytes, 0) & 0x00ffffff;
        }

        /// <summary>
        /// Returns next Guid
        /// </summary>
        /// <returns></returns>
        public static Guid GenerateNewID()
        {
            // Ticks are 100 ns units, so ids made in the same tick differ only in the counter.
            long timestamp = DateTime.UtcNow.Ticks;
            // Interlocked keeps the counter unique across threads; masking wraps it within 24
            // bits, so 0xFFFFFF is followed by 0.
            int counter = Interlocked.Increment(ref increment) & 0x00ffffff;

            // The high six timestamp bytes lead, so ids sort roughly by time where the Guid is
            // compared field by field.
            return new Guid(
                (int)(timestamp >> 32),       // Timestamp 4
                (short)(timestamp >> 16),     // Timestamp 2
                (short)(timestamp),           // Timestamp 2
                machineProcessID[0],          // Machine and process 5
                machineProcessID[1],
                machineProcessID[2],
                machineProcessID[3],
                machineProcessID[4],
                (byte)(counter >> 16),        // Counter
                (byte)(counter >> 8),
                (byte)(counter)
                ); // Total 16
        }

    }
}
