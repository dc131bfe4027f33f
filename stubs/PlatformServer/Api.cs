// Stand-in for the platform's servers: the request and reply plumbing every address goes through.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    /// <summary>
    /// One request: its caller (the user id in access_token), its fields (query, then a JSON or form body) and its files.
    /// </summary>
    public class Call
    {
        public long UserId { get; set; }

        public JObject Fields { get; set; }

        public HttpContext Context { get; set; }

        public string Str(string name)
        {
            JToken token = Fields[name];
            return token == null || token.Type == JTokenType.Null ? null : token.ToString();
        }

        public int Int(string name, int defaultValue = 0)
        {
            return int.TryParse(Str(name), out int value) ? value : defaultValue;
        }

        public long Long(string name, long defaultValue = 0)
        {
            return long.TryParse(Str(name), out long value) ? value : defaultValue;
        }

        public bool Bool(string name)
        {
            string value = Str(name);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public List<long> Longs(string name)
        {
            IEnumerable<string> values = Fields[name] is JArray array ? array.Select(a => a.ToString()) : (Str(name) ?? "").Split(',');
            return values.Where(a => long.TryParse(a, out _)).Select(long.Parse).ToList();
        }

        public IFormFile File(string name)
        {
            return Context.Request.HasFormContentType ? Context.Request.Form.Files.GetFile(name) : null;
        }

        /// <summary>
        /// This server's address as the caller reached it, e.g. "http://127.0.0.1:5100/".
        /// </summary>
        public string BaseUrl => $"http://{Context.Request.Host}/";
    }

    /// <summary>
    /// The reply envelope that the client's ApiResponse reads.
    /// </summary>
    public class Reply
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }

        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        [JsonProperty("errorMsg")]
        public string ErrorMsg { get; set; }

        public static Reply Ok(object data = null)
        {
            return new Reply { Success = true, Data = data };
        }

        public static Reply Fail(int errorCode, string errorMsg)
        {
            return new Reply { ErrorCode = errorCode, ErrorMsg = errorMsg };
        }
    }

    /// <summary>
    /// Maps an address to a handler: the caller is checked (401 without a numeric access_token, unless the address is open),
    /// the fields read, the reply written as JSON.
    /// </summary>
    public static class Api
    {
        public static void Get(IEndpointRouteBuilder app, string path, Func<Call, Reply> handler, bool open = false)
        {
            app.MapGet(path, (RequestDelegate)(context => Handle(context, handler, open)));
        }

        public static void Post(IEndpointRouteBuilder app, string path, Func<Call, Reply> handler, bool open = false)
        {
            app.MapPost(path, (RequestDelegate)(context => Handle(context, handler, open)));
        }

        private static async Task Handle(HttpContext context, Func<Call, Reply> handler, bool open)
        {
            long userId = 0;
            if (!open && !long.TryParse(context.Request.Headers["access_token"], out userId))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await Write(context, Reply.Fail(401, "未登录或登录已过期"));
                return;
            }
            var call = new Call { UserId = userId, Context = context, Fields = await ReadFields(context.Request) };
            Reply reply;
            try
            {
                reply = handler(call);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{context.Request.Path} error: {ex}");
                reply = Reply.Fail(500, ex.Message);
            }
            await Write(context, reply);
        }

        private static async Task<JObject> ReadFields(HttpRequest request)
        {
            var fields = new JObject();
            foreach (var field in request.Query)
            {
                fields[field.Key] = field.Value.Count > 1 ? new JArray(field.Value.ToArray()) : field.Value.ToString();
            }
            if (request.HasJsonContentType())
            {
                string text = await new StreamReader(request.Body).ReadToEndAsync();
                if (!string.IsNullOrWhiteSpace(text) && JToken.Parse(text) is JObject body)
                {
                    fields.Merge(body);
                }
            }
            else if (request.HasFormContentType)
            {
                foreach (var field in await request.ReadFormAsync())
                {
                    fields[field.Key] = field.Value.Count > 1 ? new JArray(field.Value.ToArray()) : field.Value.ToString();
                }
            }
            return fields;
        }

        private static Task Write(HttpContext context, Reply reply)
        {
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync(JsonConvert.SerializeObject(reply));
        }

        /// <summary>
        /// One page of a list, in the paging shape of MapListDTO and PageRoomInfo; pages count from 1.
        /// </summary>
        public static object Page<T>(List<T> items, int page, int limit, Func<T, object> select)
        {
            page = Math.Max(page, 1);
            limit = limit < 1 ? 10 : limit;
            return new
            {
                total = items.Count,
                pages = (items.Count + limit - 1) / limit,
                page,
                limit,
                list = items.Skip((page - 1) * limit).Take(limit).Select(select).ToList()
            };
        }
    }
}
