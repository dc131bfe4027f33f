/*
 * PacketRouter picks a motivator by matching these against bytes 4–5.
 */
namespace ReplayCore
{
    public enum MagicType
    {
        Global = 0x3612,
        Private = 0x4AA
    }
}
