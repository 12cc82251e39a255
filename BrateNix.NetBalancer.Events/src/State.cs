/*
 * Explicit values run from 1 to 12 with no zero member, so a default State matches no named
 * member.
 */
namespace Events
{
    public enum State
    {
        Closed = 1,
        Listening = 2,
        SynSent = 3,
        SynReceived = 4,
        Established = 5,
        FinWait1 = 6,
        FinWait2 = 7,
        CloseWait = 8,
        Closing = 9,
        LastAck = 10,
        TimeWait = 11,
        DeleteTcb = 12
    }
}
