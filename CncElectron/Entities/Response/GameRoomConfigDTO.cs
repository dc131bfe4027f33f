/*
 * Room configuration flags held as ints rather than bools. The JSON key "roomWithPas" maps to
 * RoomWithPassword.
 */
using Newtonsoft.Json;

namespace CncElectron.Entities.Response
{
    public class GameRoomConfigDTO
    {
        [JsonProperty("activeInterval")]
        public int ActiveInterval { get; set; }
        [JsonProperty("isOpen")]
        public int IsOpen { get; set; }
        [JsonProperty("isEffect")]
        public int IsEffect { get; set; }
        [JsonProperty("roomWithPas")]
        public int RoomWithPassword { get; set; }
    }
}
