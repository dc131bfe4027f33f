/*
 * Takes a room from readiness to a finished game. The host locks the room, checks the players and
 * the map, and asks the platform API to start the game, validate accounts and assign a tunnel. It
 * then broadcasts the game id, seed and tunnel as JSON and launches locally; members launch from
 * that same message. LaunchGame writes spawn.ini from a copy of the players, using the shared seed
 * so every client picks the same random colors and start locations, and starts the game process.
 * On exit, match files are queued for upload, the ping is reported, readiness resets and the room
 * unlocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientCore;
using ClientCore.FileUtils;
using ClientCore.Game;
using CncElectron.Domain.Component;
using CncElectron.Domain.Multiplayer.GameMap;
using CncElectron.Entities;
using CncElectron.Entities.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CncElectron.Domain.Multiplayer.GameLobby
{
    /// <summary>
    /// 游戏房间：准备与开始，spawn.ini，游戏进程，赛后数据
    /// </summary>
    public partial class NetGameLobby
    {
        /// <summary>
        /// Keys for a house's allies, taken in the order the allies are found, so one house can
        /// list at most seven allies.
        /// </summary>
        private static readonly string[] AllyKeys = { "HouseAllyOne", "HouseAllyTwo", "HouseAllyThree", "HouseAllyFour", "HouseAllyFive", "HouseAllySix", "HouseAllySeven" };

        /// <summary>
        /// Random colors are chosen from the indexes 0 to 7.
        /// </summary>
        private const int MAX_COLORS = 8;

        /// <summary>
        /// Set by LaunchGame and read after the game exits by SaveGameData and SaveNetworkDelay, so
        /// it names the game that ran last.
        /// </summary>
        private string gameId;
        /// <summary>
        /// Holds the slot list from the tunnel service; Slot looks up each player's port here.
        /// </summary>
        private TunnelServerInfoDTO gameTunnel;

        /// <summary>
        /// 本局的玩家（随机的颜色与出生点已按随机种子定下）
        /// </summary>
        private List<PlayerInfo> gamePlayers;

        /// <summary>
        /// 房主发给房间的开始游戏命令
        /// </summary>
        private class LaunchInfo
        {
            [JsonProperty("gameId")]
            public string GameId { get; set; }

            [JsonProperty("seed")]
            public int Seed { get; set; }

            [JsonProperty("tunnel")]
            public TunnelServerInfoDTO Tunnel { get; set; }
        }

        /// <summary>
        /// 房主开始前锁定房间，不再有人加入；开始失败或游戏结束后解锁
        /// </summary>
        public void BtnLockGame_LeftClick()
        {
            // Ignored for non-hosts, when there is no channel, when the room is already locked, or
            // while a game is running.
            if (!isHost || channel == null || locked || ProgramConstants.IsInGame)
            {
                return;
            }
            locked = true;
            RoomChanged();
        }

        /// <summary>
        /// false：自己准备或取消准备；true：房主开始游戏
        /// </summary>
        public async Task<bool> BtnLaunchGame_LeftClick(bool status)
        {
            PlayerInfo me = FindPlayer(ProgramConstants.UserId);
            if (channel == null || me == null || ProgramConstants.IsInGame)
            {
                return false;
            }
            // Starting needs the host, so for anyone else status true returns false without doing
            // anything. Readying sends a copy of the current choices with Ready flipped, so it
            // toggles. Both run on a thread-pool task because HostStartGame makes blocking API
            // calls.
            bool success = status
                ? isHost && await Task.Run(HostStartGame)
                : await Task.Run(() => ChangePlayer(new PlayerInfo { UserId = me.UserId, SideId = me.SideId, ColorId = me.ColorId, TeamId = me.TeamId, StartingLocation = me.StartingLocation, Ready = !me.Ready }, HostOperation.None, false));
            // 没有进入游戏就解锁
            if (locked && !ProgramConstants.IsInGame)
            {
                locked = false;
                RoomChanged();
            }
            return success;
        }

        /// <summary>
        /// 人都准备好了才开始：平台开始对局并校验账号，隧道中心分配隧道与每人的位置，再告诉房间启动游戏
        /// </summary>
        private bool HostStartGame()
        {
            List<PlayerInfo> roomPlayers = Copy(players);
            // The checks run in order, and each failure ends with a room notice: player count (a
            // Test game may start alone), readiness of everyone except the host, then the map.
            if (roomPlayers.Count < 2 && playGameType != PlayGameType.Test)
            {
                RoomNotice("玩家人数不足,无法开始游戏!");
                return false;
            }
            if (roomPlayers.Exists(a => !a.IsHost && !a.Ready))
            {
                RoomNotice("有玩家未准备,无法开始游戏!");
                SendCommand(GET_READY_COMMAND);
                return false;
            }
            if (!HasMap())
            {
                RoomNotice("地图尚未下载完成,无法开始游戏!");
                return false;
            }
            // The platform calls follow in order. The first failure reports its error through
            // StartFailed, which also tells the room.
            var startResponse = GameApiComponent.StartGame(roomNo);
            if (startResponse == null || !startResponse.Success)
            {
                return StartFailed(startResponse);
            }
            // Accounts are validated for this map with the room marked as locked.
            var validResponse = GameApiComponent.RoomAccountValid(roomNo, mapSha1, (int)RoomStatus.Locked);
            if (validResponse == null || !validResponse.Success)
            {
                return StartFailed(validResponse);
            }
            // Uses the platform's game id when the start response carries one; otherwise a new
            // GUID is formatted as 32 hex digits without dashes.
            string newGameId = (startResponse.Data as JObject)?.Value<string>("gameId") ?? Guid.NewGuid().ToString("N");
            // Tunnel slots are requested only for human players.
            var tunnelResponse = GameApiComponent.GetTunnelServerInfo(roomNo, roomPlayers.Where(a => !a.IsAI).Select(a => a.UserId).ToList(), newGameId, IsAres);
            if (tunnelResponse == null || !tunnelResponse.Success || tunnelResponse.Data == null)
            {
                // Rewrapped so that StartFailed can show the tunnel error; a null response reports
                // code 0 with the default message.
                return StartFailed(new ApiResponse<object> { ErrorCode = tunnelResponse?.ErrorCode ?? 0, ErrorMsg = tunnelResponse?.ErrorMsg });
            }
            var launch = new LaunchInfo { GameId = newGameId, Seed = randomSeed, Tunnel = tunnelResponse.Data };
            // The room receives the launch data before the host starts, so members launch with the
            // same id, seed and tunnel.
            SendCommand(START_COMMAND + " " + JsonConvert.SerializeObject(launch));
            return LaunchGame(launch);
        }

        private bool StartFailed(ApiResponse<object> response)
        {
            RoomNotice(string.IsNullOrEmpty(response?.ErrorMsg) ? "开始游戏失败,请稍后再试!" : response.ErrorMsg);
            SendCommand(START_FAILED_COMMAND + " " + (response?.ErrorCode ?? 0));
            return false;
        }

        private void HandleStartCommand(long sender, string json)
        {
            // Only a message from the host is acted on. The host ignores its own message, because
            // HostStartGame has already launched.
            if (sender != hostUserId || isHost)
            {
                return;
            }
            LaunchGame(JsonConvert.DeserializeObject<LaunchInfo>(json));
        }

        /// <summary>
        /// 写 spawn.ini 与地图的 spawnmap.ini，放好游戏文件后启动游戏（Ares 地图以 ARES 方式）
        /// </summary>
        private bool LaunchGame(LaunchInfo launch)
        {
            // Refuses when the map is missing or a game is already running.
            if (!HasMap() || ProgramConstants.IsInGame)
            {
                RoomNotice("地图不存在,无法进入游戏!");
                return false;
            }
            // These are stored first because WriteSpawnFiles reads the id, the seed and the
            // tunnel.
            gameId = launch.GameId;
            randomSeed = launch.Seed;
            gameTunnel = launch.Tunnel;
            bool isAres = IsAres;
            WriteSpawnFiles();
            GameVerIficate verificate = GameVerIficate.Initialize();
            verificate.ExtractZipFile(ProgramConstants.GetGameFileResourcePath(), ProgramConstants.GamePath);
            // The Ares resources are extracted after the base resources, and only for Ares maps.
            if (isAres)
            {
                verificate.ExtractZipFile(ProgramConstants.GetGameAresFileResourcePath(), ProgramConstants.GamePath);
            }
            // Removes the previous game's stats, so that SaveGameData finds only a file written by
            // this game.
            File.Delete(ProgramConstants.GamePath + "stats.dmp");
            // Subscribed before the process starts. The handler unsubscribes itself, so each
            // launch gets one exit callback.
            GameProcessLogic.GameRunasProcessExited += GameProcessLogic_GameRunasProcessExited;
            GameProcessLogic.StartGameProcess(true, isAres ? GameStartTypeEnum.ARES : GameStartTypeEnum.RULES);
            return true;
        }

        /// <summary>
        /// spawn.ini：[Settings] 自己与本局（选项的键即设置名），[Tunnel] 隧道，[OtherN] 其他玩家
        /// （Port 为隧道中的位置），各房屋 MultiN（N 为房间中的顺序）的阵营、颜色、出生点、AI 等级与同盟
        /// </summary>
        private void WriteSpawnFiles()
        {
            // Assignment works on a copy, so the random picks never change the room's players. The
            // fixed seed makes every client pick the same values, as long as the player order is
            // the same.
            gamePlayers = Copy(players);
            var random = new Random(randomSeed);
            foreach (var player in gamePlayers.Where(a => a.ColorId < 0))
            {
                // Where is evaluated lazily, so the next pick already sees each assigned color.
                // With colors 2, -1, -1, the first player draws from 0, 1 and 3 to 7, and the
                // second from what remains. Colors are drawn before locations, which keeps the
                // random sequence the same on every client. A player keeps -1 when no color is
                // free.
                player.ColorId = Enumerable.Range(0, MAX_COLORS).Where(c => !gamePlayers.Exists(a => a.ColorId == c)).OrderBy(c => random.Next()).DefaultIfEmpty(-1).First();
            }
            foreach (var player in gamePlayers.Where(a => a.StartingLocation < 0))
            {
                // Uses the same scheme over the start locations 0 to map.MaxPlayers - 1.
                player.StartingLocation = Enumerable.Range(0, map.MaxPlayers).Where(s => !gamePlayers.Exists(a => a.StartingLocation == s)).OrderBy(s => random.Next()).DefaultIfEmpty(-1).First();
            }

            string spawnPath = ProgramConstants.GamePath + "spawn.ini";
            // Deleted so that nothing from the previous game remains in the new file.
            File.Delete(spawnPath);
            IniFile spawn = new IniFile(spawnPath);
            foreach (var option in CheckGameOption.OptionInfos)
            {
                // The game options are written first, each under its own key name.
                spawn.SetStringValue("Settings", option.Key, option.Value);
            }
            PlayerInfo me = gamePlayers.Find(a => a.UserId == ProgramConstants.UserId);
            spawn.SetStringValue("Settings", "Name", me.Name);
            spawn.SetStringValue("Settings", "Scenario", "spawnmap.ini");
            spawn.SetStringValue("Settings", "UIGameMode", mapMode);
            spawn.SetStringValue("Settings", "UIMapName", mapName);
            spawn.SetStringValue("Settings", "GameID", gameId);
            spawn.SetIntValue("Settings", "Seed", randomSeed);
            spawn.SetIntValue("Settings", "Side", me.SideId);
            spawn.SetIntValue("Settings", "Color", me.ColorId);
            // This player's slot in the tunnel, or 0 if it has none.
            spawn.SetIntValue("Settings", "Port", Slot(me.UserId));
            // Humans and AIs are counted separately.
            spawn.SetIntValue("Settings", "PlayerCount", gamePlayers.Count(a => !a.IsAI));
            spawn.SetIntValue("Settings", "AIPlayers", gamePlayers.Count(a => a.IsAI));
            spawn.SetStringValue("Tunnel", "Ip", gameTunnel.Ip);
            spawn.SetIntValue("Tunnel", "Port", gameTunnel.Port);
            int other = 0;
            for (int i = 0; i < gamePlayers.Count; i++)
            {
                PlayerInfo player = gamePlayers[i];
                // House numbers follow the room order and start at 1. Other humans get their own
                // Other sections, numbered from 1 in the same order. For a room of me, an AI and
                // Bob: Multi1 is me, Multi2 the AI, Multi3 Bob, and Other1 is Bob.
                string multi = "Multi" + (i + 1);
                if (!player.IsAI && player.UserId != me.UserId)
                {
                    string section = "Other" + ++other;
                    spawn.SetStringValue(section, "Name", player.Name);
                    spawn.SetIntValue(section, "Side", player.SideId);
                    spawn.SetIntValue(section, "Color", player.ColorId);
                    spawn.SetIntValue(section, "Port", Slot(player.UserId));
                }
                spawn.SetIntValue("HouseCountries", multi, player.SideId);
                spawn.SetIntValue("HouseColors", multi, player.ColorId);
                spawn.SetIntValue("SpawnLocations", multi, player.StartingLocation);
                if (player.IsAI)
                {
                    // The handicap carries the AI level and is written only for AIs.
                    spawn.SetIntValue("HouseHandicaps", multi, player.AILevel);
                }
                int ally = 0;
                for (int j = 0; j < gamePlayers.Count; j++)
                {
                    // A negative team means no allies. The values are zero-based house indexes: if
                    // Multi1 and Multi3 share a team, Multi1_Alliances gets HouseAllyOne=2 and
                    // Multi3_Alliances gets HouseAllyOne=0.
                    if (j != i && player.TeamId >= 0 && gamePlayers[j].TeamId == player.TeamId)
                    {
                        spawn.SetIntValue(multi + "_Alliances", AllyKeys[ally++], j);
                    }
                }
            }
            spawn.WriteIniFile();
            // The map is copied to the file named by the Scenario key, replacing the previous
            // copy.
            File.Copy(map.CompleteFilePath, ProgramConstants.GamePath + "spawnmap.ini", true);
        }

        private int Slot(long userId)
        {
            // Returns 0 when the tunnel has no slot list or no entry for the user.
            return gameTunnel.Solts?.Find(a => a.UserId == userId)?.Solt ?? 0;
        }

        private void GameProcessLogic_GameRunasProcessExited()
        {
            // Unsubscribes first, so a later process exit does not run this handler again.
            GameProcessLogic.GameRunasProcessExited -= GameProcessLogic_GameRunasProcessExited;
            // Save errors are only logged, so readiness and the lock below are still reset.
            try
            {
                SaveGameData();
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"save game data error:{ex}");
            }
            // The ping report runs in the background and does not hold up the room.
            Task.Run(SaveNetworkDelay);
            lock (locker)
            {
                foreach (var player in players)
                {
                    // AIs stay ready; every human has to get ready again.
                    player.Ready = player.IsAI;
                }
            }
            locked = false;
            RefreshPlayers();
        }

        /// <summary>
        /// 赛后文件夹，由 GameDataComponent 上传后删除：游戏数据目录下 player.dmp（本局信息）与游戏写的
        /// stats.dmp；游戏配置目录下 spawn 文件的压缩包（密码由游戏 id 得出，回放时解压到游戏目录）与 playerc.dmp
        /// </summary>
        private void SaveGameData()
        {
            char separator = Path.DirectorySeparatorChar;
            string statsPath = ProgramConstants.GamePath + "stats.dmp";
            // stats.dmp exists only if the game wrote one this time, since LaunchGame deleted the
            // old file. Without it, the data folder is neither created nor queued.
            if (File.Exists(statsPath))
            {
                string dataDirectory = ProgramConstants.UserGameDataFilesPath + gameId + separator;
                Directory.CreateDirectory(dataDirectory);
                // Overwrites any stats file already in this game's folder.
                File.Move(statsPath, dataDirectory + "stats.dmp", true);
                var matchInfo = new MatchInfoDTO
                {
                    GameType = (int)playGameType,
                    GameId = gameId,
                    GameMode = mapMode,
                    MapSha1 = mapSha1,
                    OptionInfos = CheckGameOption.OptionInfos,
                    ConfigStatus = map.ConfigStatus,
                    GameEndTime = UniversalUtil.GetUtcTime(),
                    Players = gamePlayers.Select(a => new MatchInfoPlayerDTO { PlayerId = a.UserId, PlayerName = a.Name, TeamId = a.TeamId, ColorId = a.ColorId }).ToList()
                };
                File.WriteAllText(dataDirectory + "player.dmp", JsonConvert.SerializeObject(matchInfo));
                GameDataComponent.Initialize().EnqueueTask(new DataQueueInfo { DataDirectory = dataDirectory, GameConfig = false });
            }

            // The config folder is always written and queued, even when the game left no stats.
            string configDirectory = ProgramConstants.GameConfigDataFilesPath + gameId + separator;
            MapSharer.CreateZipFile(new List<string> { ProgramConstants.GamePath + "spawn.ini", ProgramConstants.GamePath + "spawnmap.ini" }, configDirectory + gameId + ".zip", UniversalUtil.GetMapPassword(gameId));
            // PlayerId is the player's index in gamePlayers, which is its house number in
            // spawn.ini minus one; ClientId is its tunnel slot.
            var gameConfig = new GameConfigDTO
            {
                MapSha1 = mapSha1,
                GameId = gameId,
                PlayerInfos = gamePlayers.Where(a => !a.IsAI).Select(a => new PlayerConfig { Name = a.Name, UserId = a.UserId, PlayerId = (byte)gamePlayers.IndexOf(a), ClientId = Slot(a.UserId), Color = a.ColorId }).ToList()
            };
            File.WriteAllText(configDirectory + "playerc.dmp", JsonConvert.SerializeObject(gameConfig));
            GameDataComponent.Initialize().EnqueueTask(new DataQueueInfo { DataDirectory = configDirectory, GameConfig = true });
        }

        /// <summary>
        /// 上报本局到隧道服务器的延迟与丢包
        /// </summary>
        private void SaveNetworkDelay()
        {
            try
            {
                // Refreshes the ping before reading it. A packet-loss value that does not parse is
                // sent as 0.
                tunnel.UpdatePing();
                GameApiComponent.SaveNetworkDelay(tunnel.PingInMs, Conversions.IntFromString(tunnel.PackageLose, 0), gameId, UniversalUtil.GetUtcTime(), gamePlayers.Count(a => !a.IsAI));
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"SaveNetworkDelay error:{ex}");
            }
        }

        /// <summary>
        /// 匹配房间：到锁定时间自动准备（地图下载好之后），房主在倒计时结束、人都准备好后开始游戏
        /// </summary>
        public void AutoStartMatchingGame(int countdownTime, int lockTime)
        {
            // Nothing happens without a positive countdown or a joined room.
            if (countdownTime <= 0 || channel == null)
            {
                return;
            }
            // Cancels any earlier countdown, so only the newest one runs.
            autoStartCancellation?.Cancel();
            var cancellation = new CancellationTokenSource();
            autoStartCancellation = cancellation;
            CancellationToken token = cancellation.Token;
            // The start time is fixed when this is called, so the countdown runs from now and not
            // from the lock.
            long startAt = UniversalUtil.GetUtcTime() + countdownTime;
            Task.Run(async () =>
            {
                try
                {
                    // Waits lockTime seconds, clamped to the range 0 to countdownTime: lockTime 50
                    // with countdownTime 30 waits 30, and a negative lockTime waits 0.
                    await Task.Delay(TimeSpan.FromSeconds(Math.Min(Math.Max(lockTime, 0), countdownTime)), token);
                    // Polls each second until this player is ready, trying to get ready
                    // automatically each time; that only succeeds once the map is present.
                    while (!IsReady(FindPlayer(ProgramConstants.UserId)) && !ReadyAutomatically())
                    {
                        await Task.Delay(1000, token);
                    }
                    // Only the host waits further, until the start time has passed and every
                    // player is ready. Other players finish here once they are ready.
                    while (isHost && (UniversalUtil.GetUtcTime() < startAt || players.Exists(a => !IsReady(a))))
                    {
                        await Task.Delay(1000, token);
                    }
                    if (isHost)
                    {
                        // Locks first so that nobody joins during the launch.
                        BtnLockGame_LeftClick();
                        await BtnLaunchGame_LeftClick(true);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }, token);
        }

        private static bool IsReady(PlayerInfo player)
        {
            // A missing player counts as ready, so it cannot stall the loops; the host needs no
            // ready flag.
            return player == null || player.Ready || player.IsHost;
        }

        private bool ReadyAutomatically()
        {
            PlayerInfo me = FindPlayer(ProgramConstants.UserId);
            // Returns false while the map is missing, so the caller keeps polling until the
            // download finishes.
            return me != null && HasMap() && ChangePlayer(new PlayerInfo { UserId = me.UserId, SideId = me.SideId, ColorId = me.ColorId, TeamId = me.TeamId, StartingLocation = me.StartingLocation, Ready = true }, HostOperation.None, true);
        }
    }
}
