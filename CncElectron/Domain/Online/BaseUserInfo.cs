/*
 * JSON model of a user's avatar, name, ident and player id, mapped by Newtonsoft.Json to lowercase
 * property names.
 */
namespace CncElectron.Domain.Online
{
    using Newtonsoft.Json;
   

    public class BaseUserInfo 
    {
        /// <summary>
        /// 头像
        /// </summary>
        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("ident")]
        public string Ident { get; set; }
        [JsonProperty("playerId")]
        public string PlayerId { get; set; }
    }
}
