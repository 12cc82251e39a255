/*
 * Converts between a managed Ethernet filter, where a null or missing member means that member is
 * not set, and the native data-link filter struct, where a flags field marks which members hold
 * values. The two methods mirror each other over source MAC, destination MAC and protocol.
 */
using BrateNix.NetBalancer.Core.Filters;

public static class FilterConverter
{
    public static NativeAdapterApi.DataLinkLayerFilter ToDataLinkFilter(this EthernetFilter p)
    {
        // A default struct starts with ValidFields at zero, so any member that is null in p stays
        // unmarked.
        var filter = default(NativeAdapterApi.Eth8023Filter);

        if (p.SourceMac != null)
        {
            filter.ValidFields |= NativeAdapterApi.Eth8023FilterFlags.SrcAddress;
            filter.SrcAddress = p.SourceMac;
        }

        if (p.DestinationMac != null)
        {
            filter.ValidFields |= NativeAdapterApi.Eth8023FilterFlags.DestAddress;
            filter.DestAddress = p.DestinationMac;
        }

        if (p.Protocol.HasValue)
        {
            filter.ValidFields |= NativeAdapterApi.Eth8023FilterFlags.Protocol;
            filter.Protocol = p.Protocol.Value;
        }

        // UnionSelector is always Eth8023, the only variant this method fills.
        return new NativeAdapterApi.DataLinkLayerFilter()
        {
            UnionSelector = NativeAdapterApi.EthFilterSelectFlags.Eth8023,
            Eth8023Filter = filter
        };
    }

    public static EthernetFilter ToEthernetFilter(this NativeAdapterApi.DataLinkLayerFilter p)
    {
        var result = new EthernetFilter();

        // For any other selector, the result is an EthernetFilter with every member left at its
        // default.
        if ((p.UnionSelector & NativeAdapterApi.EthFilterSelectFlags.Eth8023) != 0)
        {
            var filter = p.Eth8023Filter;

            if ((filter.ValidFields & NativeAdapterApi.Eth8023FilterFlags.SrcAddress) != 0)
                result.SourceMac = filter.SrcAddress;

            if ((filter.ValidFields & NativeAdapterApi.Eth8023FilterFlags.DestAddress) != 0)
                result.DestinationMac = filter.DestAddress;

            if ((filter.ValidFields & NativeAdapterApi.Eth8023FilterFlags.Protocol) != 0)
                result.Protocol = filter.Protocol;
        }

        return result;
    }
}
