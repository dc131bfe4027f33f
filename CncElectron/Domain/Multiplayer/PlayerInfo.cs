using Newtonsoft.Json;

namespace CncElectron.Domain.Multiplayer
{
    /// <summary>
    /// 房间内的一个玩家（或AI），与渲染端及房间广播共用的JSON结构
    /// </summary>
    public class PlayerInfo
    {
        public PlayerInfo()
        {
        }

        public PlayerInfo(string name, string avatar, long userId)
        {
            Name = name;
            Avatar = avatar;
            UserId = userId;
        }

        /// <summary>
        /// 玩家名称
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        /// <summary>
        /// 玩家Id
        /// </summary>
        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("customField")]
        public string CustomField { get; set; }

        /// <summary>
        /// 队伍Id
        /// </summary>
        [JsonProperty("teamId")]
        public int TeamId { get; set; }

        /// <summary>
        /// 阵营Id
        /// </summary>
        [JsonProperty("sideId")]
        public int SideId { get; set; }

        /// <summary>
        /// 颜色Id
        /// </summary>
        [JsonProperty("colorId")]
        public int ColorId { get; set; }

        /// <summary>
        /// 出生点
        /// </summary>
        [JsonProperty("startingLocation")]
        public int StartingLocation { get; set; }

        /// <summary>
        /// 是否已准备
        /// </summary>
        [JsonProperty("ready")]
        public bool Ready { get; set; }

        /// <summary>
        /// 是否自动准备
        /// </summary>
        [JsonProperty("autoReady")]
        public bool AutoReady { get; set; }

        /// <summary>
        /// 是不是房主
        /// </summary>
        [JsonProperty("isHost")]
        public bool IsHost { get; set; }

        /// <summary>
        /// 是不是人机
        /// </summary>
        [JsonProperty("isAi")]
        public bool IsAI { get; set; }

        /// <summary>
        /// 人机等级
        /// </summary>
        [JsonProperty("aiLevel")]
        public int AILevel { get; set; }
    }
}
