using Newtonsoft.Json;

namespace CncElectron.Entities
{
    /// <summary>
    /// 网络监测信息——基础版
    /// </summary>
    public class NetworkInfoBase
    {
        /// <summary>
        /// 连接服务器延迟
        /// </summary>
        [JsonProperty("tunnelPing")]
        public int TunnelPing { get; set; } = -1;
        /// <summary>
        /// 连接服务器丢包
        /// </summary>
        [JsonProperty("tunnelPkLose")]
        public string TunnelPkLose { get; set; } = "0";
    }
    /// <summary>
    /// 网络监测数据——按玩家
    /// </summary>
    public class NetworkInfo : NetworkInfoBase
    {
        /// <summary>
        /// 玩家Id
        /// </summary>
        [JsonProperty("userId")]
        public long UserId { get; set; }
    }
    /// <summary>
    /// 所有的网络信息
    /// </summary>
    public class AllNetworkInfo : NetworkInfo
    {
        /// <summary>
        /// 游戏Web大厅网络状态
        /// </summary>
        [JsonProperty("wsStatus")]
        public int WsStatus { get; set; }
        /// <summary>
        /// 后端服务器网络状态
        /// </summary>
        [JsonProperty("serverStatus")]
        public string ServerStatus { get; set; }
    }
}
