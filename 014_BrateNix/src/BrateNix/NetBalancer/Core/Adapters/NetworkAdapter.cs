using System;
using System.Linq;
using System.Net.NetworkInformation;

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

        /// <summary>The name with its order, so adapters of one name stay apart</summary>
        public string NameOrderNumber
        {
            get { return string.Format("{0} #{1}", Name, Order + 1); }
        }

        public bool IsMonitored
        {
            get { return AdaptersManager.IsAdapterMonitored(Id); }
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
            return NameOrderNumber;
        }
    }
}
