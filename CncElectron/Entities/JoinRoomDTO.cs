/*
 * Carries a request to join a room. It holds the joining user's name, avatar and id, the room
 * number and password, a notice message, an AI flag and level for AI seats, a quick-join flag, a
 * team id and a free-form custom field.
 */
using Newtonsoft.Json;

namespace CncElectron.Entities
{
    public class JoinRoomDTO
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("roomNo")]
        public string RoomNo { get; set; }
        [JsonProperty("avatar")]
        public string Avatar { get; set; }
        [JsonProperty("noticeMsg")]
        public string NoticeMsg { get; set; }

        [JsonProperty("userId")]
        public long UserId { get; set; }
        /// <summary>
        /// 是人机
        /// </summary>
        [JsonProperty("isAi")]
        public bool IsAi { get; set; }
        /// <summary>
        /// 人机等级
        /// </summary>
        [JsonProperty("aiLevel")]
        public int AiLevel { get; set; }
        /// <summary>
        /// 房间密钥
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }
        /// <summary>
        /// 是否快速加入
        /// </summary>
        [JsonProperty("isQuickJoin")]
        public bool IsQuickJoin { get; set; }

        /// <summary>
        /// A plain string that is passed through as given; nothing here gives it any structure.
        /// </summary>
        [JsonProperty("customField")]
        public string CustomField { get; set; }

        /// <summary>
        /// 队伍Id
        /// </summary>
        [JsonProperty("teamId")]
        public int TeamId { get; set; }
    }
}
