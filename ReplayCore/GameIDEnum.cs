/*
 * Picks which loaded game data a connection is served from.
 */
namespace ReplayCore
{
    public enum GameIDEnum
    {
        Replay1 = 0,
        Replay2 = 1,
    }
}
