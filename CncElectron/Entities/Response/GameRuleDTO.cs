/*
 * Describes the rules for one game type: its option configs as GameOptionInfo entries, the pool of
 * maps, whether it is open and from when, and the season's id, name, logo and rule text.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CncElectron.Entities.Response
{
    public class GameRuleDTO
    {
        [JsonProperty("gameType")]
        public int GameType { get; set; }

        [JsonProperty("configs")]
        public List<GameOptionInfo> Configs { get; set; }
        [JsonProperty("maps")]
        public List<GameRuleMapInfo> Maps { get; set; }

        [JsonProperty("isOpen")]
        public bool IsOpen { get; set; }

        /// <summary>
        /// Kept as a raw string; nothing here parses it into a date.
        /// </summary>
        [JsonProperty("openTime")]
        public string OpenTime { get; set; }
        /// <summary>
        /// 赛季Id
        /// </summary>
        [JsonProperty("seasonId")]
        public long SeasonId { get; set; }
        /// <summary>
        /// 赛季名称
        /// </summary>
        [JsonProperty("seasonName")]
        public string SeasonName { get; set; }
        /// <summary>
        /// 赛季logo
        /// </summary>
        [JsonProperty("seasonLogo")]
        public string SeasonLogo { get; set; }
        /// <summary>
        /// 赛季规则
        /// </summary>
        [JsonProperty("seasonRule")]
        public string SeasonRule { get; set; }

    }

    /// <summary>
    /// One map in a rule's pool: name, preview URL, SHA1, mode, a download flag and an id. The id
    /// is a string here, while AuthorMapInfoDTO holds its mapId as a long.
    /// </summary>
    public class GameRuleMapInfo
    {
        [JsonProperty("mapName")]
        public string MapName { get; set; }

        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }

        [JsonProperty("mapSha1")]
        public string MapSha1 { get; set; }
        [JsonProperty("mode")]
        public string Mode { get; set; }

        [JsonProperty("isDownload")]
        public bool IsDownload { get; set; }

        /// <summary>
        /// 地图Id
        /// </summary>
        [JsonProperty("mapId")]
        public string MapId { get; set; }
    }
}
