/*
 * Converts a TransportFilter into the native adapter's TCP/UDP transport-layer filter, flagging
 * which port fields are valid and copying each present range.
 */
using PacketDotNet;
using BrateNix.NetBalancer.Core.Filters;

public static class TransportFilterExtensions
{
    public static NativeAdapterApi.TransportLayerFilter ToTransportLayerFilter(this TransportFilter p)
    {
        var msg = new NativeAdapterApi.TransportLayerFilter
        {
            UnionSelector = NativeAdapterApi.TransportFilterSelectFlags.TransportTcpUdp,
            TcpUdp = new NativeAdapterApi.TcpUdpFilter
            {
                ValidFields = GetFlags(p),
            },
        };

        // Index 0 of a range becomes its start and index 1 its end; a null range leaves that port
        // unset.
        if (p.DestPortRange != null)
        {
            msg.TcpUdp.DestPort = new NativeAdapterApi.PortRange
            {
                StartRange = p.DestPortRange[0],
                EndRange = p.DestPortRange[1],
            };
        }

        if (p.SrcPortRange != null)
        {
            msg.TcpUdp.SourcePort = new NativeAdapterApi.PortRange
            {
                StartRange = p.SrcPortRange[0],
                EndRange = p.SrcPortRange[1],
            };
        }

        return msg;
    }

    /// <summary>
    /// Each non-null range adds its flag, matching the fields filled above; with neither range the
    /// mask stays at its default.
    /// </summary>
    private static NativeAdapterApi.TcpUdpFlags GetFlags(TransportFilter p)
    {
        var flags = default(NativeAdapterApi.TcpUdpFlags);

        if (p.SrcPortRange != null)
        {
            flags = flags | NativeAdapterApi.TcpUdpFlags.PropSrcPort;
        }

        if (p.DestPortRange != null)
        {
            flags = flags | NativeAdapterApi.TcpUdpFlags.PropDestPort;
        }

        return flags;
    }
}
