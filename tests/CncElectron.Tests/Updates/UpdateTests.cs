/*
 * Starts a client whose settings hold a chosen platform version and checks the update path that
 * follows. From 1.0.1 the client installs the package, hands over to an update tool and exits.
 * From 0.9.9 it goes through Electron's autoUpdater and downloads only when asked. From 1.0.9 the
 * update check reports version 1.0.2.
 */
using System.IO;
using ClientCore;
using CncElectron.Tests.Fixture;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CncElectron.Tests.Updates
{
    [Collection("platform")]
    public class UpdateTests
    {
        private readonly PlatformFixture platform;

        public UpdateTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        /// <summary>
        /// A client whose settings file holds the platform version it last installed.
        /// </summary>
        private Client StartClientAt(string version)
        {
            return platform.StartClient(settings: "PlatformVersion=" + version);
        }

        [Fact]
        public void IncrementalUpdateAtStartInstallsThePackageStartsTheToolAndExits()
        {
            Client client = StartClientAt("1.0.1");

            // The client must exit by itself; the update tool's arguments are then looked for in
            // the output.
            Client.WaitUntil(() => client.HasExited, 60, "the client exits for the update tool");
            client.WaitForOutput("ClientVersion=1.0.1");
            client.WaitForOutput("InstallPath=" + client.Folder);
            // Both the installed version file and the stored setting must now read 1.0.2.
            Assert.Contains("1.0.2", File.ReadAllText(Path.Combine(client.Folder, "version.txt")));
            Assert.Contains("PlatformVersion=1.0.2", File.ReadAllText(Path.Combine(client.Folder, "UserSettings.ini")));
        }

        [Fact]
        public void FullUpdateGoesThroughTheHostsUpdaterWhichDownloadsOnRequest()
        {
            Client client = StartClientAt("0.9.9");

            client.WaitForOutput("electron: autoUpdater checks for updates");
            // Status "1" asks the updater to download; the client must stay running afterwards.
            client.Main.Send(ChannelMsgType.CheckOrUpdate, new { status = "1" });
            client.WaitForOutput("electron: autoUpdater downloads the update");
            Assert.False(client.HasExited);
        }

        [Fact]
        public void StoredVersionNewerThanTheBuildIsCheckedAsTheBuildsVersion()
        {
            Client client = StartClientAt("1.0.9");
            Page modal = client.OpenPage("/Modal/UpdateCheck");
            client.Main.Send(ChannelMsgType.ShowLobby, new { window = "createroom", url = "/Modal/UpdateCheck", width = 420, height = 260 });
            client.WaitForOutput("/Modal/UpdateCheck");

            // Status "0" asks only for the check; the answer must name 1.0.2, not the stored
            // 1.0.9.
            modal.Send(ChannelMsgType.CheckOrUpdate, new { status = "0" });
            Assert.Equal(new JObject { ["version"] = "1.0.2", ["note"] = "", ["status"] = 0 }, modal.Next(ChannelMsgType.UpdateInfo));
        }
    }
}
