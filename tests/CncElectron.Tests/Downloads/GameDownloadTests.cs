using System;
using System.IO;
using ClientCore;
using CncElectron.Tests.Fixture;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CncElectron.Tests.Downloads
{
    [Collection("platform")]
    public class GameDownloadTests
    {
        private readonly PlatformFixture platform;

        public GameDownloadTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        [Fact]
        public void GameArchiveIsDownloadedUnpackedAndItsGameSentAfterAMissingAndACorruptOne()
        {
            Client client = platform.StartClient();
            // The game is saved three folders above the client folder, so yr.zip and the unpacked
            // yr folder are looked for there.
            string top = Path.GetFullPath(Path.Combine(client.Folder, "../../.."));
            Page modal = client.OpenPage("/Modal/Setting");
            client.Main.Send(ChannelMsgType.ShowLobby, new { window = "settingmodal", url = "/Modal/Setting", width = 800, height = 600 });
            client.WaitForOutput("/Modal/Setting");

            string archive = Path.Combine(Path.GetTempPath(), $"PlatformServer-{platform.PlatformPort}", "game", "yr20211001.zip");
            File.Move(archive, archive + ".away");
            try
            {
                modal.Send(ChannelMsgType.DownloadFile, new { sign = "game" });
                modal.Next(ChannelMsgType.SendDownloadInfo, a => (string)a["nowPercentage"] == "-1");
            }
            finally
            {
                // Restored in finally so a failed wait doesn't leave the server without its
                // archive for the later steps and tests.
                File.Move(archive + ".away", archive);
            }

            File.Move(archive, archive + ".away");
            File.WriteAllText(archive, "not a zip archive");
            try
            {
                modal.Send(ChannelMsgType.DownloadFile, new { sign = "game" });
                modal.Next(ChannelMsgType.SendDownloadInfo, a => (string)a["sign"] == "game" && (string)a["nowPercentage"] == "100");
                modal.Next(ChannelMsgType.SendDownloadInfo, a => (string)a["nowPercentage"] == "-1");
                Assert.False(modal.Has(ChannelMsgType.SendDownloadInfo, a => (string)a["nowPercentage"] == "101"));
                // A download that fails to unpack is left on disk as yr.zip.
                Assert.True(File.Exists(Path.Combine(top, "yr.zip")));
            }
            finally
            {
                // Overwrite is true because the fake archive still sits at the path.
                File.Move(archive + ".away", archive, true);
            }

            modal.Send(ChannelMsgType.DownloadFile, new { sign = "game" });
            JToken received = modal.Next(ChannelMsgType.SendDownloadInfo, a => (string)a["sign"] == "game" && (string)a["nowPercentage"] == "100");
            // The bytes received must equal the served archive's size, so the whole file arrived.
            Assert.Equal(new FileInfo(archive).Length, (long)received["nowReceiveNum"]);
            modal.Next(ChannelMsgType.SendDownloadInfo, a => (string)a["sign"] == "game-zip" && (string)a["nowPercentage"] == "100");
            JToken done = modal.Next(ChannelMsgType.SendDownloadInfo, a => (string)a["nowPercentage"] == "101");
            Assert.Equal(Path.Combine(top, "yr", "gamemd.exe"), (string)done["savePath"]);
            Assert.True(File.Exists((string)done["savePath"]));
            Assert.False(File.Exists(Path.Combine(top, "yr.zip")));
        }
    }
}
