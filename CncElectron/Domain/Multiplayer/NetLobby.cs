/*
 * Runs the online lobby for the local game. Initialize finds or creates a chat channel and a
 * broadcast channel for each supported game, connects, and subscribes to connection events. "GAME
 * " broadcast messages on the local broadcast channel are parsed into HostedNetGame entries in
 * GameListManager and pushed to the renderer through WindowManager. GameCreated hosts a new room;
 * JoinGameByRoomNo and matchmaking callbacks lead to JoinGame, and ProcessJoinGameUserAdd finishes
 * the join. The flags isJoiningGame and isInGameRoom, together with gameOfLastJoinAttempt, carry
 * the join state between these steps, and GameLobbyGameLeft resets them. Initialize must run
 * first, because it creates gameListManager and invitationIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientCore;
using ClientCore.Settings;
using CncElectron.Domain.Component;
using CncElectron.Domain.Multiplayer.GameLobby.CommandHandlers;
using CncElectron.Domain.Multiplayer.GameMap;
using CncElectron.Domain.Multiplayer.GameNet;
using CncElectron.Domain.Online;
using CncElectron.Entities;
using CncElectron.Entities.Response;
using Newtonsoft.Json;
using ClientCore.FileUtils;

namespace CncElectron.Domain.Multiplayer
{
    /// <summary>
    /// Holds the lobby's state: the list of known rooms, the state of the current join or hosted
    /// room, and the followed broadcast channels. It also connects the connection manager, the
    /// tunnel handler and the NetGameLobby.
    /// </summary>
    public class NetLobby : IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool) so that the cleanup runs at most once.
        /// </summary>
        private bool isDisposed;

        private ConnectManager connectionManager;
        private GameCollection gameCollection;
        /// <summary>
        /// Set to null by Dispose(true). After that, no member that uses the lobby may be called.
        /// </summary>
        public GameLobby.NetGameLobby gameLobby;
        private TunnelHandler tunnelHandler;
        private NetUserData netUserData;

        /// <summary>
        /// 用于使用CTCP协议处理C&C net特定功能的命令处理程序
        /// </summary>
        private CommandHandlerBase[] ctcpCommandHandlers;

        /// <summary>
        /// Read from ClientConfiguration in Initialize. Code in this class compares it
        /// case-insensitively by upper-casing both sides.
        /// </summary>
        private string localGameID;
        /// <summary>
        /// The GameList entry whose InternalName matches localGameID. It is null when no entry
        /// matches, and AddHostedNetGameInfo then returns without adding anything.
        /// </summary>
        private NetGameInfo localGame;

        /// <summary>
        /// Becomes true when a room is created or a join completes in ProcessJoinGameUserAdd.
        /// GameLobbyGameLeft clears it. JoinGameByRoomNo refuses while it is true.
        /// </summary>
        public bool isInGameRoom = false;

        /// <summary>
        /// Raised by ProcessJoinGameUserAdd after the join result reaches the renderer.
        /// ClearShowEvent removes every subscriber at once.
        /// </summary>
        public event Action ShowGameRoom;

        private GameListManager gameListManager;
        /// <summary>
        /// True from the moment JoinGame sends a join until ClearGameChannelEvents, the join timer,
        /// or GameLobbyGameLeft resets it. While it is true, CanJoinGameByRoomNo and GameCreatCheck
        /// reject new attempts.
        /// </summary>
        private bool isJoiningGame;
        /// <summary>
        /// The room last passed to JoinGame. ProcessJoinGameUserAdd reads it to build the room info
        /// it sends.
        /// </summary>
        private HostedNetGame gameOfLastJoinAttempt;
        /// <summary>
        /// The password sent with the last join. It is copied into JoinRoomInfo when the join
        /// completes.
        /// </summary>
        private string gameOfLastPasword;
        /// <summary>
        /// Keyed by (inviter user id, channel name). The invitation actions remove entries when the
        /// user answers.
        /// </summary>
        private Dictionary<System.Tuple<long, string>, WeakReference> invitationIndex;

        /// <summary>
        /// Internal names of the non-local games whose broadcast channels were joined because the
        /// user follows them. It is cleared on disconnect and rebuilt on each welcome message.
        /// </summary>
        private List<string> followedGames = new List<string>();

        /// <summary>
        /// The main chat channel. Its LobbyMessageAdded is forwarded to the renderer while it is
        /// set.
        /// </summary>
        private Channel currentChatChannel;

        public string LobbyChannelName => currentChatChannel?.ChannelName;

        public bool isInitialize = false;

        /// <summary>
        /// A new source is made on each welcome message and handed to NetGameCheck.
        /// </summary>
        private CancellationTokenSource gameCheckCancellation;

        public bool isInMatchIng = false;

        /// <summary>
        /// The join message JoinGame sent last.
        /// </summary>
        private MessageInfo JoinMessageInfo;

        /// <summary>
        /// The value is in seconds. It serves both as the join cooldown (now + 10) and as the timer
        /// interval (10.0 * 1000 = 10000 ms).
        /// </summary>
        private const double GAME_JOIN_INTERVAL = 10.0;

        /// <summary>
        /// Created on demand by CanJoinGameByRoomNo during the cooldown. Its Elapsed handler clears
        /// isJoiningGame and sets the field back to null, so the next cooldown makes a new timer.
        /// </summary>
        System.Timers.Timer gameJoinTimer = null;

        /// <summary>
        /// Recorded only after the server accepts a JoinRoom request.
        /// </summary>
        private int lastGameRoomNo = 0;

        /// <summary>
        /// Room-number strings from the server. The whole list is replaced by each
        /// GameRoomNosReceived message that matches the current filter. When more than 200 rooms
        /// are listed, only rooms found here are pushed to the renderer.
        /// </summary>
        private List<string> CanPushRoomNos = new List<string>();

        /// <summary>
        /// The room the client last created or joined. GameCreated and JoinGameByRoomNo reset it to
        /// null at the start, so it is null while an attempt is running or after one fails.
        /// </summary>
        public GameRoomInfo JoinRoomInfo;

        /// <summary>
        /// Only stores the dependencies and builds the CTCP handlers. No channels, events or
        /// connections are touched until Initialize runs.
        /// </summary>
        public NetLobby(ConnectManager connectionManager, GameLobby.NetGameLobby gameLobby, TunnelHandler tunnelHandler,GameCollection gameCollection, NetUserData netUserData)
        {
            this.connectionManager = connectionManager;

            this.gameLobby = gameLobby;
            this.tunnelHandler = tunnelHandler;
            this.gameCollection = gameCollection;
            this.netUserData = netUserData;

            // ConnectionManager_PrivateCTCPReceived tries these handlers in this order, and the
            // first one that reports it handled the message stops the search.
            ctcpCommandHandlers = new CommandHandlerBase[]
            {
                new StringCommandHandler("INVITE", HandleGameInviteCommand),
                new NoParamCommandHandler("INVITATION_FAILED", HandleGameInvitationFailedNotification)
            };
        }

        /// <summary>
        /// The finalizer path passes false, so it only sets isDisposed and releases no managed
        /// objects.
        /// </summary>
        ~NetLobby()
        {
            Dispose(false);
        }

        long lastGetCanPushTime = 0;

        /// <summary>
        /// Repeated calls return at once because of isInitialize. Channels and their broadcast
        /// handlers are set up before Connect is called. The status check indexes Tunnels[0], so
        /// the tunnel handler must already hold at least one tunnel. gameLobby is initialized last,
        /// and its GameLeft event resets the join flags.
        /// </summary>
        public void Initialize()
        {
            if (isInitialize)
            {
                return;
            }
            // Created here rather than in the constructor, so the invitation actions depend on
            // Initialize having run.
            invitationIndex = new Dictionary<System.Tuple<long, string>, WeakReference>();
            localGameID = ClientConfiguration.Instance.LocalGame;
            localGame = gameCollection.GameList.Find(g => g.InternalName.ToUpper() == localGameID.ToUpper());
            gameListManager = new GameListManager(localGameID);
            InitializeGameList();
            NetPlayerCountTask.NetGameCountUpdated += OnCnCNetGameCountUpdated;

            // Logs the current player count once; later counts arrive through NetGameCountUpdated.
            UpdateOnlineCount(NetPlayerCountTask.PlayerCount);
            connectionManager.Connect();
            connectionManager.Disconnected += ConnectionManager_Disconnected;
            connectionManager.PrivateCTCPReceived += ConnectionManager_PrivateCTCPReceived;
            connectionManager.WelcomeMessageReceived += ConnectionManager_WelcomeMessageReceived;
            connectionManager.MatchingStatusReceived += ConnectionManager_MatchingStatusReceived;

            tunnelHandler.StartRefresh();

            // Checks server status against the first tunnel only.
            NetStatusCheck.Initialize().RefreshServerStatusAsync(tunnelHandler.Tunnels[0]);
            isInitialize = true;
            gameLobby.Initialize();
            gameLobby.GameLeft += GameLobbyGameLeft;
        }

        /// <summary>
        /// 本地游戏实例设置已保存
        /// </summary>
        private void InstanceSettingsSaved(object sender, EventArgs e)
        {
            if (!connectionManager.IsConnected)
            {
                return;
            }
            foreach (var game in gameCollection.GameList)
            {
                if (!game.Supported)
                {
                    continue;
                }
                if (game.InternalName.ToUpper() == localGameID.ToUpper())
                {
                    continue;
                }
                // followedGames stores the InternalName in its original case, while IsGameFollowed
                // is given the upper-cased name.
                if (followedGames.Contains(game.InternalName) && !UserIniSettings.Instance.IsGameFollowed(game.InternalName.ToUpper()))
                {
                    connectionManager.FindChannel(game.GameBroadcastChannel).Leave();
                    followedGames.Remove(game.InternalName);
                }
                else if (!followedGames.Contains(game.InternalName) && UserIniSettings.Instance.IsGameFollowed(game.InternalName.ToUpper()))
                {
                    connectionManager.FindChannel(game.GameBroadcastChannel).Join();
                    followedGames.Add(game.InternalName);
                }
            }
        }

        /// <summary>
        /// Resets every join and matching flag, so that GameCreated and JoinGameByRoomNo accept the
        /// next attempt. It also sets ProgramConstants.IsKickGame.
        /// </summary>
        private void GameLobbyGameLeft(object sender, EventArgs e)
        {
            LoggerHelp.Debug("leave room..........change isInGameRoom");
            gameOfLastJoinAttempt = null;
            isInGameRoom = false;
            isJoiningGame = false;
            isInMatchIng = false;
            ProgramConstants.IsKickGame = true;
        }

        /// <summary>
        /// Skips games that are unsupported or have no chat channel. For each remaining game it
        /// finds or creates the chat channel and, if one is configured, the broadcast channel, then
        /// attaches the broadcast handlers. Only the local game's chat channel becomes the main
        /// channel.
        /// </summary>
        private void InitializeGameList()
        {
            int supportedGames = 0;

            foreach (NetGameInfo game in gameCollection.GameList)
            {
                if (!game.Supported || string.IsNullOrEmpty(game.ChatChannel))
                {
                    continue;
                }

                // An existing channel is reused. A new one is created and registered only when
                // FindChannel returns null.
                Channel chatChannel = connectionManager.FindChannel(game.ChatChannel);
                if (chatChannel == null)
                {
                    chatChannel = connectionManager.CreateChannel(game.UiName, game.ChatChannel, true, true, "ra1-derp");
                    connectionManager.AddChannel(chatChannel);
                }

                if (game.InternalName.ToUpper() == localGameID.ToUpper())
                {
                    InitializeChatChannel(chatChannel);
                }

                if (!string.IsNullOrEmpty(game.GameBroadcastChannel))
                {
                    Channel broadcastChannel = connectionManager.FindChannel(game.GameBroadcastChannel);
                    if (broadcastChannel == null)
                    {
                        broadcastChannel = connectionManager.CreateChannel(game.UiName + " Broadcast Channel",
                            game.GameBroadcastChannel, true, false, null);

                        connectionManager.AddChannel(broadcastChannel);
                    }

                    // Handlers are attached to every supported game's broadcast channel.
                    // GameBroadcastChannel_CTCPReceived then ignores all channels except the local
                    // game's.
                    broadcastChannel.CTCPReceived += GameBroadcastChannel_CTCPReceived;
                    broadcastChannel.UserLeft += GameBroadcastChannel_UserLeftOrKick;
                    broadcastChannel.UserQuitLobby += GameBroadcastChannel_UserQuit;
                    broadcastChannel.UserKicked += GameBroadcastChannel_UserLeftOrKick;
                    broadcastChannel.GameRoomNosReceivedEvent += GameBroadcastChannel_GameRoomNosReceivedEvent;
                }

                supportedGames++;
            }
        }

        /// <summary>
        /// Null or empty messages are ignored and leave the previous list in place. The list is
        /// replaced only when both the version and the password flag equal the current filter. For
        /// example, with FilterVersion 1 and FilterHavePas false, a message with version 2 is
        /// dropped.
        /// </summary>
        private void GameBroadcastChannel_GameRoomNosReceivedEvent(object sender, LobbyChatEventArgs e)
        {
            if (e.Message != null && e.Message.RoomNos != null && e.Message.RoomNos.Count > 0)
            {
                Console.WriteLine($"receive version:{e.Message.Version},havepas:{e.Message.HavePas} nos:{e.Message.RoomNos[0]}");
                int version = e.Message.Version;
                bool bHavePas = e.Message.HavePas;
                if (ProgramConstants.FilterVersion != version || bHavePas != ProgramConstants.FilterHavePas)
                {
                    return;
                }
                Console.WriteLine("update version");
                CanPushRoomNos.Clear();
                CanPushRoomNos.AddRange(e.Message.RoomNos);
            }
        }

        /// <summary>
        /// Detaches the old channel's message handler first, so that messages are not forwarded
        /// twice. The old channel is left, and the new one joined, only when its name differs from
        /// the local game's chat channel name. For the local channel, which is the one Initialize
        /// passes, joining waits for SubGameChannel on the welcome message.
        /// </summary>
        private void InitializeChatChannel(Channel chatChannel)
        {
            if (currentChatChannel != null)
            {
                currentChatChannel.LobbyMessageAdded -= CurrentChatChannel_MessageAdded;
                if (currentChatChannel.ChannelName != gameCollection.GetGameChatChannelNameFromIdentifier(localGameID))
                {
                    currentChatChannel.Users.DoForAllUsers(user => { });
                    currentChatChannel.Leave();
                }
            }

            currentChatChannel = chatChannel;
            currentChatChannel.LobbyMessageAdded += CurrentChatChannel_MessageAdded;
            connectionManager.SetMainChannel(currentChatChannel);
            if (currentChatChannel.ChannelName != gameCollection.GetGameChatChannelNameFromIdentifier(localGameID))
            {
                currentChatChannel.Join();
            }
        }

        private void OnCnCNetGameCountUpdated(object sender, PlayerCountEventArgs e)
        {
            UpdateOnlineCount(e.PlayerCount);
        }

        /// <summary>
        /// Only logs the count.
        /// </summary>
        private void UpdateOnlineCount(int playerCount)
        {
            LoggerHelp.Info($"游戏人数：{playerCount}");
        }

        /// <summary>
        /// 创建游戏房间
        /// </summary>
        public bool GameCreated(CreatRoomDTO creatRoom)
        {
            JoinRoomInfo = null;
            string pass = creatRoom.password;
            string roomName = creatRoom.gameRoomName;
            int maxPlayers = creatRoom.maxPlayers;
            int tunnelId = creatRoom.tunnelIndex;
            string roomNo = "";
            // Picks a six-digit room number that no known hosted game already uses.
            var channelName = RandomizeChannelName(out roomNo);
            GameRoomConfigDTO gameRoomConfig;
            bool isCreatChecked = GameCreatCheck(roomNo, creatRoom, out gameRoomConfig);
            if (!isCreatChecked)
            {
                return false;
            }
            // creatRoom.tunnelIndex is used directly as an index, so it must lie within Tunnels.
            NetTunnel tunnel = tunnelHandler.Tunnels[tunnelId];

            isInGameRoom = true;

            bool isCustomPassword = true;
            // With no custom password, the password is the first 10 hex characters of SHA1(channel
            // name + room name). JoinGameByRoomNo derives the same value from the broadcast's
            // ChannelName and RoomName, so joiners can compute it without being told.
            if (string.IsNullOrEmpty(pass))
            {
                pass = ClientCore.FileUtils.Utilities.CalculateSha1ForString(channelName + roomName).Substring(0, 10);
                isCustomPassword = false;
            }

            PlayGameType playGameType = creatRoom.testMap ? PlayGameType.Test : PlayGameType.CreatGame;

            var channel = connectionManager.CreateChannel(roomName, channelName, false, true, pass);
            connectionManager.AddChannel(channel);
            Map map = null;
            // SetUp returns the loaded map through its out parameter. Its starting locations and
            // SHA1 are used in JoinRoomInfo below.
            gameLobby.SetUp(new GameLobbySetInfo { channel = channel, isHost = true, playerLimit = maxPlayers, tunnel = tunnel, hostName = roomName, hostUserId = ProgramConstants.UserId, isCustomPassword = isCustomPassword, password = pass, roomNo = roomNo, mapSha1 = creatRoom.mapSha1, model = creatRoom.model, mapImageUrl = creatRoom.imageUrl, gameVersion = creatRoom.gameVersion, mapName = creatRoom.mapName, mapLabel = creatRoom.label, gameRoomConfig = gameRoomConfig, setPlayGameType = playGameType }, out map);

            channel.UserAdded += GameChannel_UserAdded;

            // The host joins its own channel by sending the same Join message a joiner would:
            // channel, password, name, avatar, custom field.
            connectionManager.SendCustomMessage(new QueuedMessage(new MessageInfo { channel = channelName, commandType = OptionCommandType.Join, parameters = new List<string> { channelName, pass, ProgramConstants.PLAYERNAME, ProgramConstants.Avatar, ProgramConstants.CustomField} }, QueuedMessageType.SYSTEM_MESSAGE, 0));

            gameLobby.SetGameMaxPlayersOption(maxPlayers);
            LoggerHelp.Info($"creat room :{channelName} success,map name:{creatRoom.mapName}");

            LoggerHelp.Debug("GameCreated CheckGameOption:" + JsonConvert.SerializeObject(gameLobby.CheckGameOption.OptionInfos));
            List<PlayerInfo> players = gameLobby.GetPlayers();
            JoinRoomInfo = new GameRoomInfo()
            {
                Players = players,
                UserNum = players.Count,
                RoomNo = roomNo,
                MapName = creatRoom.mapName,
                MapPreviewBase64 = "",
                GameOption = gameLobby.CheckGameOption.OptionInfos,
                IsHavePas = isCustomPassword,
                Password = isCustomPassword ? pass: "",
                MapMaxPlayers = maxPlayers,
                MaxPlayers = maxPlayers,
                RoomName= roomName,
                ImageUrl = creatRoom.imageUrl,
                GameVersion = gameLobby.gameVersion,
                Mode = creatRoom.model,
                Label = creatRoom.label,
                StartingLocations = map.startingLocations,
                MapSha1 = map.SHA1,
                IsLadder = false
            };
            // 建房所用地图即最近使用的地图（"sha1,模式,版本"），建房页由 GetLastUseMap 读回
            UserIniSettings.Instance.LastUseMap.Value = $"{creatRoom.mapSha1},{creatRoom.model},{creatRoom.gameVersion}";
            UserIniSettings.Instance.SaveSettings();
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.join_result, JoinRoomInfo, false);
            return true;
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure: a join already in progress, an
        /// unknown map, the game check, no tunnels, then server registration. Registration runs
        /// last, so the API is called only after the local checks pass. It succeeds only if the
        /// response lists the user's own id.
        /// </summary>
        private bool GameCreatCheck(string roomNo, CreatRoomDTO creatRoom, out GameRoomConfigDTO gameRoomConfig)
        {
            gameRoomConfig = null;
            if (isJoiningGame)
            {
                WindowManager.Initialize().SendNotice("创建房间失败:正在加入房间!", WebNoticeType.error, true);
                return false;
            }
            Map map = LoadingProcess.Instance().mapLoader.GetMap(creatRoom.model, creatRoom.mapSha1);
            if (map == null)
            {
                WindowManager.Initialize().SendNotice("创建房间失败:地图无效!", WebNoticeType.error, true);
                return false;
            }
            // The third argument is true when the map's ConfigStatus equals MapConfigStatus.ARE.
            bool isGameChecked = GameVerIficate.Initialize().PerformCheck(false, true, map.ConfigStatus == (int)MapConfigStatus.ARE, true);
            if (!isGameChecked)
            {
                return false;
            }
            if (tunnelHandler.Tunnels.Count == 0)
            {
                return false;
            }
            ApiResponse<List<long>> registResponse = GameApiComponent.RegistUserInfo(roomNo, true);
            LoggerHelp.Debug($"注册房间:{roomNo},res：{JsonConvert.SerializeObject(registResponse)}");
            if (registResponse == null || !registResponse.Success || !registResponse.Data.Contains(ProgramConstants.UserId))
            {
                WindowManager.Initialize().SendNotice("创建房间失败:房间注册失败!", WebNoticeType.error, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Random.Next excludes the upper bound, so room numbers range from 100000 to 999998. The
        /// channel name is "&lt;local chat channel&gt;-game&lt;roomNo&gt;", for example
        /// "&lt;chat&gt;-game482913". The loop repeats while any known hosted game already uses
        /// that name. Only rooms in the local list are checked; the server registration in
        /// GameCreatCheck comes afterwards.
        /// </summary>
        private string RandomizeChannelName(out string roomNo)
        {
            string channelName;
            int index;
            do
            {
                roomNo = new Random().Next(100000, 999999).ToString();
                channelName = $"{ gameCollection.GetGameChatChannelNameFromIdentifier(localGameID)}-game{roomNo}";
                index = gameListManager.HostedGames.FindIndex(c => c.ChannelName == channelName);
            } while (index != -1);
            return channelName;
        }

        #region 邀请事件

        /// <summary>
        /// 处理玩家邀请处理命令
        /// </summary>
        private void HandleGameInviteCommand(long sender, string argumentsString)
        {
        }

        /// <summary>
        /// Leaves the current room first, because JoinGameByRoomNo returns false while isInGameRoom
        /// is set. The invitation entry is removed whether or not the join starts.
        /// </summary>
        private void AffirmativeClickedAction(long sender, string channelName, string password)
        {
            var index = new Tuple<long, string>(sender, channelName);
            if (isInGameRoom)
            {
                gameLobby.LeaveGameLobby();
            }
            JoinGameByRoomNo(gameListManager.HostedGames
                .FindIndex(hg => hg.ChannelName == channelName), password, out string error);
            invitationIndex.Remove(index);
        }

        private void NegativeClickedAction(long sender, string channelName)
        {
            var index = new Tuple<long, string>(sender, channelName);
            invitationIndex.Remove(index);
        }

        /// <summary>
        /// Returns false when the inviter is not in the user list or the inviter's ident is
        /// ignored.
        /// </summary>
        private bool CanReceiveInvitationMessagesFrom(long userId)
        {
            UserInfo inviter = connectionManager.UserList.Find(u => u.UserId == userId);
            if (inviter == null)
            {
                return false;
            }
            if (netUserData.IsIgnored(inviter.Ident))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region 加入游戏

        /// <summary>
        /// Returns null when the join is accepted and an error string otherwise. An unknown room,
        /// or a negative number, is first fetched from the server and added to the list. Then come
        /// the cooldown, the in-game, game, lock, saved-game and capacity checks, and the game
        /// check. Finally the server's JoinRoom is called. On success the cooldown becomes now +
        /// 10.
        /// </summary>
        private string CanJoinGameByRoomNo(int gameRoomNo, string password, bool isAres = false)
        {
            if (gameRoomNo < 0 || !gameListManager.IsExist(gameRoomNo.ToString()))
            {
                var detailResponse = GameApiComponent.GetGameRoomDetail(gameRoomNo.ToString(), PlayGameType.CreatGame);
                if (detailResponse.Success && detailResponse.Data != null)
                {
                    // The detail Data is a JSON string, deserialized into a GameRoomInfo and added
                    // through AddHostedNetGameInfo.
                    GameRoomInfo gameRoomInfo = JsonConvert.DeserializeObject<GameRoomInfo>(detailResponse.Data);
                    AddHostedNetGameInfo(gameRoomInfo);
                }
                else
                {
                    return JoinErrorEnum.房间不存在或已解散.ToString();
                }
            }

            if (isJoiningGame)
            {
                // While the cooldown is still running, the message adds the remaining time. For
                // example, with JoinGameOutTime = now + 10 checked 3 units later, it ends with
                // "7秒!". The timer is started only if none exists yet.
                if (ProgramConstants.JoinGameOutTime > UniversalUtil.GetUtcTime())
                {
                    if (gameJoinTimer == null)
                    {
                        gameJoinTimer = new System.Timers.Timer { Interval = GAME_JOIN_INTERVAL * 1000 };
                        gameJoinTimer.Elapsed += new System.Timers.ElapsedEventHandler(JoinGame_TimeElapsed);
                        gameJoinTimer.Start();
                    }
                    return $"{JoinErrorEnum.you_recently_tried_to_join_a_game.ToString()}{ ProgramConstants.JoinGameOutTime - UniversalUtil.GetUtcTime()}秒!";
                }

                // The cooldown has passed but isJoiningGame is still set, so the earlier attempt
                // is treated as still running.
                return JoinErrorEnum.you_are_already_joining_a_game.ToString();
            }

            // After the lookup above, this can still return null if AddHostedNetGameInfo returned
            // early; the room then counts as gone.
            var game = gameListManager.GetHostedNetGame(gameRoomNo);
            if (game == null)
            {
                return JoinErrorEnum.房间不存在或已解散.ToString();
            }

            if (ProgramConstants.IsInGame)
            {
                return JoinErrorEnum.joining_a_game_while_in_game.ToString();
            }

            if (game.Game.InternalName.ToUpper() != localGameID.ToUpper())
            {
                return "所选游戏是针对: " + gameCollection.GetGameNameFromInternalName(game.Game.InternalName);
            }

            if (game.Locked)
            {
                return JoinErrorEnum.locked_game.ToString();
            }

            // A room running a saved game can be joined only by players listed in it.
            if (game.IsLoadedGame)
            {
                if (!game.Players.Exists(a => a.UserId.Equals(ProgramConstants.UserId)))
                {
                    return "您不存在于已保存的游戏中!";
                }
            }

            // A room is full when it already has MaxPlayers players; for example, 4 players with
            // MaxPlayers 4 is rejected.
            if (game.Players.Count() >= game.MaxPlayers)
            {
                return JoinErrorEnum.player_count_exceeds_limit.ToString();
            }

            bool isGameChecked = GameVerIficate.Initialize().PerformCheck(false, true, isAres, true);
            if (!isGameChecked)
            {
                return JoinErrorEnum.incompatible.ToString();
            }
            // The join message is serialized by ConstructMsg and sent through the JoinRoom API
            // instead of the channel.
            MessageInfo msgInfo = new MessageInfo { sendType = JoinSendType.QJoin, channel = game.ChannelName, commandType = OptionCommandType.Join, parameters = new List<string> { game.ChannelName, password, ProgramConstants.PLAYERNAME, ProgramConstants.Avatar, ProgramConstants.CustomField} };

            ApiResponse<object> res = GameApiComponent.JoinRoom(gameRoomNo.ToString(), connectionManager.ConstructMsg(msgInfo), ProgramConstants.PLAYERNAME, ProgramConstants.Avatar, ProgramConstants.UserId, false, -1, password, ProgramConstants.QuickJoinJame, ProgramConstants.CustomField, -1);
            if (res == null || !res.Success)
            {
                if(res != null)
                {
                    // For these three error codes, the room is removed from the local list and the
                    // renderer before the server's message is returned.
                    if (res.ErrorCode == 1053||res.ErrorCode == 1058|| res.ErrorCode == 1055)
                    {
                        RemoveGameRoom(gameRoomNo.ToString(),true);
                    }
                    return res.ErrorMsg;
                }
                // A null response is reported as a wrong password.
                return JoinErrorEnum.join_error_wrong_password.ToString();
            }

            // TimeSpan.FromSeconds(10.0).Seconds is 10, so the cooldown ends 10 units after now.
            ProgramConstants.JoinGameOutTime = UniversalUtil.GetUtcTime() + TimeSpan.FromSeconds(GAME_JOIN_INTERVAL).Seconds;

            lastGameRoomNo = gameRoomNo;

            return null;
        }

        /// <summary>
        /// Runs on a timer thread. It ends the cooldown by clearing isJoiningGame and throws away
        /// the timer.
        /// </summary>
        private void JoinGame_TimeElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            isJoiningGame = false;
            gameJoinTimer.Stop();
            gameJoinTimer = null;
        }

        /// <summary>
        /// Returning true only means the join has started on a background task. The result comes
        /// later, through ProcessJoinGameUserAdd or the channel error handlers. The first lookup
        /// supplies only the IsAres flag to the checks, and that flag is false if the room is not
        /// known yet.
        /// </summary>
        public bool JoinGameByRoomNo(int gameRoomNo, string password, out string error)
        {
            JoinRoomInfo = null;
            error = "";

            if (this.isInGameRoom)
            {
                return false;
            }
            var game = gameListManager.GetHostedNetGame(gameRoomNo);
            // CanJoinGameByRoomNo makes blocking API calls; running it on the thread pool and
            // waiting keeps this method synchronous for its caller.
            Task<string> task = System.Threading.Tasks.Task.Run(() => {
                return CanJoinGameByRoomNo(gameRoomNo, password, game != null ? game.IsAres:false);
            });
            task.Wait();
            error = task.Result;
            if(!string.IsNullOrEmpty(error))
            {
                LoggerHelp.Info("加入游戏房间错误:" + error);
                return false;
            }
            // The game is looked up again because CanJoinGameByRoomNo may have just added it from
            // the server's room detail.
            game = gameListManager.GetHostedNetGame(gameRoomNo);
            if (game == null)
            {
                RemoveGameRoom(gameRoomNo.ToString(),true);
                error = "房间已解散";
                return false;
            }

            // Rooms without a custom password use a derived password. Normal rooms use the first
            // 10 hex characters of SHA1(ChannelName + RoomName), the same rule GameCreated uses.
            // Saved games hash the GameID from Saved Games/spawnSG.ini. Passworded rooms use the
            // password the caller gave.
            if (!game.Passworded)
            {
                if (!game.IsLoadedGame)
                {
                    password = ClientCore.FileUtils.Utilities.CalculateSha1ForString(game.ChannelName + game.RoomName).Substring(0, 10);
                }
                else
                {
                    IniFile spawnFile = new IniFile(ProgramConstants.GamePath + "Saved Games/spawnSG.ini");
                    password = ClientCore.FileUtils.Utilities.CalculateSha1ForString(spawnFile.GetStringValue("Settings", "GameID", String.Empty)).Substring(0, 10);
                }
            }
            // Not awaited. Any failure in JoinGame shows up only through notices and channel
            // events.
            Task.Run(() =>
            {
                JoinGame(game, password);
            });

            return true;
        }

        /// <summary>
        /// Builds a HostedNetGame from a successful match and joins it. It gives up, logging or
        /// notifying, when room info is missing, the player list is empty or no host is marked. The
        /// password is the first 10 hex characters of SHA1 of the channel name alone, so every
        /// matched client derives the same value.
        /// </summary>
        private void MatchIngGameJoin(MatchIngCallBackDTO matchIngCallBack)
        {
            RoomInfo roomInfo = matchIngCallBack.RoomInfo;
            if (roomInfo == null)
            {
                WindowManager.Initialize().SendNotice("匹配异常未获得地图信息!", WebNoticeType.warning, true);
                return;
            }
            string roomNo = roomInfo.RoomNo;
            string mapName = roomInfo.MapName;
            string mapSha1 = roomInfo.MapSHA1;
            // Uses the same "<chat>-game<roomNo>" form as RandomizeChannelName, so the name
            // matches the one the host created.
            string channelName = $"{gameCollection.GetGameChatChannelNameFromIdentifier(localGameID)}-game{roomNo}";
            string pass = ClientCore.FileUtils.Utilities.CalculateSha1ForString(channelName ?? "").Substring(0, 10);
            var game = gameCollection.GameList.Find(g => g.InternalName.ToUpper() == localGameID.ToUpper());
            var tunnel = tunnelHandler.Tunnels[0];
            List<PlayerInfo> players = ChanegePlayers(matchIngCallBack.Players);
            if (players.Count == 0)
            {
                LoggerHelp.Error("玩家信息为空");
                return;
            }
            var hostPlayer = players.Find(a => a.IsHost);
            if (hostPlayer == null)
            {
                LoggerHelp.Error("未找到房主");
                return;
            }
            // The result is only logged here.
            bool isHaveMap = gameLobby.VerifyMapInfo(mapSha1, roomInfo.MapMode, true, false, true, 2);
            LoggerHelp.Debug(string.Format("isHaveMap :{0},matchIngCallBack :{1}", isHaveMap, JsonConvert.SerializeObject(matchIngCallBack)));

            HostedNetGame hg = new HostedNetGame(channelName, "R7", 1, roomInfo.MaxPlayers, "", false, true, players, hostPlayer.Name, hostPlayer.UserId, mapName, roomInfo.MapMode, roomNo);
            hg.MapImageUrl = roomInfo.MapImageUrl;
            hg.IsLoadedGame = false;
            hg.MatchID = "";
            hg.LastRefreshTime = (int)UniversalUtil.GetUtcTime();
            hg.IsLadder = roomInfo.Ladder;
            hg.Game = game;
            hg.Locked = false;
            hg.Incompatible = game != localGame;
            hg.TunnelServer = tunnel;
            hg.MapSHA1 = mapSha1;
            hg.CountdownTime = roomInfo.CountdownTime;
            hg.LockTime = roomInfo.LockTime;
            hg.ConfirmTime = roomInfo.ConfirmTime;
            hg.isMatchIng = true;
            // The options from the match are set before JoinGame, and ProcessJoinGameUserAdd later
            // reads them back through GetGameOptions.
            gameLobby.SetGameOptions(roomInfo.OptionInfos);
            PlayGameType playGameType = roomInfo.Ladder ? PlayGameType.Ladder : PlayGameType.Matching;
            // This client joins as host only when the match marks it as the host.
            JoinGame(hg, pass, playGameType, hostPlayer.UserId == ProgramConstants.UserId, roomInfo.SetRandomSeed);
        }

        /// <summary>
        /// Server registration comes first. If it fails, a notice is shown and the method returns
        /// before isJoiningGame is set. Otherwise it records the attempt, creates the channel with
        /// the known players, and for normal games attaches the channel handlers and sets up the
        /// lobby. Then it sends the join message. Matching and ladder games finish at once. Other
        /// games finish when PasswordCorrectEntered calls ProcessJoinGameUserAdd.
        /// </summary>
        private void JoinGame(HostedNetGame hg, string password, PlayGameType playGameType = PlayGameType.CreatGame, bool isHost = false, int setRandomSeed = 0)
        {
            ApiResponse<List<long>> registResponse = GameApiComponent.RegistUserInfo(hg.RoomNo, false);
            if (registResponse == null || !registResponse.Success || !registResponse.Data.Contains(ProgramConstants.UserId))
            {
                WindowManager.Initialize().SendNoticeToWeb(new WebNotice { Type = WebNoticeType.error, IsAuto = true, Msg = "进入房间失败:用户注册失败!" }, new OptionInfo { Window = "createroom", Size = "hide" }, true);
                ClearShowEvent();
                return;
            }
            isJoiningGame = true;
            gameOfLastJoinAttempt = hg;
            var channel = connectionManager.CreateChannel(hg.RoomName, hg.ChannelName, false, true, password);
            connectionManager.AddChannel(channel);

            #region 临时
            // Each listed player is added to the channel with an empty second field and 0L in
            // place of real connection details.
            foreach (PlayerInfo player in hg.Players)
            {
                var pUserInfo = new UserInfo(player.Name, string.Empty, 0L, player.Avatar, player.UserId, player.CustomField);
                var user = new ChannelUser(pUserInfo);
                channel.AddUser(user);
            }
            #endregion

            // Saved-game rooms get neither the channel handlers nor a lobby SetUp here.
            if (!hg.IsLoadedGame)
            {
                channel.UserAdded += GameChannel_UserAdded;
                channel.JoinGameError += GameChannel_JoinGameError;
                channel.InviteOnlyErrorOnJoin += GameChannel_InviteOnlyErrorOnJoin;
                channel.ChannelFull += GameChannel_InviteOnlyErrorOnJoin;
                channel.TargetChangeTooFast += GameChannel_TargetChangeTooFast;
                channel.PasswordCorrectEntered += GameChannel_PasswordCorrectEntered;

                Map map;
                gameLobby.SetUp(new GameLobbySetInfo { channel = channel, isHost = isHost, playerLimit = hg.MaxPlayers, tunnel = hg.TunnelServer, hostName = hg.HostName, hostUserId = hg.HostUserId, isCustomPassword = hg.Passworded, roomNo = hg.RoomNo, mapSha1 = hg.MapSHA1, model = hg.GameMode, mapImageUrl = hg.MapImageUrl, gameVersion = hg.GameVersion, mapName = hg.Map, mapLabel = "", setPlayGameType = playGameType, setPlayers = hg.Players, setRandomSeed = setRandomSeed }, out map);

                gameLobby.UserQuitServer += GameLobby_UserQuitServer;
            }

            gameLobby.SetGameMaxPlayersOption(hg.MaxPlayers);
            LoggerHelp.Info("发送加入游戏的用户信息 ChannelName:" + hg.ChannelName);
            // QJoin is used only for ordinary room joins; matching and ladder joins send
            // SilenceJoin.
            JoinMessageInfo = new MessageInfo { sendType = playGameType ==  PlayGameType.CreatGame?JoinSendType.QJoin:JoinSendType.SilenceJoin, channel = hg.ChannelName, commandType = OptionCommandType.Join, parameters = new List<string> { hg.ChannelName, password, ProgramConstants.PLAYERNAME, ProgramConstants.Avatar, ProgramConstants.CustomField} };
            connectionManager.SendCustomMessage(new QueuedMessage(JoinMessageInfo, QueuedMessageType.SYSTEM_MESSAGE, 0));
            

            gameOfLastPasword = password;

            if(playGameType == PlayGameType.Matching ||playGameType == PlayGameType.Ladder)
            {
                // The JSON round trip makes new PlayerInfo objects, so clearing IsAI does not
                // change the objects in the list this room was built from.
                List<PlayerInfo> players = JsonConvert.DeserializeObject<List<PlayerInfo>>(JsonConvert.SerializeObject(gameOfLastJoinAttempt.Players));
                foreach (var a in players)
                {
                    a.IsAI = false;
                }
                gameOfLastJoinAttempt.Players = players;
                ProcessJoinGameUserAdd();
            }
        }

        /// <summary>
        /// When a user quits the server, the room number carried by the event is removed from the
        /// list and the renderer.
        /// </summary>
        private void GameLobby_UserQuitServer(object sender, UserLeftLobbyEventArgs e)
        {
            RemoveGameRoom(e.RoomNo, true);
        }

        private void GameChannel_UserAdded(object sender, ChannelUserEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the thread pool and does nothing once isInGameRoom is true, so a repeated
        /// trigger does not join twice. It detaches the channel handlers, which also clears
        /// isJoiningGame, and marks the room as entered. It then builds the room info, adding the
        /// local player if missing, and sends join_result and quickjoin_status type 1. After that
        /// it raises ShowGameRoom and re-checks the map. Exceptions are only logged.
        /// </summary>
        private void ProcessJoinGameUserAdd()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    Channel channel = connectionManager.FindChannel(gameOfLastJoinAttempt.ChannelName);
                    LoggerHelp.Debug(string.Format("isInGameRoom:{0},gameOfLastJoinAttempt :{1}", isInGameRoom, gameOfLastJoinAttempt == null));
                    if (!isInGameRoom)
                    {
                        ClearGameChannelEvents(channel);

                        gameLobby.OnJoined();
                        gameLobby.isDoingMapSync = false;
                        isInGameRoom = true;
                        isJoiningGame = false;

                        if (gameOfLastJoinAttempt != null)
                        {
                            // The map may not be loaded yet. In that case StartingLocations is
                            // sent as an empty list and MapSha1 as null.
                            Map map = LoadingProcess.Instance().mapLoader.GetMap(gameOfLastJoinAttempt.GameMode, gameOfLastJoinAttempt.MapSHA1);
                            List<PlayerInfo> players = JsonConvert.DeserializeObject<List<PlayerInfo>>(JsonConvert.SerializeObject(gameOfLastJoinAttempt.Players));
                            if (!players.Exists(a => a.UserId == ProgramConstants.UserId))
                            {
                                players.Add(new PlayerInfo(ProgramConstants.PLAYERNAME, ProgramConstants.Avatar, ProgramConstants.UserId) { CustomField = ProgramConstants.CustomField });
                            }
                            // Matched rooms report the options set from the match; other rooms
                            // report the lobby's CheckGameOption values.
                            GameRoomInfo msgObj = new GameRoomInfo { RoomNo = gameOfLastJoinAttempt.RoomNo, RoomName = gameOfLastJoinAttempt.RoomName, MapName = gameOfLastJoinAttempt.Map, MapPreviewBase64 = LoadingProcess.Instance().mapLoader.GetMapPrivewBase64(gameOfLastJoinAttempt.GameMode, gameOfLastJoinAttempt.MapSHA1), MapType = gameOfLastJoinAttempt.GameMode, MaxPlayers = gameOfLastJoinAttempt.MaxPlayers, MapMaxPlayers = gameOfLastJoinAttempt.MapMaxPlayers, Mode = gameOfLastJoinAttempt.GameMode, Money = "10000", IsToolbox = false, Players = players, UserNum = players.Count(), GameOption = gameOfLastJoinAttempt.isMatchIng ? gameLobby.GetGameOptions() : gameLobby.CheckGameOption.OptionInfos, Password = gameOfLastPasword, IsHavePas = gameOfLastJoinAttempt.Passworded ,CountdownTime = gameOfLastJoinAttempt.CountdownTime, LockTime = gameOfLastJoinAttempt.LockTime, ImageUrl = gameOfLastJoinAttempt.MapImageUrl, GameVersion = gameOfLastJoinAttempt.GameVersion, StartingLocations = map == null ? new List<NewPointInfo>() : map.startingLocations, MapSha1 = map == null ? null : map.SHA1, IsLadder = gameOfLastJoinAttempt.IsLadder };
                            JoinRoomInfo = msgObj;
                            gameLobby.AutoStartMatchingGame(gameOfLastJoinAttempt.CountdownTime, gameOfLastJoinAttempt.LockTime);
                            WindowManager.Initialize().SendToRenderer(ChannelMsgType.join_result, msgObj, true);
                            WindowManager.Initialize().SendToRenderer(ChannelMsgType.quickjoin_status, new { type = 1, }, true);
                            LoggerHelp.Debug("触发ShowGameRoom");
                            ShowGameRoom?.Invoke();
                            gameLobby.VerifyMapInfo(gameOfLastJoinAttempt.MapSHA1, gameOfLastJoinAttempt.GameMode, false, false, true, 5);
                        }
                    }
                }
                catch (Exception exception)
                {
                    LoggerHelp.Error($"ProcessJoinGameUserAdd error:{exception}");
                }
            });
        }

        /// <summary>
        /// Outside quick join, the server's message is shown as an error. During quick join with
        /// the retry limit set, control goes to JoinLimitToQuickJoin instead. A passworded quick
        /// join also sends quickjoin_status type 2. In every case the show event and the join
        /// attempt are cleared.
        /// </summary>
        private void GameChannel_JoinGameError(object sender, MessageEventArgs e)
        {
            if(!ProgramConstants.QuickJoinJame)
            {
                WindowManager.Initialize().SendNoticeToWeb(new WebNotice { Type = WebNoticeType.error, IsAuto = true, Msg = e.Message }, new OptionInfo { Window = "createroom", Size = "hide" }, true);
            }else if (ProgramConstants.RetryQuickJoinLimit)
            {
                WindowManager.Initialize().JoinLimitToQuickJoin();
            }
            if (ProgramConstants.QuickJoinJame && ProgramConstants.QuickJoinJameHavePas)
            {
                WindowManager.Initialize().SendToRenderer(ChannelMsgType.quickjoin_status, new { type = 2,  }, true);
            }
            ClearShowEvent();
            ClearGameJoinAttempt((Channel)sender);
        }

        /// <summary>
        /// Detaches the channel handlers, which also resets isJoiningGame, and clears the lobby.
        /// </summary>
        private void ClearGameJoinAttempt(Channel channel)
        {
            ClearGameChannelEvents(channel);

            gameLobby.Clear();
        }

        /// <summary>
        /// Handles both invite-only and full channels. The room is marked locked in the local list
        /// and the list is re-sorted before the attempt is cleared.
        /// </summary>
        private void GameChannel_InviteOnlyErrorOnJoin(object sender, EventArgs e)
        {
            Channel channel = (Channel)sender;
            HostedNetGame hg = FindGameByChannelName(channel.ChannelName);
            if (hg != null)
            {
                hg.Locked = true;
                gameListManager.SortAndRefreshHostedGames();
            }

            ClearGameJoinAttempt(channel);
        }

        private void GameChannel_TargetChangeTooFast(object sender, MessageEventArgs e)
        {
            ClearGameJoinAttempt((Channel)sender);
        }

        /// <summary>
        /// The password was accepted, so the join is completed.
        /// </summary>
        private void GameChannel_PasswordCorrectEntered(object sender, EventArgs e)
        {
            //发送加入游戏的用户信息 （非创建房间）
            LoggerHelp.Debug("密码正确发送加入游戏的用户信息 ");
            ProcessJoinGameUserAdd();
        }

        /// <summary>
        /// The handlers are removed only when a channel is given, but isJoiningGame is cleared in
        /// either case.
        /// </summary>
        private void ClearGameChannelEvents(Channel channel)
        {
            if (channel != null)
            {
                channel.UserAdded -= GameChannel_UserAdded;
                channel.JoinGameError -= GameChannel_JoinGameError;
                channel.InviteOnlyErrorOnJoin -= GameChannel_InviteOnlyErrorOnJoin;
                channel.ChannelFull -= GameChannel_InviteOnlyErrorOnJoin;
                channel.TargetChangeTooFast -= GameChannel_TargetChangeTooFast;
                channel.PasswordCorrectEntered -= GameChannel_PasswordCorrectEntered;
            }

            isJoiningGame = false;
        }
        #endregion

        #region 游戏房间信息更新

        /// <summary>
        /// 处理玩家邀请被拒绝通知
        /// </summary>
        private void HandleGameInvitationFailedNotification(long sender)
        {
        }

        /// <summary>
        /// Accepts only "GAME " messages on the local broadcast channel, with exactly 16
        /// ';'-separated fields and revision "R7". RemoveEmptyEntries drops empty fields, so a
        /// message with an empty field ends up with fewer than 16 parts and is rejected. Any parse
        /// exception is caught and logged below.
        /// </summary>
        private void GameBroadcastChannel_CTCPReceived(object sender, ChannelCTCPEventArgs e)
        {
            Channel channel = (Channel)sender;

            if (channel.ChannelName != localGame.GameBroadcastChannel)
            {
                return;
            }

            // Any message on the local broadcast channel sets this flag, including messages that
            // are not GAME messages.
            if (!ProgramConstants.JoinGameChannelSuccess)
            {
                ProgramConstants.JoinGameChannelSuccess = true;
            }

            if (!e.Message.StartsWith("GAME "))
            {
                return;
            }

            string content = e.Message.Substring(5);
            string[] parts = content.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 16)
            {
                LoggerHelp.Warn($"参数无效:{parts.Length}");
                return;
            }
            try
            {
                string revision = parts[0];
                if (revision != "R7")
                {
                    return;
                }
                int version = Conversions.IntFromString(parts[1], 0);
                int maxPlayers = Conversions.IntFromString(parts[2], 0);
                string channelName = parts[3];
                string roomName = parts[4];
                // Field 5 is a flag string read one character each: 0 locked, 1 passworded, 2
                // delete, 3 loaded game, 4 ladder, 5 Ares. An unparsable character falls back to
                // the default given. A string shorter than 6 characters makes Substring throw, and
                // the outer catch logs it.
                bool locked = Conversions.BooleanFromString(parts[5].Substring(0, 1), true);
                bool passworded = Conversions.BooleanFromString(parts[5].Substring(1, 1), false);
                bool delete = Conversions.BooleanFromString(parts[5].Substring(2, 1), true);
                bool loadedGame = Conversions.BooleanFromString(parts[5].Substring(3, 1), false);
                bool isLadder = Conversions.BooleanFromString(parts[5].Substring(4, 1), false);
                bool isAres = Conversions.BooleanFromString(parts[5].Substring(5, 1), false);
                List<PlayerInfo> players = JsonConvert.DeserializeObject<List<PlayerInfo>>(parts[6]);
                string map = parts[7];
                string gameMode = parts[8];
                // Field 9 is "address:port", and only the address is compared with the known
                // tunnels.
                string tunnelServerAdress = parts[9].Split(':')[0];
                string matchId = parts[10];
                string roomNo = parts[11];
                if (string.IsNullOrEmpty(roomNo))
                {
                    LoggerHelp.Warn("roomno is empty");
                    return;
                }
                string mapSha1 = parts[12];
                int mapMaxPlayers = Conversions.IntFromString(parts[13], 0);
                string mapImageUrl = parts[14];
                string label = parts[15];

                NetGameInfo game = gameCollection.GameList.Find(g => g.GameBroadcastChannel == channel.ChannelName);
                NetTunnel tunnel = tunnelHandler.Tunnels.Find(t => t.Address == tunnelServerAdress);

                // Rooms on an unknown tunnel, or from a game with no matching broadcast channel,
                // are ignored.
                if (tunnel == null || game == null)
                {
                    return;
                }

                PlayerInfo hostPlayer = players.Find(a => a.IsHost);

                // HostUserId is the sender of the broadcast; the host player found in the list
                // supplies only the name.
                HostedNetGame hg = new HostedNetGame(channelName, revision, version, maxPlayers, roomName, passworded, true, players, hostPlayer.Name, e.SenderId, map, gameMode, roomNo);
                hg.IsLoadedGame = loadedGame;
                hg.MatchID = matchId;
                hg.LastRefreshTime = (int)UniversalUtil.GetUtcTime();
                hg.IsLadder = isLadder;
                hg.Game = game;
                // A saved game that does not list the local player is shown as locked.
                hg.Locked = locked || (hg.IsLoadedGame && !hg.Players.Exists(a => a.UserId.Equals(ProgramConstants.UserId)));
                hg.Incompatible = game != localGame;
                hg.TunnelServer = tunnel;
                hg.MapSHA1 = mapSha1;
                hg.MapMaxPlayers = mapMaxPlayers;
                hg.MapImageUrl = mapImageUrl;
                hg.IsAres = isAres;

                // A delete flag removes the room locally and sends a dissolution push, without
                // building the room info.
                if (delete)
                {
                    RemoveGameRoom(hg.RoomNo, true);
                    return;
                }

                bool isExist = gameListManager.IsExist(roomNo);
                if (isExist)
                {
                    var oldGame = gameListManager.GetHostedNetGame(Convert.ToInt32(roomNo));
                    // The old refresh time is kept unless the lock state changed. For example, if
                    // the room was open and is now locked, the time resets to now and the push
                    // below goes ahead. A room that was locked and is still locked is updated but
                    // not pushed again.
                    hg.LastRefreshTime = oldGame != null && oldGame.Locked == locked ? oldGame.LastRefreshTime : hg.LastRefreshTime;
                    gameListManager.UpdateInfo(hg);
                    if (locked && oldGame != null && oldGame.Locked == locked)
                    {
                        Console.WriteLine("same room status");
                        return;
                    }
                }
                else
                {
                    // A new room from a sender who already hosts rooms means the older ones are
                    // stale; each is marked dissolved on the server and removed here. A failure on
                    // one does not stop the others. This room itself is not one of them, though a
                    // broadcast of it handled at the same time may have just listed it.
                    var alreadyRoomNos = gameListManager.getRepeatRoom(e.SenderId).FindAll(a => a != roomNo);
                    if (alreadyRoomNos != null && alreadyRoomNos.Count > 0)
                    {
                        foreach (var item in alreadyRoomNos)
                        {
                            try
                            {
                                GameApiComponent.SaveGameRoomInfo(new GameRoomInfo { RoomNo = item, RoomStatus = RoomStatus.Dissolution });
                                RemoveGameRoom(item);
                            }
                            catch (Exception exception)
                            {
                                LoggerHelp.Error($"移除重复房间错误:{exception}");
                            }
                        }
                    }

                    gameListManager.AddGame(hg);
                }

                GameRoomInfo gameRoomInfo = new GameRoomInfo { RoomNo = hg.RoomNo, RoomNum = gameListManager.GetRoomNum(), RoomName = hg.RoomName, MapName = hg.Map, MapPreviewBase64 = LoadingProcess.Instance().mapLoader.GetMapPrivewBase64(hg.GameMode, hg.MapSHA1), MapType = hg.GameMode, Mode = hg.GameMode, Money = "10000", IsToolbox = false, Players = players, UserNum = players.Count(), ActiveTime = hg.LastRefreshTime, RoomStatus = locked ? RoomStatus.Locked : RoomStatus.Open, IsHavePas = passworded, MaxPlayers = maxPlayers, MapMaxPlayers = mapMaxPlayers, ImageUrl = mapImageUrl, GameVersion = version, Label = label };

                // FilterVersion -1 suppresses every push. When FilterHavePas is false, passworded
                // rooms are suppressed. For example, passworded = true differs from false, so the
                // method returns. When FilterHavePas is true, rooms pass whether or not they have
                // a password.
                if (ProgramConstants.FilterVersion == -1 || (!ProgramConstants.FilterHavePas && passworded != ProgramConstants.FilterHavePas))
                {
                    return;
                }

                // At FilterVersion 1 or below, the version must match exactly; for example, filter
                // 1 with version 2 is dropped. Above 1, any version passes.
                if (ProgramConstants.FilterVersion <= 1 && ProgramConstants.FilterVersion != version)
                {
                    return;
                }

                // Applies only to rooms already known, sent by another user, when a server list
                // exists and more than 200 rooms are known. Entries are compared by substring, so
                // an entry "123456,234567" matches room "234567". A room not found is removed from
                // the renderer only (managerRemove false) and stays in the list.
                if (isExist && e.SenderId != ProgramConstants.UserId && CanPushRoomNos.Count != 0 && gameListManager.GetRoomNum() > 200)
                {
                    try
                    {
                        var isPush = false;
                        for (int i = 0; i < CanPushRoomNos.Count(); i++)
                        {
                            //CanPushRoomNos 服务推送的房间号内部是以，分割的
                            if (CanPushRoomNos[i].Contains(hg.RoomNo))
                            {
                                isPush = true;
                                break;
                            }
                        }
                        //服务端统计的房间号不一致的暂时看不到
                        if (!isPush)
                        {
                            RemoveGameRoom(hg.RoomNo, false);
                            return;
                        }
                    }
                    catch (System.Exception exception)
                    {
                        LoggerHelp.Error($"process roomnos error: {exception}");
                    }
                }

                WindowManager.Initialize().SendToRenderer(ChannelMsgType.push_room, gameRoomInfo, true);
            }
            catch(Exception ex)
            {
                LoggerHelp.Error($"游戏解析异常 error: {ex}");
            }
        }

        /// <summary>
        /// With managerRemove false, the room stays in gameListManager but the renderer is still
        /// told it was dissolved.
        /// </summary>
        private void RemoveGameRoom(string roomNo,bool managerRemove = true)
        {
            if (managerRemove)
            {
                gameListManager.RemoveGame(roomNo);
                
            }
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.push_room, new GameRoomInfo { RoomNo = roomNo, RoomStatus = RoomStatus.Dissolution }, true);
        }

        private void GameBroadcastChannel_UserQuit(object sender, UserLeftLobbyEventArgs e)
        {
            UserLeftOrQuitProcess(e.UserId);
        }

        private void GameBroadcastChannel_UserLeftOrKick(object sender, UserNameEventArgs e)
        {
            UserLeftOrQuitProcess(e.UserId);
        }

        /// <summary>
        /// Removes only the first room found whose host is that user, both from the list and from
        /// the renderer.
        /// </summary>
        private void UserLeftOrQuitProcess(Int64 userId)
        {
            HostedNetGame hg = gameListManager.HostedGames.Find(hginfo => hginfo.HostUserId == userId);
            if (hg != null)
            {
                gameListManager.RemoveGame(hg.RoomNo);
                RemoveGameRoom(hg.RoomNo);
            }
        }

        private HostedNetGame FindGameByChannelName(string channelName)
        {
            return gameListManager.HostedGames.Find(hginfo => hginfo.ChannelName == channelName);
        }

        #endregion

        #region 客户端E

        /// <summary>
        /// The first handler that handles the message stops the search; a message no handler
        /// accepts is logged.
        /// </summary>
        private void ConnectionManager_PrivateCTCPReceived(object sender, PrivateCTCPEventArgs e)
        {
            foreach (var ctcpCommand in ctcpCommandHandlers)
            {
                if (ctcpCommand.Handle(e.Sender, e.Message))
                {
                    return;
                }
            }

            LoggerHelp.Info($"不能解析来自:{e.Sender} 的命令:{e.Message}");
        }

        /// <summary>
        /// Clears the known rooms and followed games, so the next welcome message rebuilds both.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        private void ConnectionManager_Disconnected(object sender, EventArgs e)
        {
            try
            {
                if (gameListManager != null)
                {
                    gameListManager.ClearGames();
                }

                followedGames.Clear();
            }
            catch(Exception ex)
            {
                LoggerHelp.Error($"disconnected ex:{ex}");
            }
        }

        #endregion

        #region 聊天频道渠道E

        /// <summary>
        /// The local game's chat and broadcast channels must already exist in the connection
        /// manager, as InitializeGameList creates them.
        /// </summary>
        public void SubGameChannel()
        {
            LoggerHelp.Debug("SubGameChannel >>>>>>>>>>>");
            string main = gameCollection.GetGameChatChannelNameFromIdentifier(localGameID);
            Channel mainChannel = connectionManager.FindChannel(main);
            mainChannel.Join();

            string broadcastChannelName = gameCollection.GetGameBroadcastingChannelNameFromIdentifier(localGameID);
            Channel broadcastChannel = connectionManager.FindChannel(broadcastChannelName);
            broadcastChannel.Join();
        }

        public void LeaveGameChannel()
        {
            LoggerHelp.Debug("LeaveGameChannel >>>>>>>>>>>");
            string main = gameCollection.GetGameChatChannelNameFromIdentifier(localGameID);
            Channel mainChannel = connectionManager.FindChannel(main);
            mainChannel.Leave();

            string broadcastChannelName = gameCollection.GetGameBroadcastingChannelNameFromIdentifier(localGameID);
            Channel broadcastChannel = connectionManager.FindChannel(broadcastChannelName);
            broadcastChannel.Leave();
        }

        /// <summary>
        /// Joins the local channels, then the broadcast channel of each supported non-local game
        /// the user follows, recording each in followedGames. Finally it starts NetGameCheck with a
        /// new cancellation source.
        /// </summary>
        private void ConnectionManager_WelcomeMessageReceived(object sender, EventArgs e)
        {
            SubGameChannel();

            foreach (NetGameInfo game in gameCollection.GameList)
            {
                if (!game.Supported)
                {
                    continue;
                }
                if (game.InternalName.ToUpper() == localGameID.ToUpper())
                {
                    continue;
                }
                if (UserIniSettings.Instance.IsGameFollowed(game.InternalName.ToUpper()))
                {
                    connectionManager.FindChannel(game.GameBroadcastChannel).Join();
                    followedGames.Add(game.InternalName);
                }
            }

            gameCheckCancellation = new CancellationTokenSource();
            NetGameCheck gameCheck = NetGameCheck.Initialize();
            gameCheck.InitializeService(gameCheckCancellation);
        }

        /// <summary>
        /// Every callback goes to the renderer before it is handled. CreateMatch stores this user's
        /// match id. Success joins the matched room. Confirm restarts matching only if this user
        /// confirmed, and otherwise clears the show event. TimeOut, OtherLeave and Kicked clear it.
        /// Any other type is only forwarded.
        /// </summary>
        private void ConnectionManager_MatchingStatusReceived(object sender, MatchIngStatusEventArgs e)
        {
            MatchIngCallBackDTO callBackContent = e.matchIngCallBack;
            LoggerHelp.Debug($"receive call back info：{callBackContent}");
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.matching_result, e.matchIngCallBack, true);
            switch (callBackContent.Type)
            {
                case MatchIngEvent.CreateMatch:
                    var playerInfo = callBackContent.Players.Find(a => a.PlayerId == ProgramConstants.UserId);
                    if (playerInfo != null)
                    {
                        ProgramConstants.CreatedMatchingId = playerInfo.MatchId;
                    }
                    break;
                case MatchIngEvent.Success:
                    LoggerHelp.Debug($"match success!!!!!!!!!!!!!!!!!!!!!!!!");
                    MatchIngGameJoin(callBackContent);
                    break;
                case MatchIngEvent.Confirm:
                    List<MatchIngPlayerDTO> players = callBackContent.Players;
                    if (players != null && players.Count > 0)
                    {
                        var selfplayer = players.Find(a => a.PlayerId == ProgramConstants.UserId);
                        if (selfplayer != null && selfplayer.ConfirmStatus)
                        {
                            GameApiComponent.StartMatching((int)ProgramConstants.LastMatchIngType, ProgramConstants.LastLadderStatus);
                            break;
                        }
                    }
                    ClearShowEvent();
                    break;
                case MatchIngEvent.TimeOut:
                case MatchIngEvent.OtherLeave:
                case MatchIngEvent.Kicked:
                    ClearShowEvent();
                    break;
            }
        }

        #endregion

        #region 聊天消息处理

        private void AddMessageToChat(GameLobbyChatInfo message)
        {
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.lobby_chat_message, message, true);
        }

        private void CurrentChatChannel_MessageAdded(object sender, LobbyChatEventArgs e)
        {
            AddMessageToChat(e.Message);
        }

        #endregion

        /// <summary>
        /// Assigning null removes every ShowGameRoom subscriber. The matching flag is cleared at
        /// the same time.
        /// </summary>
        public void ClearShowEvent()
        {
            ShowGameRoom = null;
            isInMatchIng = false;
        }

        /// <summary>
        /// Builds a HostedNetGame from server room info, using the first tunnel and the local game,
        /// and adds or updates it in the list. Rooms with an empty RoomNo or a Dissolution status
        /// are not stored. Errors such as an empty tunnel list or a missing host player are caught
        /// and logged.
        /// </summary>
        public void AddHostedNetGameInfo(GameRoomInfo gameRoomInfo)
        {
            try
            {
                NetTunnel tunnel = tunnelHandler.Tunnels[0];
                if (tunnel == null || localGame == null || string.IsNullOrEmpty(gameRoomInfo.RoomNo))
                {
                    return;
                }
                List<PlayerInfo> players = gameRoomInfo.Players;
                var playerHost = players.Find(a => a.IsHost);

                HostedNetGame hg = new HostedNetGame(gameRoomInfo.ChannelName, "R7", gameRoomInfo.GameVersion, gameRoomInfo.MaxPlayers, gameRoomInfo.RoomName, gameRoomInfo.IsHavePas, true, players, playerHost.Name, playerHost.UserId, gameRoomInfo.MapName, gameRoomInfo.MapType, gameRoomInfo.RoomNo);
                hg.IsLoadedGame = false;
                hg.MatchID = "0";
                hg.LastRefreshTime = gameRoomInfo.ActiveTime;
                hg.IsLadder = false;//特殊字段，代表房间是否为随机对战
                hg.Game = localGame;
                hg.Locked = gameRoomInfo.RoomStatus == RoomStatus.Locked;
                hg.Incompatible = false;
                hg.TunnelServer = tunnel;
                hg.MapSHA1 = gameRoomInfo.MapSha1;
                hg.MapMaxPlayers = gameRoomInfo.MapMaxPlayers;
                hg.MapImageUrl = gameRoomInfo.ImageUrl;
                if (gameRoomInfo.RoomStatus == RoomStatus.Dissolution)
                {
                    return;
                }
                if (gameListManager.IsExist(gameRoomInfo.RoomNo))
                {
                    gameListManager.UpdateInfo(hg);
                }
                else
                {
                    gameListManager.AddGame(hg);
                }
            }
            catch(Exception ex)
            {
                LoggerHelp.Error($"AddGameInfo error:{ex}");
            }
        }

        public void ClearGameRoomInfo()
        {
            if(gameListManager != null)
            {
                gameListManager.ClearGames();
            }
        }

        #region
        /// <summary>
        /// Maps matchmaking players to PlayerInfo. CountryId becomes SideId, color and starting
        /// location are -1 (unset), and both ready flags start false. IsAI and AILevel are copied
        /// only for AI players.
        /// </summary>
        private List<PlayerInfo> ChanegePlayers(List<MatchIngPlayerDTO> matchIngPlayers)
        {
            List<PlayerInfo> players = new List<PlayerInfo>();
            foreach (var item in matchIngPlayers)
            {
                PlayerInfo player = new PlayerInfo(item.PlayerName, item.Avatar, item.PlayerId);
                player.TeamId = item.TeamId;
                player.SideId = item.CountryId;
                player.ColorId = -1;
                player.StartingLocation = -1;
                player.Ready = false;
                player.AutoReady = false;
                player.IsHost = item.IsHost;
                if(item.IsAi)
                {
                    player.IsAI = item.IsAi;
                    player.AILevel = item.AiLevel;
                }
                players.Add(player);
            }
            return players;
        }
        #endregion
        #region dispose
        /// <summary>
        /// Runs the managed cleanup, then stops the finalizer from running it again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the isDisposing path unsubscribes from the player-count event, disposes the
        /// connection manager and lobby, and sets them to null. Both paths set isDisposed, so later
        /// calls return at once.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                NetPlayerCountTask.NetGameCountUpdated -= OnCnCNetGameCountUpdated;
                connectionManager.Dispose();
                connectionManager = null;
                gameLobby.Dispose();
                gameLobby = null;
                gameListManager = null;
            }

            isDisposed = true;
        }

        #endregion
    }

}
