/*
 * Models a matchmaking callback. It holds a MatchIngEvent that tells which case occurred, the
 * RoomInfo of the matched room, and one MatchIngPlayerDTO per player with that player's confirm
 * state. RoomInfo carries the map, the player limit, the countdown, lock and confirm times, a
 * random seed, a ladder flag and a list of options. That list uses the same GameOptionInfo type as
 * GameOptionDTO. Players starts as an empty list and only becomes null if the JSON sets it to
 * null.
 */
using ClientCore;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CncElectron.Entities
{
    public class MatchIngCallBackDTO
    {
        /// <summary>
        /// 各种情况
        /// </summary>
        [JsonProperty("type")]
        public MatchIngEvent Type { get; set; }
        /// <summary>
        /// 房间信息
        /// </summary>
        [JsonProperty("roomInfo")]
        public RoomInfo RoomInfo { get; set; }
        /// <summary>
        /// 玩家
        /// </summary>
        [JsonProperty("players")]
        public List<MatchIngPlayerDTO> Players { get; set; } = new List<MatchIngPlayerDTO>();
    }

    /// <summary>
    /// One matched player. Besides name, team and country, it records host and AI status, the AI
    /// level, and whether the player agreed to the match.
    /// </summary>
    public class MatchIngPlayerDTO {
        /// <summary>
        /// 玩家Id
        /// </summary>
        [JsonProperty("playerId")]
        public long PlayerId { get; set; }
        /// <summary>
        /// 玩家名称
        /// </summary>
        [JsonProperty("playerName")]
        public string PlayerName { get; set; }
        /// <summary>
        /// 队伍Id
        /// </summary>
        [JsonProperty("teamId")]
        public int TeamId { get; set; }
        /// <summary>
        /// 国家Id
        /// </summary>
        [JsonProperty("countryId")]
        public int CountryId { get; set; }
        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        /// <summary>
        /// A per-player match id, kept as a string.
        /// </summary>
        [JsonProperty("matchId")]
        public string MatchId { get; set; }
        /// <summary>
        /// 是不是房主
        /// </summary>
        [JsonProperty("isHost")]
        public bool IsHost { get; set; }
        /// <summary>
        /// 是不是人机
        /// </summary>
        [JsonProperty("isAi")]
        public bool IsAi { get; set; }
        /// <summary>
        /// 人机等级
        /// </summary>
        [JsonProperty("aiLevel")]
        public int AiLevel { get; set; }
        /// <summary>
        /// 是否同意对局
        /// </summary>
        [JsonProperty("confirmStatus")]
        public bool ConfirmStatus { get; set; }
    }

    /// <summary>
    /// Room data from a matching callback. The JSON key "imageUrl" maps to MapImageUrl and
    /// "mapMode" maps to MapMode, so the C# names differ from the names on the wire.
    /// </summary>
    public class RoomInfo
    {
        /// <summary>
        /// 地图名称
        /// </summary>
        [JsonProperty("mapName")]
        public string MapName { get; set; }
        /// <summary>
        /// 地图预览图
        /// </summary>
        [JsonProperty("imageUrl")]
        public string MapImageUrl { get; set; }
        /// <summary>
        /// 地图SHA1
        /// </summary>
        [JsonProperty("mapSha1")]
        public string MapSHA1 { get; set; }
        /// <summary>
        /// 模式
        /// </summary>
        [JsonProperty("mapMode")]
        public string MapMode { get; set; }
        /// <summary>
        /// 房间号
        /// </summary>
        [JsonProperty("roomNo")]
        public string RoomNo { get; set; }
        /// <summary>
        /// 玩家数量上限
        /// </summary>
        [JsonProperty("maxPlayers")]
        public int MaxPlayers { get; set; }
        /// <summary>
        /// 倒计时，超过倒计时直接开始对战
        /// </summary>
        [JsonProperty("countdownTime")]
        public int CountdownTime { get; set; }
        /// <summary>
        /// 锁定时间
        /// </summary>
        [JsonProperty("lockTime")]
        public int LockTime { get; set; }
        /// <summary>
        /// 确认时间
        /// </summary>
        [JsonProperty("confirmTime")]
        public int ConfirmTime { get; set; }

        /// <summary>
        /// The JSON key keeps the "set" prefix, while the property name is SetRandomSeed.
        /// </summary>
        [JsonProperty("setRandomSeed")]
        public int SetRandomSeed { get; set; }

        [JsonProperty("ladder")]
        public bool Ladder { get; set; }
        /// <summary>
        /// Uses the same element type as GameOptionDTO.OptionInfos, so each entry carries its own
        /// Must lock flag.
        /// </summary>
        [JsonProperty("optionInfos")]
        public List<GameOptionInfo> OptionInfos { get; set; }
    }


}
