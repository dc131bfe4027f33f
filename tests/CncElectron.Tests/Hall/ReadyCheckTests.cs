/*
 * Checks the hall's ready check. A client started on a newly laid-out game folder runs
 * Hall/GameTest, which pushes a READY_CHECK message to its main page and leaves flags that
 * Hall/GetReadyInfo reports. The second test tampers with the folder after a passing check. It
 * then expects the match start to be refused, the folder to be repaired in the background, and the
 * check to pass again. Each test builds its own game folder through NewGame, so tampering never
 * touches the shared fixture clients' files.
 */
using System.IO;
using ClientCore;
using CncElectron.Tests.Fixture;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CncElectron.Tests.Hall
{
    /// <summary>
    /// Tests in the "platform" collection share one PlatformFixture instance, and xUnit runs them
    /// one after another rather than in parallel.
    /// </summary>
    [Collection("platform")]
    public class ReadyCheckTests
    {
        private readonly PlatformFixture platform;

        public ReadyCheckTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        private static string NewGame()
        {
            // Each call creates a uniquely named temporary directory, so two tests never lay out
            // the game into the same folder.
            return Client.LayOutGame(Directory.CreateTempSubdirectory("cnc-game").FullName);
        }

        [Fact]
        public void GameTestRunsTheGameAndKeepsTheReadyFlags()
        {
            Client client = platform.StartClient(NewGame(), settings: "GameWindowMode=2");
            Page page = client.Main;

            client.Get("Hall/GameTest");
            // Blocks until the next READY_CHECK message arrives on the main page, so the flags
            // read below are already set.
            JToken result = page.Next(ChannelMsgType.READY_CHECK);
            Assert.True((bool)result["gameMd"] && (bool)result["hashStatus"]);
            // The plain run sets only the TS flag; aresReadyCheckStatus stays false until a run
            // with isAres=true.
            Assert.Equal(new JObject { ["gameReady"] = true, ["tsReadyCheckStatus"] = true, ["aresReadyCheckStatus"] = false }, client.Get("Hall/GetReadyInfo"));

            client.Get("Hall/GameTest?isAres=true");
            result = page.Next(ChannelMsgType.READY_CHECK);
            Assert.True((bool)result["gameMd"] && (bool)result["hashStatus"] && (bool)result["isAres"]);
            Assert.True((bool)client.Get("Hall/GetReadyInfo")["aresReadyCheckStatus"]);
            // The Ares run really launches the game, and the launch shows in the client log as
            // this argument string.
            Assert.Contains("-SPAWN -ARES -WIN", client.Log());

            // A client started with no game folder still answers the test request, but all three
            // flags stay false.
            Client none = platform.StartClient();
            none.Get("Hall/GameTest");
            Assert.Equal(new JObject { ["gameReady"] = false, ["tsReadyCheckStatus"] = false, ["aresReadyCheckStatus"] = false }, none.Get("Hall/GetReadyInfo"));
        }

        [Fact]
        public void PerformCheckRestoresChangedGameFilesAndMovesStrayOnes()
        {
            string game = NewGame();
            Client client = platform.StartClient(game);
            client.Login(1101, "Carol");
            client.Get("Hall/GameTest");
            // The first check has to pass before tampering, so the later refusal can only come
            // from the changes made below.
            client.Main.Next(ChannelMsgType.READY_CHECK);
            // The original content is kept to compare against once the repair has run.
            string extensions = Path.Combine(game, "extensions.dll"), original = File.ReadAllText(extensions);
            File.AppendAllText(extensions, "changed");
            File.WriteAllText(Path.Combine(game, "stray.exe"), "");

            // The start is refused while the folder fails the check; the repair runs on its own,
            // hence the polling with a 30-second limit.
            Assert.False((bool)client.Get("Hall/StartMatchIng")["success"]);
            Client.WaitUntil(() => File.Exists(extensions) && File.ReadAllText(extensions) == original && File.Exists(Path.Combine(game, "GameFileCopy", "stray.exe")), 30, "repair of the game folder");
            Assert.True(File.Exists(Path.Combine(game, "Spawn", "gamemd-spawn.dll")));
            // Once the repaired folder passes, the request gets as far as the platform, which
            // answers with a nonzero errorCode instead.
            Client.WaitUntil(() => (int)client.Get("Hall/StartMatchIng")["errorCode"] != 0, 30, "the repaired folder passing the check and reaching the platform");
        }
    }
}
