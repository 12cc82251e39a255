/*
 * IpEvent carrying IPv4 and IPv6 address lists as string arrays, each null until assigned.
 */
namespace Events.Other
{
    public class InternalIpChangedEvent : IpEvent
	{
		public string[] IpV4 { get; set; }
        public string[] IpV6 { get; set; }
    }
}
