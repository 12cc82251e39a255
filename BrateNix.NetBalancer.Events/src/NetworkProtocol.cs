/*
 * TCP and UDP at 0 and 1, their v6 forms at 2 and 3.
 */
namespace Events
{
    public enum NetworkProtocol
    {
        TCP = 0,
        UDP,
        TCPv6,
        UDPv6,
    }
}
