/*
 * Describes a match record: game type, id and mode, error and end times, the map's SHA1, the game
 * options, the player list and a config status. Newtonsoft.Json serializes it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CncElectron.Entities
{
    public class MatchInfoDTO
    {
        /// <summary>
        /// 游戏类型
        /// </summary>
        [JsonProperty("gameType")]
        public int GameType { get; set; } = 1;
        /// <summary>
        /// GameId, MapSha1 and ConfigStatus are public fields rather than properties.
        /// Newtonsoft.Json still reads and writes them through their JsonProperty attributes.
        /// </summary>
        [JsonProperty("gameId")]
        public string GameId;
        /// <summary>
        /// 游戏模式
        /// </summary>
        [JsonProperty("gameMode")]
        public string GameMode { get; set; }

        [JsonProperty("lastNetErrorTime")]
        public long LastNetErrorTime { get; set; }

        [JsonProperty("gameEndTime")]
        public long GameEndTime { get; set; }

        [JsonProperty("mapSha1")]
        public string MapSha1;

        /// <summary>
        /// Has no default, so it stays null unless the JSON supplies it. Players, by contrast,
        /// starts as an empty list.
        /// </summary>
        [JsonProperty("optionInfos")]
        public List<GameOptionInfo> OptionInfos { get; set; }

        /// <summary>
        /// 玩家
        /// </summary>
        [JsonProperty("players")]
        public List<MatchInfoPlayerDTO> Players { get; set; } = new List<MatchInfoPlayerDTO>();
        [JsonProperty("configStatus")]
        public int ConfigStatus;

    }


    /// <summary>
    /// One player in a match record: id, name, team and colour.
    /// </summary>
    public class MatchInfoPlayerDTO
    {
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
        [JsonProperty("colorId")]
        public int ColorId { get; set; }
    }
}
