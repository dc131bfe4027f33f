using System.Net;

namespace ClientCore
{
    /// <summary>
    /// 所有接口返回的基类：StatusCode 为 HTTP 状态（请求未得到回复时为 0）
    /// </summary>
    public class BaseResponse
    {
        public HttpStatusCode StatusCode { get; set; }
    }
}
