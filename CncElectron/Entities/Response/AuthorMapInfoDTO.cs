/*
 * Describes one map of an author: its id, name, version string, description and download URL, read
 * from JSON keys of the same camelCase names.
 */
using Newtonsoft.Json;

namespace CncElectron.Entities.Response
{
    public class AuthorMapInfoDTO
    {
        [JsonProperty("mapId")]
        public long MapId { get; set; }

        [JsonProperty("mapName")]
        public string MapName { get; set; }

        [JsonProperty("mapVersion")]
        public string MapVersion { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("mapUrl")]
        public string MapUrl { get; set; }
    }
}
