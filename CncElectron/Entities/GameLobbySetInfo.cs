using System.Collections.Generic;
using CncElectron.Domain.Multiplayer;
using CncElectron.Domain.Multiplayer.GameNet;
using CncElectron.Domain.Online;
using CncElectron.Entities.Response;
using ClientCore;

namespace CncElectron.Entities
{
    /// <summary>
    /// 游戏大厅返回数据
    /// </summary>
    public class GameLobbySetInfo
    {
        /// <summary>
        /// 连接游戏服务器的通道
        /// </summary>
        public Channel channel { get; set; }
        /// <summary>
        /// 是不是主机
        /// </summary>
        public bool isHost { get; set; }
        /// <summary>
        /// 玩家数量上限
        /// </summary>
        public int playerLimit { get; set; }
        /// <summary>
        /// UDP数据睡的结构
        /// </summary>
        public NetTunnel tunnel { get; set; }
        /// <summary>
        /// 主机名
        /// </summary>
        public string hostName { get; set; }
        /// <summary>
        /// 主机的userId
        /// </summary>
        public long hostUserId { get; set; }
        /// <summary>
        /// 是否私密房间
        /// </summary>
        public bool isCustomPassword { get; set; }
        /// <summary>
        /// 游戏房间密码
        /// </summary>
        public string password { get; set; }
        /// <summary>
        /// 房间号
        /// </summary>
        public string roomNo { get; set; }
        /// <summary>
        /// 地图SHA1
        /// </summary>
        public string mapSha1 { get; set; }
        /// <summary>
        /// 模式
        /// </summary>
        public string model { get; set; }
        /// <summary>
        /// 地图预览图
        /// </summary>
        public string mapImageUrl { get; set; }
        /// <summary>
        /// 游戏版本
        /// </summary>
        public int gameVersion { get; set; }
        /// <summary>
        /// 地图名称
        /// </summary>
        public string mapName { get; set; }

        /// <summary>
        /// 玩家集合
        /// </summary>
        public List<PlayerInfo> setPlayers { get; set; }

        /// <summary>
        /// 随机种子
        /// </summary>
        public int setRandomSeed { get; set; }

        /// <summary>
        /// 玩家匹配方式
        /// </summary>
        public PlayGameType setPlayGameType { get; set; } = PlayGameType.Custom;

        /// <summary>
        /// Room config from the backend; may be null if the response carried none.
        /// </summary>
        public GameRoomConfigDTO gameRoomConfig{ get; set; }

        /// <summary>
        /// 地图标签
        /// </summary>
        public string mapLabel { get; set; } = "";
    }
}
