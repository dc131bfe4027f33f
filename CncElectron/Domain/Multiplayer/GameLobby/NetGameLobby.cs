/*
 * Runs one game room on the client: it keeps the roster, game options and room map, applies room
 * commands that arrive as CTCP messages on the room channel, and pushes every change to the
 * renderer through WindowManager. Local edits are never applied directly. They go to the platform
 * API with a notice, and each client, the sender included, applies the change when the PINFO
 * command comes back through the channel. The host also sends full rosters, options and map
 * changes to the room, saves the room to the platform and announces it on the game broadcasting
 * channel on a timer. Initialize hooks map downloads, SetUp enters a room, and Clear or Dispose
 * unhooks everything; players is guarded by locker because the broadcast timer runs on a
 * thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ClientCore;
using CncElectron.Domain.Component;
using CncElectron.Domain.Multiplayer.GameLobby.CommandHandlers;
using CncElectron.Domain.Multiplayer.GameMap;
using CncElectron.Domain.Multiplayer.GameNet;
using CncElectron.Domain.Online;
using CncElectron.Entities;
using CncElectron.Entities.Response;
using Newtonsoft.Json;

namespace CncElectron.Domain.Multiplayer.GameLobby
{
    /// <summary>
    /// 游戏房间：房间频道中的玩家、选项、地图与聊天，房主的房间广播，开始游戏与赛后数据
    /// </summary>
    public partial class NetGameLobby : IDisposable
    {
        /// <summary>
        /// Commands travel as the name, a space, then a payload (JSON, an int, or nothing for
        /// notifications), as the SendCommand calls below build them; the handlers in
        /// ctcpCommandHandlers match on these names.
        /// </summary>
        private const string PLAYER_COMMAND = "PINFO";
        private const string PLAYER_LIST_COMMAND = "PLIST";
        private const string REMOVE_AI_COMMAND = "RMAI";
        private const string OPTIONS_COMMAND = "OPTS";
        private const string MAP_COMMAND = "MAP";
        private const string START_COMMAND = "START";
        private const string GET_READY_COMMAND = "GETREADY";
        private const string START_FAILED_COMMAND = "NOSTART";

        /// <summary>
        /// 平台未给出房间配置时，房间广播的间隔（秒）
        /// </summary>
        private const int DEFAULT_BROADCAST_INTERVAL = 5;

        private readonly ConnectManager connectManager;
        private readonly GameCollection gameCollection;
        private readonly NetUserData netUserData;
        private readonly MapLoader mapLoader;
        /// <summary>
        /// Tried in order by Channel_CTCPReceived; the first handler that reports success ends the
        /// search.
        /// </summary>
        private readonly CommandHandlerBase[] ctcpCommandHandlers;
        /// <summary>
        /// Guards both the players reference and its contents against concurrent use from channel
        /// callbacks and the broadcast timer.
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// Null whenever no room is entered; most methods return early on null, and Clear nulls it
        /// first so callbacks arriving late do nothing.
        /// </summary>
        private Channel channel;
        private bool isHost;
        private int playerLimit;
        /// <summary>
        /// Its address and port go into the room broadcast.
        /// </summary>
        private NetTunnel tunnel;
        private string roomName;
        /// <summary>
        /// Sender id that host-only commands must come from; PLIST, OPTS, MAP, RMAI and the
        /// notifications are dropped from anyone else.
        /// </summary>
        private long hostUserId;
        private bool isCustomPassword;
        private string password;
        private string roomNo;
        private string mapSha1;
        private string mapMode;
        private string mapImageUrl;
        private string mapName;
        private string mapLabel;
        private Map map;
        private PlayGameType playGameType;
        /// <summary>
        /// Set in SetUp and always non-zero after it.
        /// </summary>
        private int randomSeed;
        /// <summary>
        /// Reset to false in SetUp; sent as the first broadcast flag and as the saved room status.
        /// </summary>
        private bool locked;
        /// <summary>
        /// Created only for a host of a non-matched room; disposed in Clear.
        /// </summary>
        private System.Timers.Timer broadcastTimer;
        private CancellationTokenSource autoStartCancellation;

        /// <summary>
        /// 正在下载的地图，以及下载完成后是否换成房间（或创建页）的地图
        /// </summary>
        private string syncMapSha1;
        /// <summary>
        /// syncMapSha1 also serves as the in-flight guard: VerifyMapInfo skips a second download of
        /// the same sha1, and both download callbacks clear it.
        /// </summary>
        private string syncMapMode;
        private bool syncChangeMap;
        /// <summary>
        /// The map the host asked for; kept until it is local and ApplyMapChange accepts it, and
        /// cleared by Clear.
        /// </summary>
        private RoomChangeMap pendingMapChange;

        /// <summary>
        /// Room roster including AIs, whose UserIds are negative; non-hosts replace it wholesale on
        /// PLIST.
        /// </summary>
        private List<PlayerInfo> players = new List<PlayerInfo>();

        /// <summary>
        /// Option set shown on the room page and sent to the room with OPTS.
        /// </summary>
        public GameOptionDTO CheckGameOption { get; private set; } = new GameOptionDTO();

        /// <summary>
        /// True from the start of a tracked map download until it completes, fails or Clear runs.
        /// </summary>
        public bool isDoingMapSync;

        public int gameVersion;

        /// <summary>
        /// Raised near the end of LeaveGameLobby, after the room channel has been left.
        /// </summary>
        public event EventHandler GameLeft;

        /// <summary>
        /// 房主退出了平台，房间随之消失
        /// </summary>
        public event EventHandler<UserLeftLobbyEventArgs> UserQuitServer;

        /// <summary>
        /// Registers one handler per command; each callback gets the sender id so it can filter on
        /// the host, and the notification handlers route through HandleHostNotification or
        /// HandleHostIntNotification first.
        /// </summary>
        public NetGameLobby(string name, List<GameMode> gameModes, ConnectManager connectManager, TunnelHandler tunnelHandler, GameCollection gameCollection, NetUserData netUserData, MapLoader mapLoader)
        {
            this.connectManager = connectManager;
            this.gameCollection = gameCollection;
            this.netUserData = netUserData;
            this.mapLoader = mapLoader;

            ctcpCommandHandlers = new CommandHandlerBase[]
            {
                new StringCommandHandler(PLAYER_COMMAND, HandlePlayerCommand),
                new StringCommandHandler(PLAYER_LIST_COMMAND, HandlePlayerListCommand),
                new IntCommandHandler(REMOVE_AI_COMMAND, HandleRemoveAiCommand),
                new StringCommandHandler(OPTIONS_COMMAND, HandleOptionsCommand),
                new StringCommandHandler(MAP_COMMAND, HandleMapCommand),
                new StringCommandHandler(START_COMMAND, HandleStartCommand),
                new NotificationHandler(GET_READY_COMMAND, HandleHostNotification, GetReadyNotification),
                new IntNotificationHandler(START_FAILED_COMMAND, HandleHostIntNotification, StartFailedNotification)
            };
        }

        /// <summary>
        /// Matching and ladder rooms are run by the platform: no broadcast timer, no room saves, no
        /// map changes, and options come from SetGameOptions.
        /// </summary>
        private bool IsMatched => playGameType == PlayGameType.Matching || playGameType == PlayGameType.Ladder;

        /// <summary>
        /// Goes through HasMap, so it stays false while the room map is not yet local.
        /// </summary>
        private bool IsAres => HasMap() && map.ConfigStatus == (int)MapConfigStatus.ARE;

        /// <summary>
        /// Subscribes to the shared downloader; Dispose removes the same handlers, so pair each
        /// Initialize with one Dispose or every download event is handled more than once.
        /// </summary>
        public void Initialize()
        {
            DownLoadUtil.Initialize().DownloadFileCompleted += DownLoadUtil_DownloadFileCompleted;
            DownLoadUtil.Initialize().DownloadFailed += DownLoadUtil_DownloadFailed;
        }

        /// <summary>
        /// 以房主或加入者的身份进入房间
        /// </summary>
        public void SetUp(GameLobbySetInfo setInfo, out Map map)
        {
            channel = setInfo.channel;
            isHost = setInfo.isHost;
            playerLimit = setInfo.playerLimit;
            tunnel = setInfo.tunnel;
            roomName = setInfo.hostName;
            hostUserId = setInfo.hostUserId;
            isCustomPassword = setInfo.isCustomPassword;
            password = setInfo.password;
            roomNo = setInfo.roomNo;
            gameVersion = setInfo.gameVersion;
            playGameType = setInfo.setPlayGameType;
            // A seed of 0 in setInfo means none was given; a fresh one is drawn from 1 to
            // int.MaxValue - 1, since the upper bound of Next is exclusive.
            randomSeed = setInfo.setRandomSeed != 0 ? setInfo.setRandomSeed : new Random().Next(1, int.MaxValue);
            locked = false;
            ProgramConstants.IsKickGame = false;
            // SetMap looks the map up locally; map stays null when its file is not downloaded yet.
            SetMap(setInfo.mapSha1, setInfo.model, setInfo.mapImageUrl, setInfo.mapName, setInfo.mapLabel);
            map = this.map;

            lock (locker)
            {
                // Joiners copy the roster from setInfo through a JSON round trip, so later edits
                // never touch setInfo's objects; a host starting fresh holds only itself with
                // every slot at -1.
                players = setInfo.setPlayers != null ? Copy(setInfo.setPlayers) : new List<PlayerInfo> { NewPlayer(ProgramConstants.PLAYERNAME, ProgramConstants.Avatar, ProgramConstants.UserId, ProgramConstants.CustomField) };
                // IsHost is recomputed from hostUserId rather than taken from the copied data.
                players.ForEach(a => a.IsHost = a.UserId == hostUserId);
            }
            // 匹配房间的选项已由 SetGameOptions 锁定，其余房间从地图预设开始
            if (!IsMatched)
            {
                CheckGameOption = new GameOptionDTO();
            }
            // Must follow SetMap because the preset is fetched for mapSha1; in a matched room the
            // options were kept above, so the preset is merged into them.
            LoadMapPreset();

            // Handlers are hooked only after the roster and options are set, so an early callback
            // sees a filled room.
            channel.CTCPReceived += Channel_CTCPReceived;
            channel.UserAdded += Channel_UserAdded;
            channel.UserLeft += Channel_UserLeft;
            channel.UserKicked += Channel_UserKicked;
            channel.UserQuitLobby += Channel_UserQuitLobby;
            channel.MessageAdded += Channel_MessageAdded;

            if (isHost && !IsMatched)
            {
                // A room config in setInfo wins, otherwise one is fetched from the platform.
                // Example: ActiveInterval 10 gives a 10000 ms timer; 0, a negative value or no
                // config gives 5000 ms.
                var config = setInfo.gameRoomConfig ?? GameApiComponent.GetGameRoomConfig()?.Data;
                int interval = config != null && config.ActiveInterval > 0 ? config.ActiveInterval : DEFAULT_BROADCAST_INTERVAL;
                broadcastTimer = new System.Timers.Timer(interval * 1000);
                // Elapsed runs on a thread-pool thread, which is why PlayersJson and Copy take the
                // lock.
                broadcastTimer.Elapsed += (sender, e) => BroadcastGame(false);
                broadcastTimer.Start();
                // Saves and broadcasts at once instead of waiting for the first tick.
                RoomChanged();
            }
        }

        /// <summary>
        /// 加入成功：自己出现在玩家列表中
        /// </summary>
        public void OnJoined()
        {
            lock (locker)
            {
                // The roster from setInfo may already hold this user, so a duplicate is not added.
                if (!players.Exists(a => a.UserId == ProgramConstants.UserId))
                {
                    players.Add(NewPlayer(ProgramConstants.PLAYERNAME, ProgramConstants.Avatar, ProgramConstants.UserId, ProgramConstants.CustomField));
                }
            }
            RefreshPlayers();
        }

        #region 玩家

        /// <summary>
        /// 页面上的位置变更（阵营、颜色、队伍、出生点、准备）与房主对 AI、玩家的操作
        /// </summary>
        public void CopyPlayerDataFromUI(SavePlayerInfo playerInfo, HostOperation hostOperation, bool autoReady)
        {
            ChangePlayer(playerInfo, hostOperation, autoReady);
        }

        /// <summary>
        /// Builds the requested state of one slot, checks it locally, then asks the platform to
        /// relay it; returns true only when the API call succeeds. It never changes players itself:
        /// the PINFO echo does that in HandlePlayerCommand, and the RMAI notice does it in
        /// HandleRemoveAiCommand.
        /// </summary>
        private bool ChangePlayer(PlayerInfo playerInfo, HostOperation hostOperation, bool autoReady)
        {
            // Slots are frozen once the game runs.
            if (channel == null || ProgramConstants.IsInGame)
            {
                return false;
            }
            if (hostOperation != HostOperation.None && !isHost)
            {
                RoomNotice("只有房主可以进行此操作!");
                return false;
            }
            PlayerInfo target = FindPlayer(playerInfo.UserId);
            PlayerInfo player;
            switch (hostOperation)
            {
                case HostOperation.Kick:
                    // The host cannot kick an AI (RemoveAi does that), a missing player, or
                    // itself.
                    if (target == null || target.IsAI || target.UserId == ProgramConstants.UserId)
                    {
                        return false;
                    }
                    return CheckResponse(GameApiComponent.KickPlayer(target.UserId, roomNo, channel.GetKickMessage(target.UserId)));
                case HostOperation.RemoveAi:
                    if (target == null || !target.IsAI)
                    {
                        return false;
                    }
                    // The RMAI notice carries the AI id so every client drops that entry.
                    return CheckResponse(GameApiComponent.KickPlayer(target.UserId, roomNo, channel.GetNoticeMsg(REMOVE_AI_COMMAND + " " + target.UserId)));
                case HostOperation.AddAi:
                    // A new AI takes the next free negative id and is always ready; the slot
                    // choices from playerInfo are applied below.
                    player = NewPlayer("电脑", Config.Initialize().robotIcon, NextAiId(), "");
                    player.IsAI = true;
                    player.Ready = true;
                    player.AILevel = playerInfo.AILevel;
                    break;
                default:
                    // 自己的位置，或房主改 AI 的位置
                    if (target == null || (target.UserId != ProgramConstants.UserId && !(isHost && target.IsAI)))
                    {
                        return false;
                    }
                    // Works on a copy so a refused change leaves the roster untouched.
                    player = Copy(new List<PlayerInfo> { target })[0];
                    player.AILevel = playerInfo.AILevel;
                    // AIs are always ready; humans take the requested state.
                    player.Ready = target.IsAI || playerInfo.Ready;
                    player.AutoReady = autoReady;
                    break;
            }
            player.SideId = playerInfo.SideId;
            player.ColorId = playerInfo.ColorId;
            player.TeamId = playerInfo.TeamId;
            player.StartingLocation = playerInfo.StartingLocation;

            // -1 means unassigned, so only assigned colors and starting locations must be unique.
            // Example: two players on ColorId -1 pass; asking for ColorId 2 while another player
            // holds 2 is refused.
            if (player.ColorId >= 0 && players.Exists(a => a.UserId != player.UserId && a.ColorId == player.ColorId))
            {
                RoomNotice("该颜色已被其他玩家使用!");
                return false;
            }
            if (player.StartingLocation >= 0 && players.Exists(a => a.UserId != player.UserId && a.StartingLocation == player.StartingLocation))
            {
                RoomNotice("该出生点已被其他玩家使用!");
                return false;
            }
            // A human can only ready up once the room map is local; AIs are exempt.
            if (player.Ready && !player.IsAI && !HasMap())
            {
                RoomNotice("地图尚未下载完成,无法准备!");
                return false;
            }
            // 电脑先加入平台上的房间；变更经平台转给房间里的每个人（包括自己），收到时再应用
            if (hostOperation == HostOperation.AddAi && !CheckResponse(GameApiComponent.JoinRoom(roomNo, null, player.Name, player.Avatar, player.UserId, true, player.AILevel, password, false, "", player.TeamId)))
            {
                return false;
            }
            string notice = channel.GetNoticeMsg(PLAYER_COMMAND + " " + JsonConvert.SerializeObject(player));
            // Sends the whole new slot in the notice plus the separate fields; AI id and level are
            // sent only for AIs, otherwise 0 and -2.
            return CheckResponse(GameApiComponent.ChangeInfoWithNotice(playGameType, roomNo, notice, player.ColorId, player.StartingLocation, player.Ready ? 1 : 0, player.TeamId, player.SideId, player.IsAI, player.IsAI ? player.UserId : 0, player.IsAI ? player.AILevel : -2));
        }

        /// <summary>
        /// A null or failed response shows the platform's message, or a generic one when that
        /// message is empty.
        /// </summary>
        private bool CheckResponse(ApiResponse<object> response)
        {
            if (response == null || !response.Success)
            {
                RoomNotice(string.IsNullOrEmpty(response?.ErrorMsg) ? "操作失败,请稍后再试!" : response.ErrorMsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A slot update is accepted from its own player or from the host, who edits AI slots. A
        /// known entry is replaced but keeps its local IsHost; an unknown one is appended only
        /// while the roster is under playerLimit, e.g. a fifth entry is ignored with playerLimit 4.
        /// </summary>
        private void HandlePlayerCommand(long sender, string json)
        {
            PlayerInfo player = JsonConvert.DeserializeObject<PlayerInfo>(json);
            if (sender != player.UserId && sender != hostUserId)
            {
                return;
            }
            lock (locker)
            {
                int index = players.FindIndex(a => a.UserId == player.UserId);
                if (index >= 0)
                {
                    player.IsHost = players[index].IsHost;
                    players[index] = player;
                }
                else if (players.Count < playerLimit)
                {
                    players.Add(player);
                }
            }
            RefreshPlayers();
        }

        private void HandlePlayerListCommand(long sender, string json)
        {
            // Only non-hosts take the host's roster; the host's own list stays authoritative.
            if (sender != hostUserId || isHost)
            {
                return;
            }
            lock (locker)
            {
                // Replaced wholesale, including the IsHost values in the host's data.
                players = JsonConvert.DeserializeObject<List<PlayerInfo>>(json);
            }
            RefreshPlayers();
        }

        private void HandleRemoveAiCommand(long sender, int aiId)
        {
            if (sender != hostUserId)
            {
                return;
            }
            lock (locker)
            {
                // Matches AI entries only, so this command cannot remove a human.
                players.RemoveAll(a => a.IsAI && a.UserId == aiId);
            }
            RefreshPlayers();
        }

        private void Channel_UserAdded(object sender, ChannelUserEventArgs e)
        {
            UserInfo user = e.User.UserInfo;
            lock (locker)
            {
                // A newcomer gets a placeholder slot with every choice at -1; a duplicate event
                // adds nothing.
                if (!players.Exists(a => a.UserId == user.UserId))
                {
                    players.Add(NewPlayer(user.Name, user.Avatar, user.UserId, user.CustomField));
                }
            }
            // 新来的玩家从房主这里拿到完整的玩家列表与选项
            if (isHost && user.UserId != ProgramConstants.UserId)
            {
                // Sent to the whole channel, not only the newcomer; other non-hosts just replace
                // their lists with the same data.
                SendCommand(PLAYER_LIST_COMMAND + " " + PlayersJson());
                SendCommand(OPTIONS_COMMAND + " " + JsonConvert.SerializeObject(CheckGameOption.OptionInfos));
            }
            RefreshPlayers();
        }

        private void Channel_UserLeft(object sender, UserNameEventArgs e)
        {
            RemovePlayer(e.UserId, false);
        }

        private void Channel_UserKicked(object sender, UserNameEventArgs e)
        {
            RemovePlayer(e.UserId, true);
        }

        /// <summary>
        /// A host who quits the platform is reported through UserQuitServer first; RemovePlayer
        /// then dissolves the room on non-hosts.
        /// </summary>
        private void Channel_UserQuitLobby(object sender, UserLeftLobbyEventArgs e)
        {
            if (e.UserId == hostUserId)
            {
                UserQuitServer?.Invoke(this, e);
            }
            RemovePlayer(e.UserId, false);
        }

        /// <summary>
        /// Own departure matters only when kicked; a non-host seeing the host leave leaves the room
        /// too; anyone else is dropped from the roster.
        /// </summary>
        private void RemovePlayer(long userId, bool kicked)
        {
            if (userId == ProgramConstants.UserId)
            {
                if (kicked)
                {
                    LeaveGameLobby();
                    WindowManager.Initialize().SendNotice("您已被房主踢出房间!", WebNoticeType.ToastWarn);
                }
                return;
            }
            if (userId == hostUserId && !isHost)
            {
                LeaveGameLobby();
                WindowManager.Initialize().SendNotice("房主已离开,房间已解散!", WebNoticeType.ToastWarn);
                return;
            }
            lock (locker)
            {
                players.RemoveAll(a => a.UserId == userId);
            }
            RefreshPlayers();
        }

        /// <summary>
        /// 把玩家列表发给房间页面；房主同时更新平台上的房间
        /// </summary>
        private void RefreshPlayers()
        {
            if (channel == null)
            {
                return;
            }
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.UpdatePlayerList, new RoomPlayers { Players = Copy(players) }, false);
            RoomChanged();
        }

        private PlayerInfo FindPlayer(long userId)
        {
            lock (locker)
            {
                return players.Find(a => a.UserId == userId);
            }
        }

        /// <summary>
        /// -1 marks side, color, team and starting location as unassigned.
        /// </summary>
        private static PlayerInfo NewPlayer(string name, string avatar, long userId, string customField)
        {
            return new PlayerInfo(name, avatar, userId) { CustomField = customField, SideId = -1, ColorId = -1, TeamId = -1, StartingLocation = -1 };
        }

        /// <summary>
        /// AI 的 id 为负数，房间里从 -1 起第一个没用过的
        /// </summary>
        private long NextAiId()
        {
            long id = -1;
            while (FindPlayer(id) != null)
            {
                id--;
            }
            return id;
        }

        /// <summary>
        /// Deep copy through a JSON round trip; the lock keeps the live list from changing while it
        /// is serialized.
        /// </summary>
        private List<PlayerInfo> Copy(List<PlayerInfo> list)
        {
            lock (locker)
            {
                return JsonConvert.DeserializeObject<List<PlayerInfo>>(JsonConvert.SerializeObject(list));
            }
        }

        private string PlayersJson()
        {
            lock (locker)
            {
                return JsonConvert.SerializeObject(players);
            }
        }

        #endregion

        #region 选项与地图

        public List<PlayerInfo> GetPlayers()
        {
            return Copy(players);
        }

        public List<GameOptionInfo> GetGameOptions()
        {
            return CheckGameOption.OptionInfos;
        }

        /// <summary>
        /// 匹配房间的选项：由平台给出，锁定后不再被地图预设或房主改动
        /// </summary>
        public void SetGameOptions(List<GameOptionInfo> optionInfos)
        {
            CheckGameOption = new GameOptionDTO();
            foreach (var option in optionInfos ?? new List<GameOptionInfo>())
            {
                CheckGameOption.AddOption(option.Key, option.Value, true);
            }
        }

        /// <summary>
        /// Host only: updates the option, sends the whole list with OPTS so clients replace theirs,
        /// then refreshes the own page and saves and broadcasts.
        /// </summary>
        public void SetGameOption(GameOptionInfo gameOption)
        {
            if (channel == null || gameOption == null)
            {
                return;
            }
            if (!isHost)
            {
                RoomNotice("只有房主可以修改选项!");
                return;
            }
            CheckGameOption.AddOption(gameOption.Key, gameOption.Value);
            SendCommand(OPTIONS_COMMAND + " " + JsonConvert.SerializeObject(CheckGameOption.OptionInfos));
            ShowOptions();
            RoomChanged();
        }

        public void SetGameMaxPlayersOption(int maxPlayers)
        {
            // playerLimit changes locally for everyone; only a host of a non-matched room in a
            // room tells the platform, and the result is only logged.
            playerLimit = maxPlayers;
            if (isHost && !IsMatched && channel != null)
            {
                var response = GameApiComponent.SetRoomMaxPlayers(roomNo, maxPlayers);
                LoggerHelp.Debug($"set room max players:{roomNo},{maxPlayers},{response?.Success}");
            }
        }

        private void HandleOptionsCommand(long sender, string json)
        {
            // Non-hosts replace their option list with the host's.
            if (sender != hostUserId || isHost)
            {
                return;
            }
            CheckGameOption.OptionInfos = JsonConvert.DeserializeObject<List<GameOptionInfo>>(json);
            ShowOptions();
        }

        private void ShowOptions()
        {
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.UpdateGameOption, CheckGameOption, false);
        }

        /// <summary>
        /// 地图预设的选项（平台给出）叠加到当前选项上，锁定的选项不变
        /// </summary>
        private void LoadMapPreset()
        {
            var preset = GameApiComponent.GetMapPreset(mapSha1);
            if (preset == null || !preset.Success || preset.Data == null)
            {
                return;
            }
            foreach (var option in preset.Data)
            {
                if (CheckGameOption.GetOptionValue(option.Key) == null)
                {
                    CheckGameOption.OptionInfos.Add(option);
                }
                else
                {
                    CheckGameOption.AddOption(option.Key, option.Value);
                }
            }
        }

        /// <summary>
        /// 房主换地图：没有的地图先下载，下载完成后再换
        /// </summary>
        public void ChangeRoomMap(string mapSha1, string mode, string imageUrl, string name, string label)
        {
            if (channel == null || IsMatched)
            {
                return;
            }
            if (!isHost)
            {
                RoomNotice("只有房主可以更换地图!");
                return;
            }
            // Stored first so MapReady can apply it either right away, when the map is already
            // local, or once its download completes.
            pendingMapChange = new RoomChangeMap { MapSha1 = mapSha1, MapGameMode = mode, ImageUrl = imageUrl, MapName = name, Label = label };
            VerifyMapInfo(mapSha1, mode, true, false);
        }

        /// <summary>
        /// 地图是否在本地；不在且不只是检查时开始下载。changeMap 为真时，地图就绪后成为房间（不在房间时为创建页）的地图
        /// </summary>
        public bool VerifyMapInfo(string mapSha1, string mode, bool changeMap, bool onlyCheck, bool notice = true, int retries = 3)
        {
            if (mapLoader.GetMap(mode, mapSha1) != null)
            {
                if (changeMap)
                {
                    MapReady(mapSha1, mode, true);
                }
                return true;
            }
            // 同一张地图已在下载中
            if (onlyCheck || string.IsNullOrEmpty(mapSha1) || mapSha1 == syncMapSha1)
            {
                return false;
            }
            isDoingMapSync = true;
            syncMapSha1 = mapSha1;
            syncMapMode = mode;
            syncChangeMap = changeMap;
            if (notice)
            {
                WindowManager.Initialize().SendNotice("地图下载中,请稍候...", WebNoticeType.ToastWarn, channel == null);
            }
            // Saved as the sha1 plus .zip; the completion handler recovers the sha1 from that file
            // name. Retrying is enabled only when retries is positive.
            DownLoadUtil.Initialize().DownLoadStart(ProgramConstants.GameMapDownloadPath() + mapSha1 + ".zip", Config.Initialize().mapUrl + mapSha1 + ".zip", mapSha1, channel == null, DownloadTypeEnum.Map, "", retries > 0, retries);
            return false;
        }

        /// <summary>
        /// The tracked download takes priority; otherwise a finished download matching the room's
        /// current map only refreshes the display, without changing maps.
        /// </summary>
        private void DownLoadUtil_DownloadFileCompleted(object sender, DownloadFileCompletedEvent e)
        {
            if (e.DownloadType != DownloadTypeEnum.Map)
            {
                return;
            }
            // Relies on the sha1.zip naming used in VerifyMapInfo.
            string sha1 = Path.GetFileNameWithoutExtension(e.SaveFilePath);
            if (sha1 == syncMapSha1)
            {
                isDoingMapSync = false;
                syncMapSha1 = null;
                MapReady(sha1, syncMapMode, syncChangeMap);
            }
            else if (channel != null && sha1 == mapSha1)
            {
                MapReady(sha1, mapMode, false);
            }
        }

        private void DownLoadUtil_DownloadFailed(object sender, DownloadTypeEnum e)
        {
            // Failure events carry no sha1, so any map failure ends the tracked download.
            if (e != DownloadTypeEnum.Map || syncMapSha1 == null)
            {
                return;
            }
            isDoingMapSync = false;
            syncMapSha1 = null;
            WindowManager.Initialize().SendNotice("地图下载失败,请重试!", WebNoticeType.ToastWarn, channel == null);
        }

        /// <summary>
        /// Three cases: the room's own map loads and shows; for the host, a matching pending change
        /// is applied; outside a room the create page gets the map's details and preview, with 0
        /// players when the map is not found.
        /// </summary>
        private void MapReady(string sha1, string mode, bool changeMap)
        {
            if (channel != null && sha1 == mapSha1)
            {
                map = mapLoader.GetMap(mode, sha1);
                ShowMap();
            }
            else if (changeMap && channel != null)
            {
                if (isHost && pendingMapChange != null && pendingMapChange.MapSha1 == sha1)
                {
                    ApplyMapChange(pendingMapChange);
                }
            }
            else if (changeMap)
            {
                Map found = mapLoader.GetMap(mode, sha1);
                WindowManager.Initialize().SendToRenderer(ChannelMsgType.RoomChangeMap, new RoomMapInfo { MapSha1 = sha1, MapName = found?.Name, MapType = mode, MapMaxPlayers = found?.MaxPlayers ?? 0, StartingLocations = found?.startingLocations, MapPreviewBase64 = mapLoader.GetMapPrivewBase64(mode, sha1) }, true);
            }
        }

        /// <summary>
        /// 房主换地图：出生点与准备重置，新地图的预设叠加到选项上，告诉房间里的每个人
        /// </summary>
        private void ApplyMapChange(RoomChangeMap change)
        {
            Map newMap = mapLoader.GetMap(change.MapGameMode, change.MapSha1);
            // The map must be local, and nothing changes during a game.
            if (newMap == null || ProgramConstants.IsInGame)
            {
                return;
            }
            // Refused when the map holds fewer players than the room, e.g. a 2-player map with 3
            // in the room; pendingMapChange is kept in that case.
            if (newMap.MaxPlayers < players.Count)
            {
                RoomNotice("该地图的人数上限小于房间当前人数!");
                return;
            }
            pendingMapChange = null;
            SetMap(change.MapSha1, change.MapGameMode, change.ImageUrl, change.MapName, change.Label);
            LoadMapPreset();
            lock (locker)
            {
                foreach (var player in players)
                {
                    // Old starting locations may not exist on the new map; humans must ready
                    // again, AIs stay ready.
                    player.StartingLocation = -1;
                    player.Ready = player.IsAI;
                }
            }
            // Hosts ignore MAP, PLIST and OPTS, so the host updates its own page directly after
            // sending them.
            SendCommand(MAP_COMMAND + " " + JsonConvert.SerializeObject(change));
            SendCommand(PLAYER_LIST_COMMAND + " " + PlayersJson());
            SendCommand(OPTIONS_COMMAND + " " + JsonConvert.SerializeObject(CheckGameOption.OptionInfos));
            ShowMap();
            ShowOptions();
            RefreshPlayers();
        }

        private void HandleMapCommand(long sender, string json)
        {
            // Only non-hosts follow the host's map change.
            if (sender != hostUserId || isHost)
            {
                return;
            }
            RoomChangeMap change = JsonConvert.DeserializeObject<RoomChangeMap>(json);
            SetMap(change.MapSha1, change.MapGameMode, change.ImageUrl, change.MapName, change.Label);
            ShowMap();
            // The map is shown at once and downloaded if missing; changeMap is false because
            // SetMap already made it the room map.
            VerifyMapInfo(change.MapSha1, change.MapGameMode, false, false);
        }

        private void SetMap(string sha1, string mode, string imageUrl, string name, string label)
        {
            mapSha1 = sha1;
            mapMode = mode;
            mapImageUrl = imageUrl;
            mapName = name;
            mapLabel = label;
            map = mapLoader.GetMap(mode, sha1);
        }

        private bool HasMap()
        {
            // Repeats the local lookup while map is null, so a map that has reached the disk is
            // picked up lazily.
            map ??= mapLoader.GetMap(mapMode, mapSha1);
            return map != null;
        }

        private void ShowMap()
        {
            RoomMapInfo mapInfo = WithMap(new RoomMapInfo());
            mapInfo.MapPreviewBase64 = mapLoader.GetMapPrivewBase64(mapMode, mapSha1);
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.RoomChangeMap, mapInfo, false);
        }

        /// <summary>
        /// 房间地图的各项
        /// </summary>
        private T WithMap<T>(T mapInfo) where T : RoomMapInfo
        {
            mapInfo.MapName = mapName;
            mapInfo.MapSha1 = mapSha1;
            mapInfo.MapType = mapMode;
            mapInfo.ImageUrl = mapImageUrl;
            mapInfo.Label = mapLabel;
            mapInfo.MapMaxPlayers = HasMap() ? map.MaxPlayers : playerLimit;
            mapInfo.StartingLocations = HasMap() ? map.startingLocations : new List<NewPointInfo>();
            return mapInfo;
        }

        #endregion

        #region 聊天

        public void SendChatMessage(string message, WebNoticeType noticeType)
        {
            // Blank messages and messages outside a room are not sent.
            if (channel == null || string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            channel.SendChatMessage(message, noticeType);
        }

        private void Channel_MessageAdded(object sender, SocketMessageEventArgs e)
        {
            // Messages from ignored users are dropped; a sender no longer in the channel still
            // shows, without an avatar.
            ChannelUser user = ((Channel)sender).Users.Find(e.Message.SenderId);
            if (user != null && netUserData.IsIgnored(user.UserInfo.Ident))
            {
                return;
            }
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.SendChat, new GameLobbyChatInfo { UserId = e.Message.SenderId, UserName = e.Message.SenderName, Avatar = user?.UserInfo.Avatar, Msg = e.Message.Message, NoticeType = e.Message.TypeCode, RoomNo = roomNo }, false);
        }

        #endregion

        #region 房间命令与广播

        /// <summary>
        /// Exceptions from a handler, such as malformed JSON, are logged and swallowed so one bad
        /// message does not break the event; an unmatched message is only logged.
        /// </summary>
        private void Channel_CTCPReceived(object sender, ChannelCTCPEventArgs e)
        {
            try
            {
                foreach (var handler in ctcpCommandHandlers)
                {
                    if (handler.Handle(e.SenderId, e.Message))
                    {
                        return;
                    }
                }
                LoggerHelp.Info($"不能解析来自:{e.SenderId} 的房间命令:{e.Message}");
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"room command error:{e.Message},{ex}");
            }
        }

        /// <summary>
        /// 只有房主发来的通知才执行
        /// </summary>
        private void HandleHostNotification(long sender, Action handler)
        {
            if (sender == hostUserId)
            {
                handler();
            }
        }

        /// <summary>
        /// Skipped on the host itself as well as for other senders.
        /// </summary>
        private void HandleHostIntNotification(long sender, int value, Action<int> handler)
        {
            if (sender == hostUserId && !isHost)
            {
                handler(value);
            }
        }

        private void GetReadyNotification()
        {
            PlayerInfo me = FindPlayer(ProgramConstants.UserId);
            if (!isHost && me != null && !me.Ready)
            {
                RoomNotice("房主请求开始游戏,请准备!");
            }
        }

        private void StartFailedNotification(int errorCode)
        {
            RoomNotice($"房主开始游戏失败({errorCode})!");
        }

        private void SendCommand(string command)
        {
            // Does nothing when not in a room.
            channel?.SendCTCPMessage(command, QueuedMessageType.SYSTEM_MESSAGE, 0);
        }

        /// <summary>
        /// 房主：房间有变化时保存到平台并立即广播
        /// </summary>
        private void RoomChanged()
        {
            if (!isHost || IsMatched || channel == null)
            {
                return;
            }
            var response = GameApiComponent.SaveGameRoomInfo(BuildRoomInfo());
            if (response == null || !response.Success)
            {
                LoggerHelp.Warn($"save room error:{roomNo},{response?.ErrorMsg}");
            }
            BroadcastGame(false);
        }

        /// <summary>
        /// 在游戏广播频道发出房间：GAME 后 16 个以 ; 分隔、不能为空的字段，标志位依次为
        /// 锁定、有密码、删除、存档、排位、Ares
        /// </summary>
        private void BroadcastGame(bool delete)
        {
            Channel broadcastChannel = connectManager.FindChannel(gameCollection.GetGameBroadcastingChannelNameFromIdentifier(ClientConfiguration.Instance.LocalGame));
            // Taken once so the whole message uses the same channel even if Clear runs meanwhile.
            Channel room = channel;
            if (broadcastChannel == null || room == null)
            {
                return;
            }
            string flags = string.Concat(Flag(locked), Flag(isCustomPassword), Flag(delete), "0", Flag(playGameType == PlayGameType.Ladder), Flag(IsAres));
            // Every text field goes through Field; the capacity near the end is the map's own when
            // it is local, otherwise playerLimit.
            string message = string.Join(";", "R7", gameVersion, playerLimit, room.ChannelName, Field(roomName), flags, PlayersJson(), Field(mapName), Field(mapMode),
                tunnel.Address + ":" + tunnel.Port, "0", roomNo, Field(mapSha1), HasMap() ? map.MaxPlayers : playerLimit, Field(mapImageUrl), Field(mapLabel));
            broadcastChannel.SendCTCPMessage("GAME " + message, QueuedMessageType.SYSTEM_MESSAGE, 0);
        }

        private static string Flag(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// 空字段会让整条广播被丢弃，以一个空格代替
        /// </summary>
        private static string Field(string value)
        {
            // Example: a null or empty map label is sent as one space.
            return string.IsNullOrEmpty(value) ? " " : value;
        }

        private GameRoomInfo BuildRoomInfo()
        {
            // Taken once so Players and UserNum describe the same roster; WithMap then adds the
            // map fields.
            List<PlayerInfo> roomPlayers = Copy(players);
            return WithMap(new GameRoomInfo
            {
                RoomNo = roomNo,
                RoomName = roomName,
                ChannelName = channel?.ChannelName,
                Mode = mapMode,
                MaxPlayers = playerLimit,
                GameVersion = gameVersion,
                Money = "10000",
                Players = roomPlayers,
                UserNum = roomPlayers.Count,
                RoomStatus = locked ? RoomStatus.Locked : RoomStatus.Open,
                IsHavePas = isCustomPassword,
                Password = isCustomPassword ? password : "",
                IsLadder = playGameType == PlayGameType.Ladder,
                ActiveTime = (int)UniversalUtil.GetUtcTime(),
                GameOption = CheckGameOption.OptionInfos
            });
        }

        private void RoomNotice(string message)
        {
            WindowManager.Initialize().SendNotice(message, WebNoticeType.ToastWarn, false);
        }

        #endregion

        #region 离开

        /// <summary>
        /// 离开房间：房主的房间解散，平台与隧道中心上离开，频道离开并移除，房间窗口关闭
        /// </summary>
        public void LeaveGameLobby()
        {
            // Order matters: the delete broadcast reads channel, so it runs before Clear; after
            // Clear, callbacks during the platform calls find no room and return.
            Channel room = channel;
            if (room == null)
            {
                return;
            }
            if (isHost && !IsMatched)
            {
                BroadcastGame(true);
                GameApiComponent.SaveGameRoomInfo(new GameRoomInfo { RoomNo = roomNo, RoomStatus = RoomStatus.Dissolution });
            }
            Clear();
            GameApiComponent.LeaveRoom(roomNo);
            GameApiComponent.ExitTunnel(roomNo, isHost);
            room.Leave();
            GameLeft?.Invoke(this, EventArgs.Empty);
            _ = WindowManager.Initialize().WindowSize(new OptionInfo { Window = "createroom", Size = "hide" });
        }

        /// <summary>
        /// 丢下房间的状态（加入失败后，或离开时）
        /// </summary>
        public void Clear()
        {
            Channel room = channel;
            channel = null;
            // Disposing stops further ticks; a tick already running finds channel null and skips
            // the broadcast.
            broadcastTimer?.Dispose();
            broadcastTimer = null;
            autoStartCancellation?.Cancel();
            autoStartCancellation = null;
            if (room != null)
            {
                room.CTCPReceived -= Channel_CTCPReceived;
                room.UserAdded -= Channel_UserAdded;
                room.UserLeft -= Channel_UserLeft;
                room.UserKicked -= Channel_UserKicked;
                room.UserQuitLobby -= Channel_UserQuitLobby;
                room.MessageAdded -= Channel_MessageAdded;
                // The room channel is also removed from the connection manager, not only unhooked.
                connectManager.RemoveChannel(room);
            }
            lock (locker)
            {
                players = new List<PlayerInfo>();
            }
            CheckGameOption = new GameOptionDTO();
            pendingMapChange = null;
            isDoingMapSync = false;
        }

        public void Dispose()
        {
            // Undoes Initialize before dropping the room state.
            DownLoadUtil.Initialize().DownloadFileCompleted -= DownLoadUtil_DownloadFileCompleted;
            DownLoadUtil.Initialize().DownloadFailed -= DownLoadUtil_DownloadFailed;
            Clear();
        }

        #endregion
    }
}
