/*
 * One page of a room listing: the total count, the page count, the current page, the page size and
 * the GameRoomInfo items on that page.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CncElectron.Entities.Response
{
    public class PageRoomInfo
    {
        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("pages")]
        public int Pages { get; set; }

        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("limit")]
        public int Limit { get; set; }

        [JsonProperty("list")]
        public List<GameRoomInfo> List { get; set; }
    }
}
