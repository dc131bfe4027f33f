/*
 * One game read from GameCollection.ini: its internal name, display name, chat and broadcast
 * channels, and whether it is supported.
 */
namespace CncElectron.Domain.Online
{
    /// <summary>
    /// 客户端认识的一个游戏及其聊天与广播频道
    /// </summary>
    public class NetGameInfo
    {
        public string InternalName { get; set; }

        public string UiName { get; set; }

        public string ChatChannel { get; set; }

        public string GameBroadcastChannel { get; set; }

        public bool Supported { get; set; }
    }
}
