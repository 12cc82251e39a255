using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace BrateNix.NetBalancer.Core.Adapters
{
    /// <summary>
    /// A network adapter of this machine, in the order the system lists them, as the packet filter
    /// driver does; the
    /// fields are those of Events.NetworkAdapterInfo.
    /// </summary>
    [Serializable]
    public class NetworkAdapter
    {
        public int Id { get; set; }

        /// <summary>The adapter's index in the driver's adapter list</summary>
        public uint Order { get; set; }

        public string Name { get; set; }

        /// <summary>The system's name of the adapter</summary>
        public string InternalName { get; set; }

        public string Ssid { get; set; }

        /// <summary>The adapter's number as users count, from 1, so adapters of one name stay apart</summary>
        public uint NameOrderNumber
        {
            get { return Order + 1; }
        }

        private bool? monitored;

        public bool IsMonitored
        {
            get { return monitored ?? AdaptersManager.IsAdapterMonitored(Id); }
        }

        // Handed to another process, the adapter carries the service's monitoring state along.
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            monitored = AdaptersManager.IsAdapterMonitored(Id);
        }

        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            monitored = null;
        }

        public static NetworkAdapter[] AllAdapters
        {
            get
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Select((nic, index) => new NetworkAdapter
                    {
                        Id = index,
                        Order = (uint)index,
                        Name = nic.Description,
                        InternalName = nic.Name
                    })
                    .ToArray();
            }
        }

        public static NetworkAdapter GetAdapterById(int id)
        {
            return AllAdapters.FirstOrDefault(p => p.Id == id);
        }

        public override string ToString()
        {
            return string.Format("{0} #{1}", Name, NameOrderNumber);
        }
    }
}
