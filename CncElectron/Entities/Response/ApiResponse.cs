/*
 * A generic envelope for API replies: a Success flag, a Data payload of type T, and an error code,
 * error data and error message for failures. It extends ClientCore's BaseResponse.
 */
using ClientCore;
using Newtonsoft.Json;

namespace CncElectron.Entities.Response
{
    public class ApiResponse<T> : BaseResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
        [JsonProperty("data")]
        public T Data { get; set; }
        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errorData")]
        public string ErrorData { get; set; }
        [JsonProperty("errorMsg")]
        public string ErrorMsg { get; set; }
    }
}
