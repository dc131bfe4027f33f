/*
 * Drives the replay flow through the client's main channel. Replay builds download requests that
 * point at a replay zip on the test platform, and the client answers with web notices, plays the
 * replay back and then deletes the files it laid down. A second test uses a client of its own with
 * a prewritten spawn.ini to check that a server replay writes the tunnel settings into it.
 */
using System.IO;
using ClientCore;
using ClientCore.FileUtils;
using CncElectron.Tests.Fixture;
using Xunit;

namespace CncElectron.Tests.Replays
{
    [Collection("platform")]
    public class ReplayTests
    {
        private readonly PlatformFixture platform;

        public ReplayTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        private object Replay(string gameId, string date = "20240101")
        {
            // Anonymous object sent as the DownloadFile payload; the zip path is joined onto the
            // platform's URL, and date defaults to 20240101, the date the successful requests
            // below use.
            return new { sign = "replay", downLoadPath = platform.PlatformUrl + $"replay/{gameId}.zip", date };
        }

        [Fact]
        public void DownloadedReplayIsPlayedBackLocallyAndRemovedAfterAMissingGameBinThenAFailedCheckAnswersItsMessage()
        {
            Client client = platform.Main;
            string game = (string)client.Get("Modal/GetGameSettings")["gamePath"];
            client.Main.Send(ChannelMsgType.DownloadFile, Replay("900001", "20240102"));
            // The same game asked for with date 20240102 must be answered by the download-failure
            // notice (data download failed, please retry).
            client.Main.Next(ChannelMsgType.SendWebNotice, a => (string)a["msg"] == "数据下载失败,请重试");

            client.Main.Send(ChannelMsgType.DownloadFile, Replay("900001"));
            // Sent twice in a row so that one of the two requests meets a replay already being
            // handled and draws the processing notice awaited next.
            client.Main.Send(ChannelMsgType.DownloadFile, Replay("900001"));
            client.Main.Next(ChannelMsgType.SendWebNotice, a => (string)a["msg"] == "回放处理中");
            client.WaitForOutput("replayed packets: 10");
            // Both the spawn.ini in the game folder and 900001.bin under UserFiles must be gone
            // before the limit runs out, so playback must end with the client removing them.
            Client.WaitUntil(() => !File.Exists(Path.Combine(game, "spawn.ini")) && !File.Exists(Path.Combine(client.Folder, "UserFiles", "900001.bin")), 30, "replay files removed");

            client.Main.Send(ChannelMsgType.DownloadFile, Replay("900002"));
            // An unknown game id gets the not-found-or-expired notice instead of a download.
            client.Main.Next(ChannelMsgType.SendWebNotice, a => (string)a["msg"] == "回放不存在或已过期");
        }

        /// <summary>
        /// A client of its own: the spawn.ini written here stays in its own game folder, apart from the shared players' games.
        /// </summary>
        [Fact]
        public void ServerReplayPointsSpawnIniAtTheAssignedServerAndStartsTheGame()
        {
            string game = Client.LayOutGame(Directory.CreateTempSubdirectory("cnc-game").FullName);
            Client client = platform.StartClient(game);
            client.Login(1402, "Erin");
            string spawn = Path.Combine(game, "spawn.ini");
            // Written beforehand with no Tunnel section, so the Tunnel keys checked below can only
            // come from the replay.
            File.WriteAllText(spawn, "[Settings]\nName=Erin\n\n[Other1]\nName=Bob\nPort=2\n");

            client.Main.Send(ChannelMsgType.GameReplay, new { name = "900001" });
            client.WaitForOutput("replayed packets: 10");
            var ini = new IniFile(spawn);
            Assert.Equal("127.0.0.1", ini.GetStringValue("Tunnel", "Ip", ""));
            Assert.Equal(50100, ini.GetIntValue("Tunnel", "Port", 0));
            // Only checks that some Settings port was written, since the test does not fix its
            // value.
            Assert.NotEqual(0, ini.GetIntValue("Settings", "Port", 0));
        }
    }
}
