/*
 * JSON models for an update check response: a forced-update flag, the client type and the list of
 * available versions.
 */
namespace CncElectron.Entities.Response
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class UpdateValidateDTO
    {
        /// <summary>
        /// 是否强制更新、true强制更新、false非强制更新
        /// </summary>
        [JsonProperty("isForcibly")]
        public bool IsForcibly { get; set; }

        [JsonProperty("clientType")]
        public int ClientType { get; set; }

        [JsonProperty("updateVersions")]
        public List<UpdateVersionDTO> UpdateVersions { get; set; }
    }
    /// <summary>
    /// One available version: its md5, a numeric publish time, the version string, a download url
    /// and a name.
    /// </summary>
    public class UpdateVersionDTO 
    {
        [JsonProperty("md5")]
        public string MD5 { get; set; }
        [JsonProperty("pubTime")]
        public long PubTime { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }

}
