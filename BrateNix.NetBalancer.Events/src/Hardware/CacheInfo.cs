/*
 * Describes one processor cache by its size, count, level, ways and line size, with a cache type
 * that defaults to Data, its zero value.
 */
using System;

namespace Events.Hardware
{
    public enum CacheType
    {
        Data = 0,
        Instructions,
        Trace,
        Unified
    }
    public class CacheInfo
    {
        public int Size { get; set; }
        public int Count { get; set; }
        public int Level { get; set; }
        public int Ways { get; set; }
        public int LineSize { get; set; }
        public CacheType Type { get; set; }
    }
}
