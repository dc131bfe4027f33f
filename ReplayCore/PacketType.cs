/*
 * Packet kinds; each value indexes a per-client send-ID counter.
 */
namespace ReplayCore
{
    public enum PacketType : int
    {
        DATA_ACK = 0,
        DATA_NOACK = 1,
        ACK = 2,
        COUNT = 3
    }
}
