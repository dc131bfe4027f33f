/*
 * Reads spawn.ini once at construction and keeps the players whose Port is set. It keeps each
 * player's Port as the client id and Name as the player name.
 */
using System.Collections.Generic;
using ClientCore.FileUtils;

namespace ReplayCore.Services
{
    /// <summary>
    /// The recorded players of spawn.ini: sections Other1..Other7, whose Port is the player's client
    /// id in the tunnel.
    /// </summary>
    public class SpawnINILoader
    {
        private readonly List<PlayerInfo> player_infos = new List<PlayerInfo>();

        public SpawnINILoader(string iniFilePath)
        {
            var ini = new IniFile(iniFilePath);
            // Only Other1 to Other7 are read. A missing section or a Port of 0 is skipped, so gaps
            // in the numbering are allowed.
            for (int i = 1; i <= 7; i++)
            {
                int port = ini.GetIntValue("Other" + i, "Port", 0);
                if (port != 0)
                {
                    // The cast to short wraps Ports above 32767, so 40000 becomes -25536.
                    player_infos.Add(new PlayerInfo
                    {
                        ClientID = (short)port,
                        Name = ini.GetStringValue("Other" + i, "Name", string.Empty)
                    });
                }
            }
        }

        public List<PlayerInfo> GetPlayerInfos()
        {
            // Callers get the stored list itself, not a copy.
            return player_infos;
        }

        public class PlayerInfo
        {
            public short ClientID;
            public string Name;
        }
    }
}
