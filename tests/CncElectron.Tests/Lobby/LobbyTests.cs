using System;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using ClientCore;
using CncElectron.Tests.Fixture;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CncElectron.Tests.Lobby
{
    [Collection("platform")]
    public class LobbyTests
    {
        private readonly PlatformFixture platform;

        public LobbyTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        /// <summary>
        /// What GameApiComponent.SendChat posts, as the given user.
        /// </summary>
        private void SendChat(long userId, string channelName, string msg)
        {
            using (var http = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, platform.PlatformUrl + "battlecenter/redwar/room/v1/send-chat")
                {
                    Content = new StringContent(JsonConvert.SerializeObject(new { inRoom = false, channelName, msg, atMe = false, sender = "Bob", noticeType = 1 }), Encoding.UTF8, "application/json")
                };
                request.Headers.Add("access_token", userId.ToString());
                http.Send(request).EnsureSuccessStatusCode();
            }
        }

        [Fact]
        public void LobbyChatOnTheMainChannelReachesTheRenderer()
        {
            Client main = platform.Main;
            string text = "hello " + Guid.NewGuid();
            SendChat(platform.Second.UserId, "#cncnet-yr-games", "wrong channel " + text);
            SendChat(platform.Second.UserId, "#cncnet-yr", text);

            JToken chat = main.Main.Next(ChannelMsgType.lobby_chat_message, a => (string)a["msg"] == text);
            Assert.Equal(1002, (long)chat["userId"]);
            Assert.Equal("Bob", (string)chat["userName"]);
            Assert.False(main.Main.Has(ChannelMsgType.lobby_chat_message, a => (string)a["msg"] == "wrong channel " + text));
        }

        [Fact]
        public void ActiveStatusChangeLeavesAndRejoinsTheLobbyChannels()
        {
            Client main = platform.Main;
            using (Page page = main.OpenPage("/Login/index"))
            {
                page.Send(ChannelMsgType.ActiveStatusChange, new { status = false });
                Client.WaitUntil(() => main.Log().Contains("LeaveGameChannel"), 10, "the channels left");
                Assert.Equal("正在连接服务器请稍后再试", (string)main.Get("Hall/JoinGame?gameRoomNo=1")["errorMsg"]);

                page.Send(ChannelMsgType.ActiveStatusChange, new { status = true });
                page.Next(ChannelMsgType.LOADING_PROCESS, a => (int)a == 2);

                page.Send(ChannelMsgType.ActiveStatusChange, new { status = true });
                Client.WaitUntil(() => main.Log().Contains("ActiveStatusChange JoinGameChannelSuccess"), 10, "an active client staying in its channels");
            }
        }

        [Fact]
        public void NetworkInfoComesEveryFiveSecondsAndOnlineCountIsLogged()
        {
            Client main = platform.Main;
            using (Page page = main.OpenPage("/Login/index"))
            {
                page.Next(ChannelMsgType.UpdateNetworkInfo, null, 10);
                DateTime first = DateTime.Now;
                JToken info = page.Next(ChannelMsgType.UpdateNetworkInfo, null, 10);
                Assert.InRange((DateTime.Now - first).TotalSeconds, 4, 6.5);
                Assert.Equal(2, (int)info["wsStatus"]);
                Assert.True(int.Parse((string)info["serverStatus"]) >= 0);
                Assert.True((int)info["tunnelPing"] >= 0 || (string)info["tunnelPkLose"] == "100");
            }
            Client.WaitUntil(() => Regex.IsMatch(main.Log(), "游戏人数：[1-9]"), 40, "the online count");
        }
    }
}
