/*
 * Tests the login-side endpoints, mostly on the fixture's main client, whose login has already
 * happened. The first test checks what that login left behind: the user id saved in
 * UserSettings.ini, maps loaded and the game channel subscribed. The others cover renaming through
 * ModifyUserInfo, switching the platform environment and back, the OS report, and restoring the
 * repair tool.
 */
using System;
using System.IO;
using System.Linq;
using ClientCore;
using CncElectron.Tests.Fixture;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CncElectron.Tests.Lobby
{
    [Collection("platform")]
    public class LoginTests
    {
        private readonly PlatformFixture platform;

        public LoginTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        [Fact]
        public void LoginSuccessLoadsMapsJoinsLobbyAndSavesUserId()
        {
            Client main = platform.Main;
            Assert.Contains("UserId=1001", File.ReadAllText(Path.Combine(main.Folder, "UserSettings.ini")));
            Assert.Contains("LoadMaps maps:", main.Log());
            Assert.Contains("SubGameChannel", main.Log());

            // Posting LoginSuccess again with no body is refused instead of logging in a second
            // time.
            Assert.False((bool)main.Post("Login/LoginSuccess", null)["success"]);
        }

        [Fact]
        public void ModifyUserInfoRenamesThePlayerForLaterRequests()
        {
            // A fresh client with its own user id is used, so the rename never affects the shared
            // fixture players.
            Client client = platform.StartClient();
            client.Login(1601, "Frank");
            client.Main.Send(ChannelMsgType.ModifyUserInfo, new { nickName = "Franklin", avatar = "", customField = "" });
            // Waits for the client's output to show the reply, so the next request already sees
            // the new name.
            client.WaitForOutput("\"msgType\":9");

            // ApplyToAuthor echoes the playerName it sends to the platform, which proves the
            // stored nickname was replaced.
            JToken applied = client.Get("Hall/ApplyToAuthor?reason=maps&qq=1");
            Assert.Equal("Franklin", (string)applied["data"]["playerName"]);
        }

        [Fact]
        public void CheangeEnvRebuildsThePlatformAddresses()
        {
            Client main = platform.Main;
            try
            {
                // Switching to dev rebuilds the platform addresses, so the next platform call
                // fails against the test platform.
                main.GetResponse("Login/CheangeEnv?env=dev");
                Assert.False((bool)main.Get("Hall/GetGameRules?type=1")["success"]);
            }
            finally
            {
                // The finally block puts the shared main client back on prod even when an
                // assertion fails, so later tests are not left pointing at dev.
                main.GetResponse("Login/CheangeEnv?env=prod");
            }
            // Success after switching back shows the addresses are rebuilt in both directions, not
            // only the first time.
            Assert.True((bool)main.Get("Hall/GetGameRules?type=1")["success"]);
        }

        [Fact]
        public void GetOSAnswersItsThreeFieldsWithWhatWmiGives()
        {
            var os = (JObject)platform.Main.Get("Login/GetOS");
            // The answer has exactly these three fields in this order.
            Assert.Equal(new[] { "os", "cpu", "memory" }, os.Properties().Select(a => a.Name));
            // The os field is a string only on Windows; on other systems it comes back as another
            // token type.
            Assert.Equal(OperatingSystem.IsWindows(), os["os"].Type == JTokenType.String);
        }

        [Fact]
        public void RepairUnpacksTheRepairToolFromTheToolArchive()
        {
            Client main = platform.Main;
            string tool = Path.Combine(main.Folder, "Resources", "RepairTool.exe");
            // The tool is deleted first, so its presence afterwards can only come from Repair
            // unpacking it again.
            File.Delete(tool);
            main.GetResponse("Login/Repair");
            Assert.True(File.Exists(tool));
        }
    }
}
