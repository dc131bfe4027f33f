/*
 * Exercises the game-settings endpoints on one client that every test in the class shares; the
 * first constructor call starts it and logs it in once. The tests change that client's options and
 * game path without restoring them, so each test asserts only what it set itself. The path test
 * also leaves the room it creates, so the shared client ends outside any room.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClientCore;
using CncElectron.Tests.Fixture;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CncElectron.Tests.Settings
{
    /// <summary>
    /// The settings jobs on a client of their own (a changed game path reloads its lobby): the game's options, its path and the
    /// search for the game.
    /// </summary>
    [Collection("platform")]
    public class SettingsTests
    {
        private static readonly object locker = new object();
        /// <summary>
        /// Static because xUnit builds a new instance for every test; the lock in the constructor
        /// lets only the first instance start the client.
        /// </summary>
        private static Client client;
        private static string game;

        public SettingsTests(PlatformFixture platform)
        {
            lock (locker)
            {
                if (client == null)
                {
                    game = NewGame();
                    client = platform.StartClient(game);
                    client.Login(1301, "Dana");
                }
            }
        }

        [Fact]
        public void SetGameSettingsStoresTheOptionsAndRefusesBadOnes()
        {
            // A call with no options returns 1001, a screen size of 2560x1440 returns 1002, and a
            // path to a fresh empty folder with no game laid out returns 1003.
            Assert.Equal(1001, (int)client.Get("Modal/SetGameSettings")["errorCode"]);
            Assert.Equal(1002, (int)client.Get("Modal/SetGameSettings?gameScreen=2560x1440")["errorCode"]);
            Assert.Equal(1003, (int)client.Get("Modal/SetGameSettings?gamePath=" + Directory.CreateTempSubdirectory().FullName)["errorCode"]);

            Assert.True((bool)client.Get("Modal/SetGameSettings?gameScreen=1280x720&windowMode=2&skipScoreScreen=true&clicktorOpen=true&clickCounts=8&singleCpu=false")["success"]);
            Assert.True((bool)client.Get("Modal/SetVolume?soundVolume=0.3&voiceVolume=0.4&scoreVolume=1")["success"]);
            JToken settings = client.Get("Modal/GetGameSettings");
            // windowMode=2 is read back as windowModel "WINDOWED"; the tuple compares all six
            // values in one assertion.
            Assert.Equal(("1280x720", "WINDOWED", true, true, 8, false), ((string)settings["gameScreen"], (string)settings["windowModel"], (bool)settings["skipScoreScreen"], (bool)settings["clicktorOpen"], (int)settings["clickCounts"], (bool)settings["singleCpu"]));
            Assert.Equal((0.3, 0.4, 1.0), ((double)settings["soundVolume"], (double)settings["voiceVolume"], (double)settings["scoreVolume"]));
            // The chosen width also reaches RA2MD.ini in the game folder.
            Assert.Contains("ScreenWidth=1280", File.ReadAllText(Path.Combine((string)settings["gamePath"], "RA2MD.ini")));

            Assert.True((bool)client.Get("Modal/SetGameSettings?gameScreen=1280x720&windowMode=0")["success"]);
            // windowMode=0 reads back as "WIDESCREEN".
            Assert.Equal("WIDESCREEN", (string)client.Get("Modal/GetGameSettings")["windowModel"]);
        }

        [Fact]
        public void ChangedGamePathReloadsTheMapsAndClearsTheReadyFlagsOutsideRooms()
        {
            string other = NewGame(), map = Path.Combine(other, "Maps", "Custom", "own.map");
            Directory.CreateDirectory(Path.GetDirectoryName(map));
            // A minimal Battle map placed under Maps/Custom of the new folder, so the reloaded map
            // list can be checked for it.
            File.WriteAllText(map, "[Basic]\r\nName=Own\r\nGameMode=Battle\r\n\r\n[Map]\r\nSize=0,0,40,40\r\nLocalSize=2,4,36,32\r\n\r\n[Waypoints]\r\n0=8008\r\n1=32032\r\n");
            // Sets a ready flag first, so the path change below can be seen clearing it.
            ReadyCheck();
            string from = (string)client.Get("Modal/GetGameSettings")["gamePath"];

            Assert.True((bool)client.Get("Modal/SetGameSettings?gamePath=" + other)["success"]);
            Assert.False((bool)client.Get("Hall/GetReadyInfo")["tsReadyCheckStatus"]);
            client.Main.Next(ChannelMsgType.LOADING_PROCESS, info => (int)info == 3, 60);
            // LOADING_PROCESS 3 and then 2 are awaited in that order; the map query below runs
            // only after the reload has reported both.
            client.Main.Next(ChannelMsgType.LOADING_PROCESS, info => (int)info == 2, 60);
            // Single fails unless exactly one Battle map comes back, so the list must hold only
            // the map from the new folder.
            JToken own = client.Get("Modal/GetMaps?page=1&limit=10&model=Battle").Single();
            Assert.Equal(map, (string)own["completeFilePath"]);

            ReadyCheck();
            Page room = client.OpenPage("/Details/Index");
            client.Main.Send(ChannelMsgType.ShowLobby, new { window = "createroom", url = "/Details/Index", width = 1200, height = 800 });
            // Gives the create-room window time to open before the CreatRoom message is sent.
            Thread.Sleep(500);
            client.Main.Send(ChannelMsgType.CreatRoom, new { gameRoomName = "settings", maxPlayers = 2, mapName = "Own", mapSha1 = own["shA1"], model = "Battle" });
            room.Next(ChannelMsgType.join_result);
            try
            {
                // Inside a room the path change is refused with 1004, and the stored path stays on
                // the new folder.
                Assert.Equal(1004, (int)client.Get("Modal/SetGameSettings?gamePath=" + from)["errorCode"]);
                Assert.Equal(other, (string)client.Get("Modal/GetGameSettings")["gamePath"]);
            }
            finally
            {
                // Runs even when an assertion fails, so the shared client is not left in the room
                // for the other tests.
                client.Main.Send(ChannelMsgType.LeaveRoom, new { });
            }
        }

        [Fact]
        public void FindGamePathAnswersTheSettingWindowAndStops()
        {
            // Lays out one more game folder on disk. Its path is not kept, and the search result
            // below is only checked to be an existing gamemd.exe.
            NewGame();
            client.Main.Send(ChannelMsgType.ShowLobby, new { window = "settingmodal", url = "/Modal/Setting", width = 800, height = 600 });
            Page setting = client.OpenPage("/Modal/Setting");

            client.WaitForOutput("/Modal/Setting");

            setting.Send(ChannelMsgType.FindGamePath, new { status = true });
            // A search started with status true must answer with exactly one path; Single fails on
            // zero or several.
            string found = (string)setting.Next(ChannelMsgType.FindGamePath, null, 120).Single();
            Assert.True(Path.GetFileName(found) == "gamemd.exe" && File.Exists(found));
            setting.Send(ChannelMsgType.FindGamePath, new { status = true });
            // A second search is started and stopped at once; the answer after the stop must be
            // empty.
            setting.Send(ChannelMsgType.FindGamePath, new { status = false });
            Assert.Empty(setting.Next(ChannelMsgType.FindGamePath, null, 60));
        }

        private static void ReadyCheck()
        {
            client.Get("Hall/GameTest");
            // Hall/GameTest must lead to a READY_CHECK message on the main channel, awaited with a
            // limit of 60.
            client.Main.Next(ChannelMsgType.READY_CHECK, null, 60);
        }

        private static string NewGame()
        {
            return Client.LayOutGame(Directory.CreateTempSubdirectory("cnc-game").FullName);
        }
    }
}
