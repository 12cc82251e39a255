/*
 * Flag set stored as a uint, whose members combine with bitwise OR.
 */
using System;

[Flags]
internal enum PanelOptions : uint
{
    Bit0 = 1u,
    Bit1 = 2u,
    Bit2 = 4u,
    Bit3 = 8u,
    Bit4 = 16u,
    Bit5 = 32u,
    Bit6 = 64u,
    Bit7 = 128u,
    Bit8 = 256u,
    Bit9 = 512u,
    Bit10 = 1024u,
    /// <summary>
    /// Shares the value 32 with Bit5, so either name sets and tests the same bit.
    /// </summary>
    Bit5Alias = 32u,
    Bit9Alias = 512u,
    Bit13 = 8192u,
    Bit14 = 16384u
}
