/*
 * Pairs recorded packets with spawn settings; PrivateMotivator replays from both.
 */
namespace ReplayCore.Services
{
    public interface DataSource
    {
        PacketGenerator packet_generator
        {
            get;
            set;
        }

        SpawnINILoader spawn_ini
        {
            get;
            set;
        }
    }
}
