/*
 * Carries one player's lobby slot settings (colour, start location, ready state, team, side, AI
 * flag and level, match type) keyed by room number and user id. Newtonsoft.Json reads and writes
 * each value under the camelCase name in its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace CncElectron.Entities
{
    public class ChangePlayerInfoDTO
    {
        [JsonProperty("roomNo")]
        public string RoomNo { get; set; }
        [JsonProperty("colorId")]
        public int ColorId { get; set; }
        [JsonProperty("startingLocation")]
        public int StartingLocation { get; set; }
        [JsonProperty("readyStatus")]
        public int ReadyStatus { get; set; }
        [JsonProperty("teamId")]
        public int TeamId { get; set; }
        [JsonProperty("sideId")]
        public int SideId { get; set; }
        [JsonProperty("noticeMsg")]
        public string NoticeMsg { get; set; }
        [JsonProperty("isAi")]
        public bool IsAi { get; set; }
        [JsonProperty("userId")]
        public long UserId { get; set; }
        [JsonProperty("aiLevel")]
        public int AiLevel { get; set; }
        /// <summary>
        /// Held as a plain int, so it goes over JSON as a number rather than an enum name.
        /// </summary>
        [JsonProperty("playGameType")]
        public int PlayGameType { get; set; }
    }
}
