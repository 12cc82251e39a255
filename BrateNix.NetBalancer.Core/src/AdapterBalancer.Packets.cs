using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Packets read from the driver in one go, waiting to be handled.
/// </summary>
internal struct QueuedBatch
{
    public NativeAdapterApi.EthPacket[] Packets;
    public uint Count;
}

public sealed partial class AdapterBalancer
{
    /// <summary>When balancing first ran on this machine</summary>
    private static DateTime? StartDate
    {
        get
        {
            var first = RegistrySettings.GetValue("FirstBalancingDate", DateTime.MinValue, true);
            if (first == DateTime.MinValue)
            {
                first = DateTime.Now;
                RegistrySettings.SetValue("FirstBalancingDate", first);
            }
            return first;
        }
    }

    /// <summary>
    /// Reads the adapter's packets whenever the driver signals them, up to ARRAY_SIZE at a time
    /// into pooled buffers, and queues them for ProcessPendingEvents.
    /// </summary>
    private unsafe void ReadPackets()
    {
        try
        {
            while (this.running)
            {
                this.eventsReceivingDone.WaitOne(1000, false);
                this.eventsReceivingDone.Reset();
                uint read;
                do
                {
                    var packets = this.ethPacketPool.Get();
                    for (var i = 0; i < ARRAY_SIZE; i++)
                        this.packetPtrPtr[i] = (void*)this.intermediateBufferPool.Get();
                    read = 0;
                    NativeAdapterApi.ReadPackets(this.driverHandle, this.adapterHandle, this.packetPtrPtr, ARRAY_SIZE, ref read);
                    for (var i = 0; i < ARRAY_SIZE; i++)
                    {
                        if (i < read)
                            packets[i].Buffer = (IntPtr)this.packetPtrPtr[i];
                        else
                            this.intermediateBufferPool.Put((IntPtr)this.packetPtrPtr[i]);
                    }
                    if (read > 0)
                        this.EnqueuePendingEvent(packets, read);
                    else
                        this.ethPacketPool.Put(packets);
                }
                while (read == ARRAY_SIZE && this.running);
            }
        }
        catch (Exception ex)
        {
            ErrorReporter2.Error(ex, "ReadPackets");
        }
    }

    /// <summary>
    /// Parses a batch, finds each packet's connection, application protocol and priority, and
    /// dispatches them.
    /// </summary>
    private void HandlePacketsEvent(QueuedBatch batch, long receiptTime)
    {
        var states = new PacketState[batch.Count];
        for (var i = 0; i < batch.Count; i++)
        {
            states[i] = this.packetInfoPool.Get();
            states[i].HandlePacket(new NativeAdapterApi.EthRequest { AdapterHandle = this.adapterHandle, Packet = batch.Packets[i] }, this.adapter, receiptTime);
        }
        this.DetectProtocols(states);
        foreach (var state in states)
        {
            state.Timestamp = receiptTime;
            this.AssignPriority(state, receiptTime);
        }
        this.DispatchPackets(states, receiptTime);
    }

    /// <summary>
    /// Asks the detection session for the application protocol of each packet, handing it the
    /// frames one after another.
    /// </summary>
    private unsafe void DetectProtocols(PacketState[] states)
    {
        if (this.sessionHandle == IntPtr.Zero)
            return;
        var frames = states.Select(s =>
        {
            var buffer = (NativeAdapterApi.IntermediateBuffer)System.Runtime.InteropServices.Marshal.PtrToStructure(s.Source.Packet.Buffer, typeof(NativeAdapterApi.IntermediateBuffer));
            return buffer.Buffer.Take((int)s.PacketLength).ToArray();
        }).ToArray();
        var data = frames.SelectMany(f => f).ToArray();
        var offsets = new uint[frames.Length];
        for (var i = 1; i < frames.Length; i++)
            offsets[i] = offsets[i - 1] + (uint)frames[i - 1].Length;
        fixed (byte* dataPtr = data)
        fixed (uint* offsetsPtr = offsets)
        {
            var ids = DpiDetection.InspectManySafe(dataPtr, (ulong)data.Length, offsetsPtr, (uint)states.Length, this.sessionHandle);
            if (ids == null)
                return;
            for (var i = 0; i < states.Length; i++)
                states[i].Flags = ids[i];
            DpiDetection.Free(ids);
        }
    }

    /// <summary>
    /// Sends packets on, outbound ones to the adapter and inbound ones up to the stack, and
    /// returns their buffers to the pools.
    /// </summary>
    private void InsertPackets(IList<PacketState> packets, int count, bool outbound, long currentTime, bool storeStats)
    {
        var requests = new NativeAdapterApi.EthRequest[count];
        var currentDateTime = DateTime.Now;
        for (var i = 0; i < count; i++)
        {
            if (storeStats)
                this.StorePacketStats(packets[i], currentDateTime, currentTime);
            requests[i] = packets[i].Source;
        }
        if (outbound)
            NativeAdapterApi.SendPacketsToAdapter(this.driverHandle, requests, (uint)count);
        else
            NativeAdapterApi.SendPacketsToStack(this.driverHandle, requests, (uint)count);
        for (var i = 0; i < count; i++)
        {
            this.intermediateBufferPool.Put(packets[i].Source.Packet.Buffer);
            this.packetInfoPool.Put(packets[i]);
            packets[i] = null;
        }
    }

    private void OnPriorityChanged(object sender, AdapterEventArgs e)
    {
        this.PriorityChanged?.Invoke(this, new AdapterEventArgs { AdapterId = this.AdapterId });
    }
}
