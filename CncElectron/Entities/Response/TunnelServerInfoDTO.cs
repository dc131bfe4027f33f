/*
 * Describes a tunnel server by IP and port, with a list of slots that each pair a userId with a
 * slot number.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CncElectron.Entities.Response
{
   public class TunnelServerInfoDTO
    {
        [JsonProperty("ip")]
        public string Ip { get; set; }
        [JsonProperty("port")]
        public int Port { get; set; }
        /// <summary>
        /// 通道卡槽集合
        /// </summary>
        [JsonProperty("solt")]
        public List<TunnelSolt> Solts { get; set; }
    }

    /// <summary>
    /// The JSON key "solt" names both the server's slot list and each slot's number, so that
    /// spelling has to match the JSON as written.
    /// </summary>
    public class TunnelSolt {
        [JsonProperty("userId")]
        public long UserId { get; set; }
        /// <summary>
        /// 卡槽序列号
        /// </summary>
        [JsonProperty("solt")]
        public int Solt { get; set; }
    }
}
