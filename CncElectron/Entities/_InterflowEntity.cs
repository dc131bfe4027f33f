/*
 * Three related DTOs sharing one namespace. The first is a player's public details. The second is
 * a lobby chat or notice message that can carry room invite data. The third is a friend-detail
 * query result that wraps PlayerDetails.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CncElectron.Entities
{   
    /// <summary>
    /// A player's identity: an ident string, name, avatar and numeric player id.
    /// </summary>
    public class PlayerDetails
    {
        [JsonProperty("ident")]
        public string Ident { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        [JsonProperty("playerId")]
        public long PlayerId { get; set; }
    }
}

namespace CncElectron.Entities

{
    /// <summary>
    /// Carries a chat message from a user along with room data: room number and name, map, mode
    /// label, current and maximum players, version, a password flag, an invite status and a notice
    /// type.
    /// </summary>
    public class GameLobbyChatInfo
    {
        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        [JsonProperty("gender")]
        public int Gender { get; set; }


        [JsonProperty("msg")]
        public string Msg { get; set; }


        [JsonProperty("roomNo")]
        public string RoomNo { get; set; }

        [JsonProperty("roomName")]
        public string RoomName { get; set; }


        [JsonProperty("mapName")]
        public string MapName { get; set; }

        /// <summary>
        /// 房间模式
        /// </summary>
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("nowPlayers")]
        public int NowPlayers { get; set; }

        [JsonProperty("maxPlayers")]
        public int MaxPlayers { get; set; }

        [JsonProperty("inviteStatus")]
        public bool InviteStatus { get; set; }
        [JsonProperty("version")]
        public int Version { get; set; }

        /// <summary>
        /// True when the room has a password, matching the "havePas" key.
        /// </summary>
        [JsonProperty("havePas")]
        public bool HavePas { get; set; }

        /// <summary>
        /// 通知类型
        /// </summary>
        [JsonProperty("noticeType")]
        public int NoticeType { get; set; }

        /// <summary>
        /// Lets one message list several room numbers alongside the single RoomNo.
        /// </summary>
        [JsonProperty("roomNos")]
        public List<string> RoomNos { get; set; }
    }
}

namespace CncElectron.Entities


{
    /// <summary>
    /// 查询好友详情
    /// </summary>
    public class PlayerDetailBody
    {
        /// <summary>
        /// The query result's timestamp, held as an int.
        /// </summary>
        [JsonProperty("timestamp")]
        public int Timestamp { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// The PlayerDetails of the player that was queried.
        /// </summary>
        [JsonProperty("details")]
        public PlayerDetails Details { get; set; }
    }
}
