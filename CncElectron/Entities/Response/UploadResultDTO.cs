/*
 * JSON result of an upload: a success flag and a numeric id.
 */
using Newtonsoft.Json;

namespace CncElectron.Entities.Response
{
    public class UploadResultDTO
    {
        [JsonProperty("status")]
        public bool Status { get; set; }
        [JsonProperty("id")]
        public long Id { get; set; }
    }
}
