/*
 * An envelope for a user event: an untyped body, a timestamp, a type, an event name and a
 * destination.
 */
namespace CncElectron.Entities
{
    using Newtonsoft.Json;

    public class UserEventDTO
    {
        /// <summary>
        /// Typed as object, so Newtonsoft.Json leaves nested JSON here as a JToken until the caller
        /// converts it.
        /// </summary>
        [JsonProperty("body")]
        public object Body { get; set; }

        [JsonProperty("timestamp")]
        public int Timestamp { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("event")]
        public string Event { get; set; }

        [JsonProperty("destination")]
        public string Destination { get; set; }
    }
}
