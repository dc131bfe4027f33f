using Newtonsoft.Json;
using System.Collections.Generic;

namespace CncElectron.Entities.Response
{
    /// <summary>
    /// 地图列表
    /// </summary>
    public class MapListDTO
    {
        /// <summary>
        /// Paging fields: total items, page count, current page and page size.
        /// </summary>
        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("pages")]
        public int Pages { get; set; }

        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("limit")]
        public int Limit { get; set; }

        [JsonProperty("list")]
        public List<MapDetail> List { get; set; }
    }

    /// <summary>
    /// 地图详情
    /// </summary>
    public class MapDetail
    {
        /// <summary>
        ///  主键id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// 地图名称
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// 地图url路径
        /// </summary>
        [JsonProperty("mapUrl")]
        public string MapUrl { get; set; }

        /// <summary>
        /// 地图版本 1.000.044段变态版
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// 地图来源 1-本体
        /// </summary>
        [JsonProperty("category")]
        public int Category { get; set; }

        /// <summary>
        /// 玩家来源 1- 本地玩家
        /// </summary>
        [JsonProperty("source")]
        public int Source { get; set; }

        /// <summary>
        /// 标签  1-FFA，1V1 ，2V2
        /// </summary>
        [JsonProperty("remark")]
        public string Remark { get; set; }

        /// <summary>
        /// Preview image address; PreviewBase64 carries inline image data instead.
        /// </summary>
        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// 地图创建时间
        /// </summary>
        [JsonProperty("createTime")]
        public int CreateTime { get; set; }

        /// <summary>
        /// 地图更新时间
        /// </summary>
        [JsonProperty("updateTime")]
        public int UpdateTime { get; set; }

        /// <summary>
        /// 地图SHA1编码.  例：  12 34 56 78 90
        /// </summary>
        [JsonProperty("mapSha1")]
        public string MapSha1 { get; set; }

        /// <summary>
        /// 地图作者
        /// </summary>
        [JsonProperty("author")]
        public string Author { get; set; }

        /// <summary>
        /// 地图最大玩家数量
        /// </summary>

        [JsonProperty("maxPlayerNum")]
        public int MaxPlayerNum { get; set; }

        /// <summary>
        /// 地图描述
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// 玩家活跃数
        /// </summary>
        [JsonProperty("activityNum")]
        public int ActivityNum { get; set; }

        /// <summary>
        /// 是否下载
        /// </summary>
        [JsonProperty("isDownload")]
        public bool IsDownload { get; set; }
        /// <summary>
        /// 预览图
        /// </summary>
        [JsonProperty("previewBase64")]
        public string PreviewBase64 { get; set; }

        /// <summary>
        /// 最近使用模式 ==标签，以逗号为分割
        /// </summary>
        [JsonProperty("lastModel")]
        public string LastModel { get; set; }

        /// <summary>
        /// 10000盒钻可玩 0 免费 
        /// </summary>
        [JsonProperty("gold")]
        public int Gold { get; set; }

        /// <summary>
        /// 测图状态 0-不需要 1-等待中 2-测图中 3-完成 4-未通过
        /// </summary>
        [JsonProperty("testStatus")]
        public int TestStatus { get; set; }
        /// <summary>
        /// 游戏版本
        /// </summary>
        [JsonProperty("gameVersion")]
        public int GameVersion { get; set; }
        /// <summary>
        /// 模式集合
        /// </summary>
        [JsonProperty("models")]
        public List<string> Models { get; set; }

        /// <summary>
        /// 标签集合
        /// </summary>
        [JsonProperty("labels")]
        public List<string> Labels { get; set; }
    }
}
