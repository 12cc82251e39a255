/*
 * IpEvent carrying a single IPv4 address as a string, unlike the internal event's arrays.
 */
namespace Events.Other
{
    public class ExternalIpChangedEvent : IpEvent
	{
        public string IpV4 { get; set; }
    }
}
