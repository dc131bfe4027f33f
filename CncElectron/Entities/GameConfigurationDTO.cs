/*
 * Describes one game's setup: the map's SHA1, the game id, and one PlayerConfig for each player
 * with name, ids and colour.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CncElectron.Entities
{
    public class GameConfigDTO
    {
        [JsonProperty("mapSha1")]
        public string MapSha1 { get; set; }
        [JsonProperty("gameId")]
        public string GameId { get; set; }
        /// <summary>
        /// Has no default list, so it stays null when the JSON lacks "playerInfos".
        /// </summary>
        [JsonProperty("playerInfos")]
        public List<PlayerConfig> PlayerInfos { get; set; }
    }

    public class PlayerConfig
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("userId")]
        public long UserId { get; set; }
        /// <summary>
        /// Held as a byte, so only values from 0 to 255 fit.
        /// </summary>
        [JsonProperty("playerId")]
        public byte PlayerId { get; set; }
        [JsonProperty("clientId")]
        public int ClientId { get; set; }
        [JsonProperty("color")]
        public int Color { get; set; }
    }
}
