/*
 * Exercises lobby channel behaviour with the fixture's two logged-in clients. Chat sent from the
 * second client's hall page must reach the main client's page. Switching active status off and on
 * must leave and rejoin the game channels, and the network-status push must arrive about every
 * five seconds. Results are read both from messages pushed to pages and from the text of the
 * client log.
 */
using System;
using System.Text.RegularExpressions;
using ClientCore;
using CncElectron.Tests.Fixture;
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

        [Fact]
        public void LobbyChatFromTheHallReachesTheOthersHall()
        {
            Client main = platform.Main;
            // The GUID makes the text unique, so the receiver can pick out this message among any
            // other chat on the shared platform.
            string text = "hello " + Guid.NewGuid();
            // The page is disposed at the end of the block, so the second client does not keep an
            // extra hall page open for later tests.
            using (Page hall = platform.Second.OpenPage("/Hall/Index"))
            {
                hall.Send(ChannelMsgType.SendChat, new { msg = text, noticeType = 0 });
                JToken chat = main.Main.Next(ChannelMsgType.lobby_chat_message, a => (string)a["msg"] == text);
                // The sender's id and name come from the second client's login; the sent body
                // carries only msg and noticeType.
                Assert.Equal(1002, (long)chat["userId"]);
                Assert.Equal("Bob", (string)chat["userName"]);
            }
        }

        [Fact]
        public void ActiveStatusChangeLeavesAndRejoinsTheLobbyChannels()
        {
            Client main = platform.Main;
            using (Page page = main.OpenPage("/Login/index"))
            {
                // Going inactive leaves the game channels. Until the client rejoins, JoinGame is
                // refused with the message asking the user to try again later.
                page.Send(ChannelMsgType.ActiveStatusChange, new { status = false });
                Client.WaitUntil(() => main.Log().Contains("LeaveGameChannel"), 10, "the channels left");
                Assert.Equal("正在连接服务器请稍后再试", (string)main.Get("Hall/JoinGame?gameRoomNo=1")["errorMsg"]);

                page.Send(ChannelMsgType.ActiveStatusChange, new { status = true });
                // Going active again after leaving reloads the client, which shows as a
                // LOADING_PROCESS message with value 2.
                page.Next(ChannelMsgType.LOADING_PROCESS, a => (int)a == 2);

                // Sending active a second time while already active keeps the channels and logs
                // JoinGameChannelSuccess instead of reloading.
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
                // The first push only marks a starting point; the interval is measured to the next
                // one. The 4 to 6.5 second bounds allow for delays around the five-second period.
                page.Next(ChannelMsgType.UpdateNetworkInfo, null, 10);
                DateTime first = DateTime.Now;
                JToken info = page.Next(ChannelMsgType.UpdateNetworkInfo, null, 10);
                Assert.InRange((DateTime.Now - first).TotalSeconds, 4, 6.5);
                Assert.Equal(2, (int)info["wsStatus"]);
                Assert.True(int.Parse((string)info["serverStatus"]) >= 0);
                // A tunnel ping below zero is accepted only when packet loss reads "100", meaning
                // no tunnel answered.
                Assert.True((int)info["tunnelPing"] >= 0 || (string)info["tunnelPkLose"] == "100");
            }
            // The online count is logged only after a while, hence the 40-second limit; the
            // pattern requires a count of at least one.
            Client.WaitUntil(() => Regex.IsMatch(main.Log(), "游戏人数：[1-9]"), 40, "the online count");
        }
    }
}
