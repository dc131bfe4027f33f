/*
 * Sends synchronous HTTP requests through one shared HttpClient for each response type T and turns
 * every reply into a T. Get builds a query string and Post a form or JSON body, both from the same
 * field extraction in GetFields. Every request goes through Send, which adds headers, reads the
 * body, deserializes it with Newtonsoft.Json and stamps the HTTP status on the result. Exceptions
 * are logged and replaced by a fresh T, so callers test the result instead of catching.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace ClientCore.Http
{
    /// <summary>
    /// 同步 HTTP 请求：匿名对象的属性作为查询参数或表单字段，字符串作为 JSON 正文；
    /// 每个请求带上登录的 ProgramConstants.Headers；回复解析为 T 并记下 HTTP 状态，
    /// 请求失败或无法连接时返回未成功的 T（StatusCode 为 0），不抛出异常。
    /// addHeaders 只对带 headers 参数的 Get 有效
    /// </summary>
    public class RestHttpHelper<T> where T : BaseResponse, new()
    {
        /// <summary>
        /// A static field in a generic class exists once per T, so each response type has its own
        /// client; no proxy is used, and a request taking longer than 30 seconds fails as a
        /// timeout, which Send turns into an empty T.
        /// </summary>
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// GET；addHeaders 为 true 时再带上 headers
        /// </summary>
        public T Get(string url, object pars, bool addHeaders, Dictionary<string, string> headers = null)
        {
            // For pars new { page = 2, tag = new[] { "a b", "c" } } this gives
            // "page=2&tag=a%20b&tag=c"; names and values are both percent-escaped.
            var query = string.Join("&", GetFields(pars).Select(field => Uri.EscapeDataString(field.Key) + "=" + Uri.EscapeDataString(field.Value)));
            if (query.Length > 0)
            {
                url += (url.Contains('?') ? "&" : "?") + query;
            }
            return Send(new HttpRequestMessage(HttpMethod.Get, url), addHeaders ? headers : null);
        }

        /// <summary>
        /// POST：字符串正文按 JSON 发送，对象按表单字段发送，null 为空正文
        /// </summary>
        public T Post(string url, object body, bool addHeaders)
        {
            // addHeaders is not used by Post or PostFile; only the login headers from
            // ProgramConstants are sent.
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            if (body is string json)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            else if (body != null)
            {
                request.Content = new FormUrlEncodedContent(GetFields(body));
            }
            return Send(request, null);
        }

        /// <summary>
        /// multipart/form-data 上传：每个文件以其 Parameter 为字段名，formFields 的属性作为文本字段
        /// </summary>
        public T PostFile(string url, List<UploadFile> files, object formFields, bool addHeaders)
        {
            try
            {
                var content = new MultipartFormDataContent();
                foreach (var field in GetFields(formFields))
                {
                    content.Add(new StringContent(field.Value), field.Key);
                }
                foreach (var file in files)
                {
                    // Files are read fully into memory; a missing path throws inside the try and
                    // yields an empty T.
                    content.Add(new ByteArrayContent(File.ReadAllBytes(file.FilePath)), file.Parameter, Path.GetFileName(file.FilePath));
                }
                return Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = content }, null);
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"PostFile {url} error:{ex.Message}");
                return new T();
            }
        }

        /// <summary>
        /// GET，只返回 HTTP 状态（无法连接时为 0）
        /// </summary>
        public HttpStatusCode Get(string url)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, url), null).StatusCode;
        }

        private static T Send(HttpRequestMessage request, Dictionary<string, string> headers)
        {
            try
            {
                // Login headers go first and the extra headers after; because each name is removed
                // before it is added, a name present in both ends with the extra value.
                var allHeaders = (ProgramConstants.Headers ?? new Dictionary<string, string>()).ToList();
                allHeaders.AddRange(headers ?? new Dictionary<string, string>());
                foreach (var header in allHeaders)
                {
                    request.Headers.Remove(header.Key);
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                // client.Send blocks the calling thread until the reply arrives; non-success codes
                // do not throw, so bodies of 404 or 500 replies are still parsed.
                using (var response = client.Send(request))
                using (var reader = new StreamReader(response.Content.ReadAsStream()))
                {
                    var text = reader.ReadToEnd();
                    T result = null;
                    try
                    {
                        result = JsonConvert.DeserializeObject<T>(text);
                    }
                    catch (JsonException)
                    {
                        LoggerHelp.Warn($"{request.RequestUri} answered {(int)response.StatusCode} with no valid JSON");
                    }
                    // An empty body deserializes to null, and invalid JSON is caught above, so
                    // both fall back to a new T that still receives the status.
                    result = result ?? new T();
                    // The HTTP status overwrites any StatusCode the JSON body set.
                    result.StatusCode = response.StatusCode;
                    return result;
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"request {request.RequestUri} error:{ex.Message}");
                return new T();
            }
            finally
            {
                // Disposing the request also disposes its content, including the multipart content
                // built by PostFile.
                request.Dispose();
            }
        }

        /// <summary>
        /// 对象的公共属性转为字段：null 跳过，布尔值为 true/false，集合按同名字段重复
        /// </summary>
        private static List<KeyValuePair<string, string>> GetFields(object pars)
        {
            var fields = new List<KeyValuePair<string, string>>();
            if (pars == null)
            {
                return fields;
            }
            foreach (var property in pars.GetType().GetProperties())
            {
                var value = property.GetValue(pars);
                // Strings are IEnumerable of char, so they are excluded here and sent whole; other
                // collections are spread into one field per element.
                var values = value is IEnumerable list && !(value is string) ? list.Cast<object>() : new[] { value };
                foreach (var item in values.Where(item => item != null))
                {
                    // Booleans are written in lowercase because Convert.ToString would give
                    // "True"; the invariant culture keeps 1.5 as "1.5" under any system locale.
                    var text = item is bool flag ? (flag ? "true" : "false") : Convert.ToString(item, CultureInfo.InvariantCulture);
                    fields.Add(new KeyValuePair<string, string>(property.Name, text));
                }
            }
            return fields;
        }
    }
}
