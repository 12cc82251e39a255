/*
 * Keeps packets in slots whose indexes stay fixed. Add fills the first null slot, Remove clears a
 * slot by index, and the array doubles when it is full. Count is updated with Interlocked, apart
 * from the array itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal class DelaySlotList
{
    private PacketState[] delays = new PacketState[256];
    private int count;

    public void Add(PacketState p)
    {
        Interlocked.Increment(ref count);
        var currentLength = delays.Length;
        for (int i=0; i<currentLength; i++)
        {
            if (delays[i] == null)
            {
                delays[i] = p;
                return;
            }
        }

        // For example, when all 256 slots are taken the array grows to 512 and the packet goes
        // into index 256.
        Array.Resize(ref delays, currentLength * 2);
        delays[currentLength] = p;
        ErrorReporter2.Info("Resized delay array to {0}", delays.Length);
    }

    public PacketState Get(int i)
    {
        return delays[i];
    }

    public void Remove(int i)
    {
        Interlocked.Decrement(ref count);
        delays[i] = null;
    }

    public void Clear()
    {
        Array.Clear(delays, 0, delays.Length);
        Interlocked.Exchange(ref count, 0);
    }

    public int Capacity
    {
        get { return delays.Length;}
    }

    public int Count
    {
        get { return count; }
    }

    public IEnumerable<PacketState> GetOccupied()
    {
        return delays.Where(p => p != null);
    }
}
