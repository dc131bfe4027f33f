/*
 * Runs room scenarios with two logged-in clients that the platform fixture shares between tests.
 * Each test opens a room window page, creates a room, drives it through page messages and HTTP Get
 * calls, and waits for the pushed messages the other client must receive. Because the clients
 * outlive each test, the constructor makes sure both passed the ready check and have Twin Rivers
 * downloaded, and every test leaves the room in finally so the next one starts outside any room.
 * Helpers read the clients' Output lines to see room windows appear and get destroyed, and read
 * spawn.ini under the game path to see which game started.
 */
using System;
using System.IO;
using System.Linq;
using ClientCore;
using CncElectron.Tests.Fixture;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CncElectron.Tests.GameRoom
{
    /// <summary>
    /// The game room with two players (Alice hosting, Bob joining) against the platform stand-in.
    /// </summary>
    [Collection("platform")]
    public class GameRoomTests
    {
        private readonly PlatformFixture platform;
        /// <summary>
        /// Taken from the fixture, so any room state left behind carries into other tests.
        /// </summary>
        private readonly Client alice, bob;

        public GameRoomTests(PlatformFixture platform)
        {
            this.platform = platform;
            alice = platform.Main;
            bob = platform.Second;
            foreach (Client client in new[] { alice, bob })
            {
                // The ready check runs only when the hall reports it hasn't passed yet; GameTest
                // starts it and READY_CHECK arrives on the main page within 60 seconds.
                if (!(bool)client.Get("Hall/GetReadyInfo")["tsReadyCheckStatus"])
                {
                    client.Get("Hall/GameTest");
                    client.Main.Next(ChannelMsgType.READY_CHECK, null, 60);
                }
                HaveMap(client, "Twin Rivers");
            }
        }

        [Fact]
        public void CreatedRoomIsListedAndPushedToOthers()
        {
            Page room = RoomWindow(alice);
            string roomNo = Create(alice, room, "", 2);
            try
            {
                Assert.Equal(new[] { "Alice" }, alice.Get("Details/GetMatchingRoomInfo")["data"]["players"].Select(a => (string)a["name"]));
                Assert.Contains(bob.Get("Hall/GetGameRoomInfoList?page=1&limit=50&version=0&pas=false")["data"]["list"], a => (string)a["roomNo"] == roomNo);
                bob.Main.Next(ChannelMsgType.push_room, a => (string)a["roomNo"] == roomNo && (int)a["userNum"] == 1, 60);
                // Creating the room recorded its map as the last used map.
                Assert.Equal((string)Twin(alice)["mapSha1"], (string)alice.Get("Modal/GetLastUseMap")["data"]["mapSha1"]);

                // A second create while already in a room is refused with a notice saying a room
                // was already created, rather than making a second room.
                alice.Main.Send(ChannelMsgType.CreatRoom, new { gameRoomName = "again", maxPlayers = 2, mapSha1 = Twin(alice)["mapSha1"], model = "Battle" });
                alice.Main.Next(ChannelMsgType.SendWebNotice, a => (string)a["msg"] == "您已经创建房间");
            }
            finally
            {
                // Leaving in finally keeps Alice out of any room for the other tests, which share
                // her client.
                Leave(alice);
            }
        }

        [Fact]
        public void FindByNumberAnswersTheRoomOrItsMessage()
        {
            Page room = RoomWindow(alice);
            string roomNo = Create(alice, room, "", 2);
            try
            {
                JToken found = bob.Get("Hall/GetRoomDetail?roomNo=" + roomNo)["data"];
                Assert.Equal((roomNo, "Alice"), ((string)found["roomNo"], (string)found["players"].Single()["name"]));
                // An unknown number answers an error message saying the room doesn't exist,
                // instead of data; room 1 is expected not to exist.
                Assert.Equal("当前房间号不存在", (string)bob.Get("Hall/GetRoomDetail?roomNo=1")["errorMsg"]);
            }
            finally
            {
                Leave(alice);
            }
        }

        [Fact]
        public void JoinByNumberChecksPasswordAndRoom()
        {
            bob.Get("Hall/GetGameRoomInfoList?page=1&limit=10&version=0&pas=true");
            Page aliceRoom = RoomWindow(alice);
            string roomNo = Create(alice, aliceRoom, "pw", 2);
            try
            {
                bob.Main.Next(ChannelMsgType.push_room, a => (string)a["roomNo"] == roomNo && (bool)a["isHavePas"], 60);
                // A wrong password answers a wrong-password error and the right one none; the join
                // then arrives as a join_result push and Alice's list grows to two.
                Assert.Equal("房间密码错误", (string)Join(bob, roomNo, "bad")["errorMsg"]);
                Assert.Null((string)Join(bob, roomNo, "pw")["errorMsg"]);
                bob.Main.Next(ChannelMsgType.join_result, a => (string)a["roomNo"] == roomNo);
                aliceRoom.Next(ChannelMsgType.UpdatePlayerList, a => a["players"].Count() == 2);
                JToken joined = bob.Get("Details/GetMatchingRoomInfo")["data"];
                Assert.Equal(roomNo, (string)joined["roomNo"]);
                Assert.Equal(new[] { "Alice", "Bob" }, joined["players"].Select(a => (string)a["name"]));
            }
            finally
            {
                Leave(bob, alice);
            }
        }

        [Fact]
        public void OutdatedClientIsRefusedBeforeItJoins()
        {
            // A third client in its own temporary game folder, logged in as version 0.9.0, which
            // the platform refuses as outdated.
            Client cid = platform.StartClient(Client.LayOutGame(Directory.CreateTempSubdirectory("cnc-game").FullName));
            cid.Login(1003, "Cid", "0.9.0");
            cid.Get("Hall/GameTest");
            cid.Main.Next(ChannelMsgType.READY_CHECK, null, 60);
            string roomNo = Create(alice, RoomWindow(alice), "", 2);
            try
            {
                Assert.Equal("发现平台新版本，请更新!", (string)Join(cid, roomNo, "")["errorMsg"]);
                // The room still lists only Alice, so the refused client was never added.
                Assert.Equal(new[] { "Alice" }, cid.Get("Hall/GetRoomDetail?roomNo=" + roomNo)["data"]["players"].Select(a => (string)a["name"]));
            }
            finally
            {
                Leave(alice);
            }
        }

        [Fact]
        public void FullRoomIsRefused()
        {
            Page aliceRoom = RoomWindow(alice);
            string roomNo = Create(alice, aliceRoom, "", 2);
            try
            {
                // userId 0 with AddAi adds an AI, filling the two-seat room.
                aliceRoom.Send(ChannelMsgType.SavePlayer, new { userId = 0, sideId = 1, colorId = 2, teamId = -1, startingLocation = -1, aiLevel = 1, hostOperation = HostOperation.AddAi });
                aliceRoom.Next(ChannelMsgType.UpdatePlayerList, a => a["players"].Count() == 2);
                // Waits for the push showing two users so that Bob's join is tried against a room
                // known to be full.
                bob.Main.Next(ChannelMsgType.push_room, a => (string)a["roomNo"] == roomNo && (int)a["userNum"] == 2);
                Assert.Equal("player_count_exceeds_limit", (string)Join(bob, roomNo, "")["errorMsg"]);
            }
            finally
            {
                Leave(alice);
            }
        }

        [Fact]
        public void QuickJoinEntersAnOpenRoom()
        {
            // Cancelling any quick join left from before must succeed first.
            Assert.True((bool)bob.Get("Hall/CancelQuickJoin")["success"]);
            Page aliceRoom = RoomWindow(alice);
            string roomNo = Create(alice, aliceRoom, "", 2);
            try
            {
                // A version 0 quick join puts Bob into Alice's open room.
                bob.Main.Send(ChannelMsgType.QuickJoinGame, new { version = 0, window = "createroom", url = "/Details/Index", width = 1200, height = 800 });
                bob.Main.Next(ChannelMsgType.join_result, a => (string)a["roomNo"] == roomNo);
                aliceRoom.Next(ChannelMsgType.UpdatePlayerList, a => a["players"].Any(p => (string)p["name"] == "Bob"));
            }
            finally
            {
                Leave(bob, alice);
            }
            // Run again with version 1 after both left, the quick join answers on the main page
            // with Status 1 instead of a join.
            bob.Main.Send(ChannelMsgType.QuickJoinGame, new { version = 1, window = "createroom", url = "/Details/Index" });
            Assert.Equal(1, (int)bob.Main.Next(ChannelMsgType.QuickJoinGame)["Status"]);
        }

        [Fact]
        public void MatchmakingOpensTheMatchedRoomAndStartsItsGame()
        {
            HaveMap(alice, "Desert Duel");
            HaveMap(bob, "Desert Duel");
            // A start followed by a cancel must both succeed before the real matching begins.
            Assert.True((bool)Matching(alice, MatchIngOperateEnum.START)["success"]);
            Assert.True((bool)Matching(alice, MatchIngOperateEnum.CANCEL)["success"]);
            Matching(alice, MatchIngOperateEnum.START);
            Matching(bob, MatchIngOperateEnum.START);
            // Once a match is made, Bob denying it sends Alice OtherLeave, ending that match.
            bob.Main.Next(ChannelMsgType.matching_result, a => (int)a["type"] == (int)MatchIngEvent.CreateMatch);
            Assert.True((bool)Matching(bob, MatchIngOperateEnum.DENIED)["success"]);
            alice.Main.Next(ChannelMsgType.matching_result, a => (int)a["type"] == (int)MatchIngEvent.OtherLeave);

            // Game ids from spawn.ini before the match; a new id on both clients shows that a new
            // game started.
            string[] lastGames = new[] { alice, bob }.Select(GameId).ToArray();
            Matching(alice, MatchIngOperateEnum.START);
            Matching(bob, MatchIngOperateEnum.START);
            try
            {
                // Output counts taken before accepting, so window checks look only at lines after
                // this point.
                int[] shown = { alice.Output.Count, bob.Output.Count };
                foreach (Client client in new[] { alice, bob })
                {
                    client.Main.Next(ChannelMsgType.matching_result, a => (int)a["type"] == (int)MatchIngEvent.CreateMatch);
                    Assert.True((bool)Matching(client, MatchIngOperateEnum.ACCEPT)["success"]);
                }
                // Alice's join_result with a positive countdown carries the matched room's number.
                string roomNo = (string)alice.Main.Next(ChannelMsgType.join_result, a => (int)a["countdownTime"] > 0)["roomNo"];
                bob.Main.Next(ChannelMsgType.join_result, a => (string)a["roomNo"] == roomNo);
                WaitForRoomWindow(alice, shown[0]);
                WaitForRoomWindow(bob, shown[1]);
                Assert.Equal(roomNo, (string)bob.Get("Details/GetMatchingRoomInfo")["data"]["roomNo"]);
                Client.WaitUntil(() => !lastGames.Contains(GameId(alice)) && GameId(alice) == GameId(bob), 60, "the matched game on both");
                // For each client, a "window 1 hide" line followed later by a "window 1 show"
                // line, both after its mark, is taken as the game having ended.
                Client.WaitUntil(() => new[] { alice, bob }.Select((c, i) => c.Output.Skip(shown[i]).SkipWhile(a => !a.EndsWith("window 1 hide")).Any(a => a.EndsWith("window 1 show"))).All(a => a), 60, "the game's end on both");
                using (Page match = bob.OpenPage("/Details/Match"))
                {
                    match.Send(ChannelMsgType.LeaveRoom, new { });
                    // Leaving from the match page must make the platform drop Bob from the room.
                    Client.WaitUntil(() => !bob.Get("Hall/GetRoomDetail?roomNo=" + roomNo)["data"]["players"].Any(p => (string)p["name"] == "Bob"), 30, "the platform dropping Bob");
                }
            }
            finally
            {
                Leave(bob, alice);
            }
        }

        [Fact]
        public void SlotChangesAndAiReachEveryone()
        {
            // JoinedRoom returns Bob's room page for a four-seat room that both players are in.
            Page aliceRoom = RoomWindow(alice), bobRoom = JoinedRoom(alice, aliceRoom);
            try
            {
                bobRoom.Send(ChannelMsgType.SavePlayer, new { userId = bob.UserId, sideId = 2, colorId = 3, teamId = 1, startingLocation = 1, hostOperation = HostOperation.None });
                aliceRoom.Next(ChannelMsgType.UpdatePlayerList, a => a["players"].Any(p => (string)p["name"] == "Bob" && (int)p["colorId"] == 3 && (int)p["startingLocation"] == 1));
                // Color 3 is now Bob's, so Alice taking it is refused with a notice that the color
                // is in use.
                aliceRoom.Send(ChannelMsgType.SavePlayer, new { userId = alice.UserId, sideId = 1, colorId = 3, teamId = -1, startingLocation = 0, hostOperation = HostOperation.None });
                aliceRoom.Next(ChannelMsgType.SendWebNotice, a => (string)a["msg"] == "该颜色已被其他玩家使用!");

                aliceRoom.Send(ChannelMsgType.SavePlayer, new { userId = 0, sideId = 1, colorId = 5, teamId = 1, startingLocation = 2, aiLevel = 2, hostOperation = HostOperation.AddAi });
                // The AI's userId is read from Bob's list and reused for the change and the
                // removal.
                JToken ai = bobRoom.Next(ChannelMsgType.UpdatePlayerList, a => a["players"].Any(p => (bool)p["isAi"]))["players"].First(p => (bool)p["isAi"]);
                aliceRoom.Send(ChannelMsgType.SavePlayer, new { userId = (long)ai["userId"], sideId = 3, colorId = 6, teamId = 1, startingLocation = 2, aiLevel = 1, hostOperation = HostOperation.ChangeAi });
                bobRoom.Next(ChannelMsgType.UpdatePlayerList, a => a["players"].Any(p => (bool)p["isAi"] && (int)p["colorId"] == 6 && (int)p["aiLevel"] == 1));
                // A new page sees only later messages, so the two-player list without an AI can't
                // be the one from before the AI was added.
                Page bobView = bob.OpenPage("/Details/Index");
                aliceRoom.Send(ChannelMsgType.SavePlayer, new { userId = (long)ai["userId"], hostOperation = HostOperation.RemoveAi });
                bobView.Next(ChannelMsgType.UpdatePlayerList, a => !a["players"].Any(p => (bool)p["isAi"]) && a["players"].Count() == 2);
            }
            finally
            {
                Leave(bob, alice);
            }
        }

        [Fact]
        public void HostOptionAndMapChangeReachTheRoom()
        {
            Page aliceRoom = RoomWindow(alice), bobRoom = JoinedRoom(alice, aliceRoom);
            try
            {
                bobRoom.Send(ChannelMsgType.UpdateGameOption, new { key = "Credits", value = "1" });
                // A non-host option change is refused with a notice that only the host may change
                // options; the host's change reaches Bob in optionInfos.
                bobRoom.Next(ChannelMsgType.SendWebNotice, a => (string)a["msg"] == "只有房主可以修改选项!");
                aliceRoom.Send(ChannelMsgType.UpdateGameOption, new { key = "Credits", value = "20000" });
                bobRoom.Next(ChannelMsgType.UpdateGameOption, a => a["optionInfos"].Any(o => (string)o["key"] == "Credits" && (string)o["value"] == "20000"));

                // Downloads Desert Duel if needed, then uses its sha1 and image for the change.
                JToken duel = HaveMap(alice, "Desert Duel");
                aliceRoom.Send(ChannelMsgType.RoomChangeMap, new { mapName = "Desert Duel", mapSha1 = duel["mapSha1"], mapGameMode = "Battle", imageUrl = duel["imageUrl"], label = "1v1" });
                // Bob must get the new map with its two start locations, within 60 seconds.
                bobRoom.Next(ChannelMsgType.RoomChangeMap, a => (string)a["mapSha1"] == (string)duel["mapSha1"] && a["startingLocations"].Count() == 2, 60);
            }
            finally
            {
                Leave(bob, alice);
            }
        }

        [Fact]
        public void RoomChatReachesTheOthers()
        {
            Page aliceRoom = RoomWindow(alice), bobRoom = JoinedRoom(alice, aliceRoom);
            try
            {
                // The empty message isn't passed on, so the first chat Alice gets must be the
                // second one.
                bobRoom.Send(ChannelMsgType.SendChat, new { msg = "", noticeType = 1 });
                bobRoom.Send(ChannelMsgType.SendChat, new { msg = "hello room", noticeType = 1 });
                JToken chat = aliceRoom.Next(ChannelMsgType.SendChat);
                Assert.Equal(("Bob", "hello room"), ((string)chat["userName"], (string)chat["msg"]));
            }
            finally
            {
                Leave(bob, alice);
            }
        }

        [Fact]
        public void ReadyThenStartRunsTheGameOnBothAndUploadsItsData()
        {
            Page aliceRoom = RoomWindow(alice), bobRoom = JoinedRoom(alice, aliceRoom);
            try
            {
                // The host's start fails while Bob isn't ready, and Bob is asked by notice to get
                // ready.
                Assert.False((bool)alice.Get("Details/ReadyOrStartGame?status=true")["success"]);
                bobRoom.Next(ChannelMsgType.SendWebNotice, a => (string)a["msg"] == "房主请求开始游戏,请准备!");
                // status=false from a guest marks Bob ready, which Alice's list then shows.
                Assert.True((bool)bob.Get("Details/ReadyOrStartGame?status=false")["success"]);
                aliceRoom.Next(ChannelMsgType.UpdatePlayerList, a => a["players"].Any(p => (string)p["name"] == "Bob" && (bool)p["ready"]));
                string[] lastGames = new[] { alice, bob }.Select(GameId).ToArray();
                // Opened before the start, so the later list with nobody ready is a new message on
                // it.
                Page aliceView = alice.OpenPage("/Details/Index");

                Assert.True((bool)alice.Get("Details/ReadyOrStartGame?status=true")["success"]);
                foreach (Client client in new[] { alice, bob })
                {
                    // spawn.ini with a new GameID marks the game's start; it must name the other
                    // player.
                    Client.WaitUntil(() => !lastGames.Contains(GameId(client)), 30, "spawn.ini of the new game");
                    string gameId = GameId(client), spawn = File.ReadAllText(Path.Combine(GamePath(client), "spawn.ini"));
                    Assert.Contains("[Other1]", spawn);
                    Assert.Contains(client == alice ? "Name=Bob" : "Name=Alice", spawn);
                    WaitForGameData(client, gameId);
                }
                // Ready flags are all cleared after the game.
                aliceView.Next(ChannelMsgType.UpdatePlayerList, a => a["players"].All(p => !(bool)p["ready"]));
            }
            finally
            {
                Leave(bob, alice);
            }
        }

        [Fact]
        public void KickedAndLeavingPlayersLeaveTheRoom()
        {
            Page aliceRoom = RoomWindow(alice), bobRoom = JoinedRoom(alice, aliceRoom);
            try
            {
                bobRoom.Send(ChannelMsgType.SavePlayer, new { userId = alice.UserId, hostOperation = HostOperation.Kick });
                // Only the host can kick: Bob's attempt is refused with a notice, while Alice's
                // removes Bob and tells him so.
                bobRoom.Next(ChannelMsgType.SendWebNotice, a => (string)a["msg"] == "只有房主可以进行此操作!");
                aliceRoom.Send(ChannelMsgType.SavePlayer, new { userId = bob.UserId, hostOperation = HostOperation.Kick });
                bob.Main.Next(ChannelMsgType.SendWebNotice, a => (string)a["msg"] == "您已被房主踢出房间!");
                aliceRoom.Next(ChannelMsgType.UpdatePlayerList, a => a["players"].Count() == 1);

                string roomNo = (string)alice.Get("Details/GetMatchingRoomInfo")["data"]["roomNo"];
                // A new page, so the two-player list awaited below is one sent after the kick.
                Page aliceView = alice.OpenPage("/Details/Index");
                Assert.True((bool)Join(bob, roomNo, "")["success"]);
                bob.Main.Next(ChannelMsgType.join_result, a => (string)a["roomNo"] == roomNo);
                aliceView.Next(ChannelMsgType.UpdatePlayerList, a => a["players"].Count() == 2);
                alice.Main.Send(ChannelMsgType.LeaveRoom, new { });
                // The host leaving dissolves the room: Bob gets a notice and a push with
                // roomStatus 2.
                bob.Main.Next(ChannelMsgType.SendWebNotice, a => (string)a["msg"] == "房主已离开,房间已解散!");
                bob.Main.Next(ChannelMsgType.push_room, a => (string)a["roomNo"] == roomNo && (int)a["roomStatus"] == 2);
            }
            finally
            {
                // Leave also runs for Bob after the room is gone; with no room window line it
                // sends LeaveRoom without waiting.
                Leave(bob, alice);
            }
        }

        /// <summary>
        /// Alice's room on Twin Rivers with Bob in it; Bob's room page. A failed join leaves the room, as the tests' own clean-up does.
        /// </summary>
        private Page JoinedRoom(Client host, Page hostRoom)
        {
            // Four seats, leaving space for an AI next to both players.
            string roomNo = Create(host, hostRoom, "", 4);
            try
            {
                Page bobRoom = bob.OpenPage("/Details/Index");
                // Output count taken before the join, so only Bob's new room window satisfies the
                // wait.
                int shown = bob.Output.Count;
                Assert.Null((string)Join(bob, roomNo, "")["errorMsg"]);
                WaitForRoomWindow(bob, shown);
                bob.Main.Next(ChannelMsgType.join_result, a => (string)a["roomNo"] == roomNo);
                hostRoom.Next(ChannelMsgType.UpdatePlayerList, a => a["players"].Count() == 2);
                return bobRoom;
            }
            catch
            {
                // On failure both leave before rethrowing, so the next test starts outside any
                // room.
                Leave(bob, host);
                throw;
            }
        }

        private static Page RoomWindow(Client client)
        {
            Page room = client.OpenPage("/Details/Index");
            // Count taken after opening the page but before ShowLobby, so only the window that
            // call makes is awaited.
            int shown = client.Output.Count;
            client.Main.Send(ChannelMsgType.ShowLobby, new { window = "createroom", url = "/Details/Index", width = 1200, height = 800 });
            WaitForRoomWindow(client, shown);
            return room;
        }

        /// <summary>
        /// The room window is registered once the Electron stand-in sizes it.
        /// </summary>
        private static void WaitForRoomWindow(Client client, int shown)
        {
            // Matches any later line that starts with "electron: window" and contains " size ".
            Client.WaitUntil(() => client.Output.Skip(shown).Any(a => a.StartsWith("electron: window") && a.Contains(" size ")), 30, "room window");
        }

        private static string Create(Client host, Page room, string password, int maxPlayers)
        {
            JToken map = Twin(host);
            host.Main.Send(ChannelMsgType.CreatRoom, new { password, gameRoomName = host.UserId + " room", maxPlayers, tunnelIndex = 0, mapName = map["name"], mapSha1 = map["mapSha1"], model = "Battle", imageUrl = map["imageUrl"], gameVersion = 0, label = "2v2" });
            // The room number comes back as join_result on the room page, not on the main page
            // that sent the create.
            return (string)room.Next(ChannelMsgType.join_result)["roomNo"];
        }

        private static JObject Join(Client client, string roomNo, string password)
        {
            return (JObject)client.Get($"Hall/JoinGame?gameRoomNo={roomNo}&password={password}&window=createroom&url=/Details/Index&width=1200&height=800");
        }

        private static JObject Matching(Client client, MatchIngOperateEnum operation)
        {
            return (JObject)client.Get($"Hall/StartMatchIng?OperateType={(int)operation}&GameType=1&Ladder=false&Window=createroom&Url=/Details/Match&Width=1200&Height=800");
        }

        /// <summary>
        /// Leaves the room, waiting until the room window (the last window at /Details/) is destroyed.
        /// </summary>
        private static void Leave(params Client[] clients)
        {
            foreach (Client client in clients)
            {
                string room = client.Output.LastOrDefault(a => a.Contains(" loads ") && a.Contains("/Details/"));
                string destroy = room == null ? null : room.Substring(0, room.IndexOf(" loads ")) + " destroy";
                client.Main.Send(ChannelMsgType.LeaveRoom, new { });
                // Only destroy lines after that load line count, so an earlier destroy of the same
                // window isn't taken.
                Client.WaitUntil(() => destroy == null || client.Output.SkipWhile(a => a != room).Contains(destroy), 30, "room window closed");
            }
        }

        private static JToken Twin(Client client)
        {
            return FindMap(client, "Twin Rivers");
        }

        private static JToken FindMap(Client client, string name)
        {
            // Only the first page of 20 Battle maps is searched; First throws if the name isn't
            // there.
            return client.Get("Modal/HomeGetMapList?pageNum=1&pageSize=20&model=Battle&category=0&playerNum=0&hot=0&newest=0&isPrivate=0")["data"]["list"].First(a => (string)a["name"] == name);
        }

        private static JToken HaveMap(Client client, string name)
        {
            JToken map = FindMap(client, name);
            // A map not yet downloaded is fetched through the main page, which must report
            // "100.0", written with a decimal unlike the game download's "100".
            if (!(bool)map["isDownload"])
            {
                client.Main.Send(ChannelMsgType.DownloadFile, new { sign = map["mapSha1"], downLoadPath = map["mapUrl"], isMain = true });
                client.Main.Next(ChannelMsgType.SendDownloadInfo, a => (string)a["sign"] == (string)map["mapSha1"] && (string)a["nowPercentage"] == "100.0", 60);
            }
            return map;
        }

        private static string GamePath(Client client)
        {
            // Substring(9) drops the nine characters of "GamePath=".
            return File.ReadLines(Path.Combine(client.Folder, "UserSettings.ini")).First(a => a.StartsWith("GamePath=")).Substring(9);
        }

        private static string GameId(Client client)
        {
            string spawn = Path.Combine(GamePath(client), "spawn.ini");
            // Null when spawn.ini doesn't exist or has no GameID line; Substring(7) drops
            // "GameID=".
            return File.Exists(spawn) ? File.ReadLines(spawn).FirstOrDefault(a => a.StartsWith("GameID="))?.Substring(7) : null;
        }

        /// <summary>
        /// The post-game folders of that game were queued for upload, then removed (only an upload removes them).
        /// </summary>
        private static void WaitForGameData(Client client, string gameId)
        {
            // Both file paths appearing in the log show the data was queued; then both folders
            // must vanish within 30 seconds.
            Client.WaitUntil(() => client.Log().Contains(Path.Combine("GameData", gameId, "stats.dmp")) && client.Log().Contains(Path.Combine("GameConfigData", gameId, gameId + ".zip")), 60, "upload of the game data");
            Client.WaitUntil(() => !Directory.Exists(Path.Combine(client.Folder, "GameData", gameId)) && !Directory.Exists(Path.Combine(client.Folder, "GameConfigData", gameId)), 30, "removal of the uploaded data");
        }
    }
}
