using System;
using System.Drawing;

/// <summary>
/// Holds a labeled span whose Start is the ulInBytes argument and whose Size is the ulOutBytes
/// argument.
/// </summary>
class Segment
{
    readonly string m_sProcessPath;
    readonly UInt64 m_ulInBytesSent;
    readonly UInt64 m_ulOutBytesRecv;

    public Segment(string sProcessPath, UInt64 ulInBytes, UInt64 ulOutBytes)
    {
        m_sProcessPath  = sProcessPath;
        m_ulOutBytesRecv = ulOutBytes;
        m_ulInBytesSent  = ulInBytes;
    }

    public String Label
    {
        get { return m_sProcessPath; }
    }

    public UInt64 Size
    {
        get { return m_ulOutBytesRecv; }
    }
    public UInt64 Start
    {
        get { return m_ulInBytesSent; }
    }

    /// <summary>
    /// Derived as Start plus Size, e.g. Start 100 and Size 50 give End 150.
    /// </summary>
    public UInt64 End
    {
        get { return m_ulOutBytesRecv + m_ulInBytesSent; }
    }
}

/// <summary>
/// Pairs a rule id, exposed as Ticks, with a block-state string exposed as Text.
/// </summary>
class Marker
{
    readonly long m_dwRuleId;
    readonly String m_sBlockState;
    public Marker(long dwRuleId, String sBlockState)
    {
        m_dwRuleId      = dwRuleId;
        m_sBlockState   = sBlockState;
    }

    public long Ticks
    {
        get { return m_dwRuleId; }
    }

    public String Text
    {
        get { return m_sBlockState; }
    }
    /// <summary>
    /// Returning Text makes the block-state string the marker's display text.
    /// </summary>
    public override String ToString()
    {
        return Text;
    }
}
