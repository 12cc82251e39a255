using System;
using BrateNix.NetBalancer.Core.Exceptions;
using Math = System.Math;

namespace BrateNix.NetBalancer.Core.Priorities
{
    /// <summary>
    /// Represents priority of application traffic
    /// </summary>
    [Serializable]
    public class Priority
    {
        /// <summary>
        /// Builds instance of <see cref="Priority"/> class
        /// </summary>        
        public Priority()
        {
            // A new instance is Normal in both directions, and all limits, delays and drop rates
            // start at zero.
            DownloadPriority = PacketPriority.Normal;
            UploadPriority = PacketPriority.Normal;
        }        

        #region Priority Properties

        /// <summary>
        /// Packet count given with a delay
        /// </summary>
        public uint PacketCount { get; set; }

        /// <summary>
        /// Indicates priority to apply to incoming traffic
        /// </summary>
        public PacketPriority DownloadPriority { get; set; }

        /// <summary>
        /// Indicates priority to apply to outgoing traffic
        /// </summary>
        public PacketPriority UploadPriority { get; set; }

        /// <summary>
        /// Indicated limit in bytes to apply to incoming traffic
        /// </summary>
        public ulong DownloadLimit { get; set; }

        /// <summary>
        /// Indicates limit in bytes to apply to outgoing traffic
        /// </summary>
        public ulong UploadLimit { get; set; }

        /// <summary>
        /// Indicates limit in number of frames to apply to incoming traffic
        /// </summary>
        public ulong DownloadPacketLimit { get; set; }

        /// <summary>
        /// Indicates limit in number of frames to apply to outgoing traffic
        /// </summary>
        public ulong UploadPacketLimit { get; set; }

        /// <summary>
        /// Indicates delay in milliseconds to apply to incoming traffic
        /// </summary>
        public uint DownloadDelay { get; set; }

        /// <summary>
        /// Indicates delay in milliseconds to apply to outgoing traffic
        /// </summary>
        public uint UploadDelay { get; set; }

        /// <summary>
        /// Indicates delay jitter in milliseconds to apply to incoming traffic
        /// </summary>
        public uint DownloadDelayJitter { get; set; }

        /// <summary>
        /// Indicates delay jitter in milliseconds to apply to outgoing traffic
        /// </summary>
        public uint UploadDelayJitter { get; set; }

        /// <summary>
        /// Indicates chance (0-1) to drop incoming packet
        /// </summary>
        public decimal DownloadDropRate { get; set; }

        /// <summary>
        /// Indicates chance (0-1) to drop outgoing packet
        /// </summary>
        public decimal UploadDropRate { get; set; }

        #endregion

        /// <summary>
        /// Indicates whether per-connection instances of sharper limits should be created. This effectively results in creation of
        /// sharpers with the same configuration for each TCP connection the application opens. I.e. if we apply for example download limit 1000Kb/s
        /// to <c> msn.exe </c> application, each connection the application opens will be limited to 1000Kb/s. 
        /// </summary>
        public bool PerConnectionLimits
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>        
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>                
        public override string ToString()
        {
            var download = DownloadSummary();
            var upload = UploadSummary();

            // When both directions give the same text, one summary is shown instead of "x / x".
            // Equal text can come from different hidden fields, because only the fields that
            // matter to each priority are printed.
            if (download == upload)
            {
                return download;
            }

            return string.Format("{0} / {1}", download, upload);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents download priority of the instance.
        /// </summary>        
        /// <returns>
        /// A <see cref="System.String"/> that represents download priority of the instance object.
        /// </returns>                
        public string DownloadSummary()
        {
            return ToString(DownloadPriority, DownloadDelay, DownloadDelayJitter, DownloadLimit, DownloadPacketLimit, DownloadDropRate);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents upload priority of the instance.
        /// </summary>        
        /// <returns>
        /// A <see cref="System.String"/> that represents upload priority of the instance object.
        /// </returns>                
        public string UploadSummary()
        {
            return ToString(UploadPriority, UploadDelay, UploadDelayJitter, UploadLimit, UploadPacketLimit, UploadDropRate);
        }

        /// <summary>
        /// Indicates whenver the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the other parameter; otherwise, false.
        /// </returns>
        public bool HasSameSettings(Priority other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Both directions' priorities must match before any parameters are compared. After
            // that, only the parameters that the shared priority actually uses are checked.
            if (!Equals(other.DownloadPriority, DownloadPriority) || !Equals(UploadPriority, other.UploadPriority))
            {
                return false;
            }
            // Byte and frame limits only count when the priority is Limited. Two Normal priorities
            // with different stored limits are still treated as having the same settings.
            if (DownloadPriority == PacketPriority.Limited)
            {
                if (DownloadLimit != other.DownloadLimit || DownloadPacketLimit != other.DownloadPacketLimit)
                {
                    return false;
                }
            }
            if (UploadPriority == PacketPriority.Limited)
            {
                if (UploadLimit != other.UploadLimit || UploadPacketLimit != other.UploadPacketLimit)
                {
                    return false;
                }
            }
            // Delay and delay jitter are compared when the priority is Delayed.
            if (DownloadPriority == PacketPriority.Delayed && (DownloadDelay != other.DownloadDelay || DownloadDelayJitter != other.DownloadDelayJitter))
            {
                return false;
            }
            if (UploadPriority == PacketPriority.Delayed && (UploadDelay != other.UploadDelay || UploadDelayJitter != other.UploadDelayJitter))
            {
                return false;
            }
            // Drop rates within 0.0001 of each other count as equal. For example, 0.25 and 0.25005
            // match, but 0.25 and 0.2502 do not.
            if (DownloadPriority == PacketPriority.Dropped && Math.Abs(DownloadDropRate - other.DownloadDropRate) > 0.0001m)
            {
                return false;
            }
            if (UploadPriority == PacketPriority.Dropped && Math.Abs(UploadDropRate - other.UploadDropRate) > 0.0001m)
            {
                return false;
            }
            // PerConnectionLimits is compared whatever the priorities are.
            if (PerConnectionLimits != other.PerConnectionLimits)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 chain wrap around instead of throwing in a
            // checked build.
            unchecked
            {
                // This hash mixes in every field, including ones HasSameSettings ignores. Two
                // instances with the same settings can therefore hash differently, so this hash
                // must not back a lookup keyed on HasSameSettings.
                var hashCode = (int)DownloadPriority;
                hashCode = (hashCode * 397) ^ (int)UploadPriority;
                hashCode = (hashCode * 397) ^ DownloadLimit.GetHashCode();
                hashCode = (hashCode * 397) ^ DownloadPacketLimit.GetHashCode();
                hashCode = (hashCode * 397) ^ UploadLimit.GetHashCode();
                hashCode = (hashCode * 397) ^ UploadPacketLimit.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)DownloadDelay;
                hashCode = (hashCode * 397) ^ (int)UploadDelay;
                hashCode = (hashCode * 397) ^ (int)DownloadDelayJitter;
                hashCode = (hashCode * 397) ^ (int)UploadDelayJitter;
                hashCode = (hashCode * 397) ^ DownloadDropRate.GetHashCode();
                hashCode = (hashCode * 397) ^ UploadDropRate.GetHashCode();
                hashCode = (hashCode * 397) ^ PerConnectionLimits.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Produces events priority info brief from the current instance.
        /// </summary>
        /// <returns>Events priority info</returns>
        public Events.PriorityInfo ToPriorityInfo()
        {
            // Every settable field is copied, including the ones that don't apply to the current
            // priority. A round trip through FromPriorityInfo therefore keeps them.
            return new Events.PriorityInfo
            {
                DownloadPriority = (Events.PacketPriorityInfo)DownloadPriority,
                UploadPriority = (Events.PacketPriorityInfo)UploadPriority,
                DownloadLimit = DownloadLimit,
                DownloadPacketLimit = DownloadPacketLimit,
                UploadLimit = UploadLimit,
                UploadPacketLimit = UploadPacketLimit,
                DownloadDelay = DownloadDelay,
                UploadDelay = UploadDelay,
                DownloadDropRate = DownloadDropRate,
                UploadDropRate = UploadDropRate,
                PerConnectionLimits = PerConnectionLimits,
                DownloadDelayJitter = DownloadDelayJitter,
                UploadDelayJitter = UploadDelayJitter
            };
        }

        /// <summary>
        /// Produces events priority info from the application priority and specified network adapter.
        /// </summary>
        /// <param name="adapterId">Network adapter the priority manifests at</param>
        /// <param name="executablePath">Application's path</param>
        /// <returns>Events priority info</returns>
        public Events.AppPriorityInfo ToAppPriorityInfo(int? adapterId, string executablePath)
        {
            // The adapter id is nullable. Null is passed through unchanged for the caller to
            // interpret.
            return new Events.AppPriorityInfo
            {
                AdapterId = adapterId,
                ExecutablePath = executablePath,
                DownloadPriority = (Events.PacketPriorityInfo)DownloadPriority,
                UploadPriority = (Events.PacketPriorityInfo)UploadPriority,
                DownloadLimit = DownloadLimit,
                DownloadPacketLimit = DownloadPacketLimit,
                UploadLimit = UploadLimit,
                UploadPacketLimit = UploadPacketLimit,
                DownloadDelay = DownloadDelay,
                UploadDelay = UploadDelay,
                DownloadDropRate = DownloadDropRate,
                UploadDropRate = UploadDropRate,
                PerConnectionLimits = PerConnectionLimits,
                DownloadDelayJitter = DownloadDelayJitter,
                UploadDelayJitter = UploadDelayJitter
            };
        }
        
        /// <summary>
        /// Converts from Events PriorityInfo to Priority.
        /// </summary>
        /// <param name="info">The event</param>
        /// <returns>Priority object</returns>
        public static Priority FromPriorityInfo(Events.PriorityInfo info)
        {
            // This reads info without a null check, so a null argument throws a
            // NullReferenceException.
            return new Priority
            {
                DownloadPriority = (PacketPriority)info.DownloadPriority,
                UploadPriority = (PacketPriority)info.UploadPriority,
                DownloadLimit = info.DownloadLimit,
                DownloadPacketLimit = info.DownloadPacketLimit,
                UploadLimit = info.UploadLimit,
                UploadPacketLimit = info.UploadPacketLimit,
                DownloadDelay = info.DownloadDelay,
                UploadDelay = info.UploadDelay,
                DownloadDropRate = info.DownloadDropRate,
                UploadDropRate = info.UploadDropRate,
                DownloadDelayJitter = info.DownloadDelayJitter,
                UploadDelayJitter = info.UploadDelayJitter,
                PerConnectionLimits = info.PerConnectionLimits
            };
        }

        /// <summary>
        /// Converts priority object to string represantation
        /// </summary>
        /// <param name="packetPriority">Packet priority</param>
        /// <param name="delay">Packet delay</param>
        /// <param name="delayJitter">Packet delay jitter</param>
        /// <param name="limit">Application limit in bytes</param>
        /// <param name="packetLimit">Application limit in frames</param>
        /// <param name="dropRate">Drop chance [0-1]</param>
        /// <returns>String representation of priority instance</returns>
        private static string ToString(PacketPriority packetPriority, uint delay, uint delayJitter, ulong limit, ulong packetLimit, decimal dropRate)
        {
            string priority;
            switch (packetPriority)
            {
                case PacketPriority.Custom:
                    priority = Localizer.Localize("Custom", 0x14B, new object[0]);
                    break;
                case PacketPriority.Dropped:
                    // The cast to int truncates rather than rounds. For example, 0.257 × 100 =
                    // 25.7 and shows as "25%".
                    priority = Localizer.Localize("Dropped", 0x14A, new object[0]) + " " + (int) (dropRate*100) + "%";
                    break;
                case PacketPriority.Delayed:
                    priority = Localizer.Localize("Delayed", 0x141, new object[0]) + " " + delay + " ms";

                    // With jitter, the delay text takes the form "base±jitter ms". For example,
                    // delay 100 with jitter 20 gives "100±20 ms".
                    if (delayJitter != 0)
                    {
                        priority = Localizer.Localize("Delayed", 0x141, new object[0]) + " " + delay + "±" + delayJitter + " ms";
                    }
                    break;
                case PacketPriority.Limited:
                    priority = Localizer.Localize("Limited", 0x13E, new object[0]);

                    // The text shows whichever limits are non-zero. A zero byte limit is left out,
                    // so the frame rate is shown alone.
                    if (limit > 0 && packetLimit > 0)
                    {
                        priority = priority + " " + ByteFormatter.ToFileSystemString(limit, false) + ", " + string.Format("{0} pps", packetLimit);
                    }
                    else if (limit > 0)
                    {
                        priority = priority + " " + ByteFormatter.ToFileSystemString(limit, false);
                    }                    
                    else
                    {
                        // This branch also runs when both limits are zero, giving "Limited 0 pps".
                        priority += string.Format(" {0} pps", packetLimit);
                    }
                    break;
                case PacketPriority.Ignored:
                    priority = Localizer.Localize("Ignored", 0x13F, new object[0]);
                    break;
                case PacketPriority.Blocked:
                    priority = Localizer.Localize("Blocked", 0x140, new object[0]);
                    break;
                case PacketPriority.High:
                    priority = Localizer.Localize("High", 0x13D, new object[0]);
                    break;
                case PacketPriority.Normal:
                    priority = Localizer.Localize("Normal", 0x13C, new object[0]);
                    break;
                case PacketPriority.Low:
                    priority = Localizer.Localize("Low", 0x13B, new object[0]);
                    break;
                default:
                    // Values with no case fall back to a localized "Unknown" here, so building a
                    // summary never throws.
                    priority = Localizer.Localize("Unknown", 0x6AB, new object[0]);
                    break;
            }
            return priority;
        }
    }
}
