/*
 * A list of sides, each with a name and a picture stored as a Base64 string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CncElectron.Entities
{
    public class SideInfoDTO
    {
        /// <summary>
        /// Has no JsonProperty attribute, so its JSON key is the property name itself.
        /// </summary>
        public List<SideInfo> sideInfos { get; set; }
    }

    public class SideInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "pictureBase64")]
        public string PictureBase64 { get; set; }
    }
}
