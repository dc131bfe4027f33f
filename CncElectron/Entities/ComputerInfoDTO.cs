/*
 * Holds the operating system, CPU and memory descriptions as strings, under lowercase JSON names.
 */
using Newtonsoft.Json;

namespace CncElectron.Entities
{
    public class ComputerInfoDTO
    {
        [JsonProperty("os")]
        public string Os { get; set; }
        [JsonProperty("cpu")]
        public string Cpu { get; set; }
        [JsonProperty("memory")]
        public string Memory { get; set; }
    }
}
