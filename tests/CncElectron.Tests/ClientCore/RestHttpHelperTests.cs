using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ClientCore;
using ClientCore.Http;
using Newtonsoft.Json;
using Xunit;

namespace CncElectron.Tests.ClientCore
{
    public class EchoResponse : BaseResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }

    /// <summary>
    /// A loopback listener that answers each request with what it received; "/denied" answers 401.
    /// </summary>
    [Collection("ClientCore state")]
    public class RestHttpHelperTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl;

        public RestHttpHelperTests()
        {
            baseUrl = $"http://127.0.0.1:{FreePort()}/";
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Task.Run(Serve);
            ProgramConstants.Headers = new Dictionary<string, string> { { "access_token", "10001" } };
        }

        public void Dispose()
        {
            ProgramConstants.Headers = null;
            listener.Close();
        }

        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var request = context.Request;
                var body = new StreamReader(request.InputStream).ReadToEnd();
                var echo = $"{request.HttpMethod} {request.Url.PathAndQuery} token={request.Headers["access_token"]} device={request.Headers["device_id"]} type={request.ContentType?.Split(';')[0]}\n{body}";
                context.Response.StatusCode = request.Url.AbsolutePath == "/denied" ? 401 : 200;
                var reply = request.Url.AbsolutePath == "/denied" ? "denied" : JsonConvert.SerializeObject(new { success = true, data = echo });
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        }

        [Fact]
        public void GetSendsQueryFieldsAndHeaders()
        {
            var helper = new RestHttpHelper<EchoResponse>();
            var response = helper.Get(baseUrl + "list", new { page = 2, key = "a b", asc = true, ids = new List<long> { 7, 8 }, none = (string)null }, true, new Dictionary<string, string> { { "device_id", "pc1" } });
            Assert.True(response.Success);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("GET /list?page=2&key=a%20b&asc=true&ids=7&ids=8 token=10001 device=pc1 type=", response.Data.Split('\n')[0]);

            Assert.StartsWith("GET /cancel token=10001 device= ", helper.Get(baseUrl + "cancel", new { }, false, new Dictionary<string, string> { { "device_id", "pc1" } }).Data);
            Assert.Equal(HttpStatusCode.OK, helper.Get(baseUrl + "health"));
        }

        [Fact]
        public void PostSendsFormFieldsJsonAndFiles()
        {
            var helper = new RestHttpHelper<EchoResponse>();
            Assert.Equal("POST /start token=10001 device= type=application/x-www-form-urlencoded\ntype=1&playerName=%E7%8E%A9%E5%AE%B6&ladder=false",
                helper.Post(baseUrl + "start", new { type = 1, playerName = "玩家", ladder = false }, false).Data);
            Assert.Equal("POST /join token=10001 device= type=application/json\n{\"roomNo\":\"12\"}", helper.Post(baseUrl + "join", "{\"roomNo\":\"12\"}", false).Data);

            var file = Path.GetTempFileName();
            File.WriteAllText(file, "stats data");
            var data = helper.PostFile(baseUrl + "upload", new List<UploadFile> { new UploadFile { Parameter = "datafile", FilePath = file } }, new { userId = 10001L, gameId = "g1" }, false).Data;
            File.Delete(file);
            Assert.StartsWith("POST /upload token=10001 device= type=multipart/form-data", data);
            Assert.Contains($"name=datafile; filename={Path.GetFileName(file)}", data.Replace("\"", ""));
            Assert.Contains("stats data", data);
            Assert.Contains("name=userId\r\n\r\n10001", data.Replace("\"", ""));
            Assert.Contains("name=gameId\r\n\r\ng1", data.Replace("\"", ""));
        }

        [Fact]
        public void FailuresComeBackUnsuccessfulWithTheirStatus()
        {
            var denied = new RestHttpHelper<EchoResponse>().Get(baseUrl + "denied", new { }, false);
            Assert.False(denied.Success);
            Assert.Equal(HttpStatusCode.Unauthorized, denied.StatusCode);

            var unreachable = $"http://127.0.0.1:{FreePort()}/";
            var response = new RestHttpHelper<EchoResponse>().Post(unreachable + "start", new { type = 1 }, false);
            Assert.False(response.Success);
            Assert.Equal((HttpStatusCode)0, response.StatusCode);
            Assert.Equal((HttpStatusCode)0, new RestHttpHelper<EchoResponse>().Get(unreachable + "health"));
            Assert.False(new RestHttpHelper<EchoResponse>().PostFile(unreachable + "upload", new List<UploadFile> { new UploadFile { Parameter = "datafile", FilePath = "/missing/file" } }, null, false).Success);
        }
    }
}
