/*
 * Builds the list of known games from GameCollection.ini in the base resource folder and answers
 * lookups by internal name, ignoring case. The Games section lists internal names under the keys
 * 0, 1, 2 and so on, and each name has its own section with UIName, ChatChannel,
 * GameBroadcastChannel and Supported. Initialize must run before the lookups, and running it again
 * rebuilds the list from the start.
 */
using System.Collections.Generic;
using ClientCore;
using ClientCore.FileUtils;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// 客户端认识的游戏，读取自 Resources/GameCollection.ini
    /// </summary>
    public class GameCollection
    {
        private const string GAMES_INI_NAME = "GameCollection.ini";

        public List<NetGameInfo> GameList { get; } = new List<NetGameInfo>();

        public void Initialize()
        {
            GameList.Clear();
            IniFile iniFile = new IniFile(ProgramConstants.GetBaseResourcePath() + GAMES_INI_NAME);
            // Keys are read in order until one is missing or empty: with 0, 1 and 3 present, only
            // 0 and 1 are loaded.
            for (int i = 0; ; i++)
            {
                string internalName = iniFile.GetStringValue("Games", i.ToString(), null);
                if (string.IsNullOrEmpty(internalName))
                {
                    break;
                }
                GameList.Add(new NetGameInfo
                {
                    InternalName = internalName,
                    UiName = iniFile.GetStringValue(internalName, "UIName", internalName),
                    ChatChannel = iniFile.GetStringValue(internalName, "ChatChannel", string.Empty),
                    GameBroadcastChannel = iniFile.GetStringValue(internalName, "GameBroadcastChannel", string.Empty),
                    Supported = iniFile.GetBooleanValue(internalName, "Supported", false)
                });
            }
            LoggerHelp.Info($"游戏数量:{GameList.Count}");
        }

        public string GetGameNameFromInternalName(string internalName)
        {
            // An unknown name gives an empty string here, but null from the two channel lookups.
            return Find(internalName)?.UiName ?? string.Empty;
        }

        public string GetGameChatChannelNameFromIdentifier(string gameIdentifier)
        {
            return Find(gameIdentifier)?.ChatChannel;
        }

        public string GetGameBroadcastingChannelNameFromIdentifier(string gameIdentifier)
        {
            return Find(gameIdentifier)?.GameBroadcastChannel;
        }

        private NetGameInfo Find(string internalName)
        {
            return GameList.Find(g => g.InternalName.ToUpper() == internalName?.ToUpper());
        }
    }
}
