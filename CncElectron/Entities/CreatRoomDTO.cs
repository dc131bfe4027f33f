/*
 * Holds the fields of a room-creation request. None of its properties carry a JsonProperty
 * attribute, so Newtonsoft.Json uses the lowercase property names as they stand.
 */
namespace CncElectron.Entities
{
    public class CreatRoomDTO
    {
        public string password { get; set; }
        public string gameRoomName { get; set; }

        /// <summary>
        /// Defaults to 2 players when the caller sets no other limit.
        /// </summary>
        public int maxPlayers { get; set; } = 2;

        public int tunnelIndex { get; set; }

        public string mapName { get; set; }
        public string mapSha1 { get; set; }
        public string model { get; set; }
        public string imageUrl { get; set; }
        public int gameVersion { get; set; }

        public string label { get; set; }

        public bool testMap { get; set; }

    }
}
