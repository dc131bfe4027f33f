/*
 * Bridges the Electron renderer windows and the game client. It opens, sizes, shows and closes the
 * named browser windows kept in windowMaps, turns IPC messages from the renderer into lobby, room,
 * download and update actions, and queues messages back to the windows. Two background loops drain
 * the ordinary and major send queues only while the bridge is up and the renderer's heartbeat is
 * recent, and a third loop sends heartbeats to the main window. Initialize returns the single
 * instance, and Start must then be called to register the IPC handlers.
 */
using CncElectron.Domain;
using CncElectron.Domain.Component;
using CncElectron.Entities;
using CncElectron.Entities.Response;
using ClientCore;
using ClientCore.Game;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CncElectron
{
    public class WindowManager
    {
        private static WindowManager instance;
        /// <summary>
        /// Returns the same instance on every call after the first; only the first call also starts
        /// the background send loops.
        /// </summary>
        public static WindowManager Initialize()
        {
            if (instance == null)
            {
                instance = new WindowManager();
                return instance;
            }
            return instance;
        }
        /// <summary>
        /// need show window name list
        /// </summary>
        private List<string> NeedShowWindows = new List<string>() { "main", "createroom" };
        /// <summary>
        /// need change size window name list
        /// </summary>
        private List<string> NeedChangeSizeWindows = new List<string>() { "main" };
        /// <summary>
        /// all window infos
        /// </summary>
        public static Dictionary<string, int> windowMaps = new Dictionary<string, int>();
        /// <summary>
        /// Serializes SendToRenderer, so windows are looked up and messages queued one call at a
        /// time.
        /// </summary>
        private object locker = new object();
        /// <summary>
        /// Serializes SavePlayer, so two player changes from the renderer never reach the lobby at
        /// once.
        /// </summary>
        private object changeLock = new object();
        /// <summary>
        /// Fetched once by GetDisplayAsync and then reused, so sizes are always clamped to the
        /// primary display's work area as it was first read.
        /// </summary>
        private Display display;
        /// <summary>
        /// send to web Queue
        /// </summary>
        private ConcurrentQueue<SendToWebInfo> SenderToWebQueue = new ConcurrentQueue<SendToWebInfo>();
        /// <summary>
        /// send to web major Queue
        /// major type : update player list, join game, quick join game
        /// </summary>
        private ConcurrentQueue<SendToWebInfo> MajorSenderToWebQueue = new ConcurrentQueue<SendToWebInfo>();
        /// <summary>
        /// last quick join info
        /// </summary>
        public JoinGameInfo lastQuickJoinInfo;
        /// <summary>
        /// quick join limit tries
        /// </summary>
        public int QuickJoinLimitTries;
        /// <summary>
        /// last web heartbit time
        /// </summary>
        private long lastHeart;
        /// <summary>
        /// heart timeout longest
        /// </summary>
        private const int heartTimeOut = 30;

        /// <summary>
        /// connect game channel timer
        /// </summary>
        private System.Timers.Timer GAME_CHANNEL_CONNECT_TIMER;

        /// <summary>
        /// Windows are hidden while the game process starts and shown again when it exits; both
        /// handlers go through OperateAllWindows.
        /// </summary>
        private WindowManager()
        {
            Task.Run(() => StartQueue());
            Task.Run(() => StartMajorQueue());
            GameProcessLogic.GameProcessStarting += () => OperateAllWindows(WindowStatus.Hide);
            GameProcessLogic.GameRunasProcessExited += () => OperateAllWindows(WindowStatus.Show);
        }
        /// <summary>
        /// send queue
        /// </summary>
        private void StartQueue()
        {
            // Seeded at start, so the queues may send before the first web heartbeat arrives, for
            // up to heartTimeOut in GetUtcTime's units.
            lastHeart = UniversalUtil.GetUtcTime();

            while (true)
            {
                try
                {
                    // Sends at most one message per 50 ms pass, and only while the bridge is up
                    // and a heartbeat came within heartTimeOut. When the gap equals heartTimeOut
                    // exactly, nothing is sent and nothing is dropped.
                    if (SenderToWebQueue.Count > 0 && ProgramConstants.BridgeSuccess && UniversalUtil.GetUtcTime() - lastHeart < heartTimeOut)
                    {
                        SenderToWebQueue.TryDequeue(out SendToWebInfo sendInfo);
                        Electron.IpcMain.Send(sendInfo.browserWindow, sendInfo.channel, sendInfo.sendChannelMsg);
                    }
                    // While the renderer is unreachable and more than 200 messages wait, the
                    // oldest is dropped on each pass. A backlog of 250 shrinks by one every 50 ms
                    // until 200 remain; while the renderer is reachable nothing is dropped.
                    if (SenderToWebQueue.Count > 200)
                    {
                        if (!ProgramConstants.BridgeSuccess || UniversalUtil.GetUtcTime() - lastHeart > heartTimeOut)
                        {
                            SenderToWebQueue.TryDequeue(out _);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelp.Error(string.Format("send to web queue error：{0}", ex));
                }
                Thread.Sleep(50);
            }
        }
        /// <summary>
        /// major section send queue
        /// </summary>
        private void StartMajorQueue()
        {
            // Follows the same rules as StartQueue on its own queue, so player list and join
            // messages are not held behind a backlog of ordinary ones.
            while (true)
            {
                try
                {
                    if (MajorSenderToWebQueue.Count > 0 && ProgramConstants.BridgeSuccess && UniversalUtil.GetUtcTime() - lastHeart < heartTimeOut)
                    {
                        MajorSenderToWebQueue.TryDequeue(out SendToWebInfo sendInfo);
                        Electron.IpcMain.Send(sendInfo.browserWindow, sendInfo.channel, sendInfo.sendChannelMsg);
                    }
                    if (MajorSenderToWebQueue.Count > 200)
                    {
                        if (!ProgramConstants.BridgeSuccess || UniversalUtil.GetUtcTime() - lastHeart > heartTimeOut)
                        {
                            MajorSenderToWebQueue.TryDequeue(out _);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelp.Error(string.Format("send to web queue error：{0}", ex));
                }
                Thread.Sleep(50);
            }
        }
        /// <summary>
        /// start event
        /// </summary>
        public void Start()
        {
            // Each message is a ChannelMsg whose JsonInfo is deserialized into the type the chosen
            // handler needs; message types not listed fall to the default and do nothing.
            Electron.IpcMain.On(IpcChannel.ToMainSyncMessage.ToString(), async (msg) =>
            {
                Console.WriteLine(string.Format("receive msg :{0}", msg));
                var channelMsg = JsonConvert.DeserializeObject<ChannelMsg>(msg.ToString());
                try
                {
                    switch (channelMsg.MsgType)
                    {
                        case ChannelMsgType.CreatRoom:

                            CreateRoom(JsonConvert.DeserializeObject<CreatRoomDTO>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.LaunchLobby:

                            EnterLobby();

                            break;
                        case ChannelMsgType.SizeLobby:

                            await ChangeWindowSizeAsync(JsonConvert.DeserializeObject<OptionInfo>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.ShowLobby:

                            await ShowModel(JsonConvert.DeserializeObject<OptionInfo>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.CloseLobby:

                            CloseWindow(JsonConvert.DeserializeObject<OptionInfo>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.OperateWindow:

                            // Not awaited, so the handler returns before the window is changed.
                            WindowSize(JsonConvert.DeserializeObject<OptionInfo>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.ModifyUserInfo:

                            ModfiyUserInfo(JsonConvert.DeserializeObject<LoginSuccessInfo>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.SavePlayer:

                            SavePlayer(JsonConvert.DeserializeObject<SavePlayerInfo>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.UpdateGameOption:

                            SetGameOption(JsonConvert.DeserializeObject<GameOptionInfo>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.LeaveRoom:

                            LeaveGameRoom();

                            break;
                        case ChannelMsgType.DownloadFile:

                            ProcessDownloadFile(JsonConvert.DeserializeObject<ReceiveDownLoadInfo>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.CheckOrUpdate:

                            var checkInfo = (JObject)JsonConvert.DeserializeObject(channelMsg.JsonInfo.ToString());
                            // A status of "1" starts an update download; anything else starts a
                            // check.
                            bool status = checkInfo["status"].ToString() == "1";
                            CheckOrUpdate(status);

                            break;
                        case ChannelMsgType.SendChat:

                            SendChatMsg(JsonConvert.DeserializeObject<SendChatMessage>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.RoomChangeMap:

                            ChangeRoomMap(JsonConvert.DeserializeObject<RoomChangeMap>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.OpenDefaultBrowser:

                            OpenDefaultBrowser(JsonConvert.DeserializeObject<OptionInfo>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.FindGamePath:

                            var findGameInfo = JsonConvert.DeserializeObject<StartFind>(channelMsg.JsonInfo.ToString());
                            FindGamePath(findGameInfo.Status);

                            break;
                        case ChannelMsgType.QuickJoinGame:
                            {
                                // A request from the renderer restarts the count that
                                // JoinLimitToQuickJoin uses to cap automatic retries.
                                QuickJoinLimitTries = 0;

                                QuickJoinGame(JsonConvert.DeserializeObject<JoinGameInfo>(channelMsg.JsonInfo.ToString()));

                            }
                            break;
                        case ChannelMsgType.GameReplay:

                            GameReplay(JsonConvert.DeserializeObject<GameReplayInfo>(channelMsg.JsonInfo.ToString()));

                            break;
                        case ChannelMsgType.ActiveStatusChange:

                            var activeInfo = (JObject)JsonConvert.DeserializeObject(channelMsg.JsonInfo.ToString());
                            // Convert.ToBoolean accepts only "True" or "False" text, in any case.
                            // Anything else throws and is logged by the catch below.
                            bool activeStatus = Convert.ToBoolean(activeInfo["status"].ToString());
                            ActiveStatusChange(activeStatus);

                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any handler error is logged with the raw message.
                    LoggerHelp.Error(string.Format("receive msg :{0},receive msg error :{1}", msg, ex));

                    if (channelMsg.MsgType.Equals(ChannelMsgType.StartGame))
                    {
                        Electron.Dialog.ShowErrorBox("启动错误", ex.Message);
                    }
                }
                finally
                {
                    channelMsg = null;
                }
            });

            // Sends WebSyncHeartbeat to the main window every five seconds; the finally sleeps
            // even after a continue, so waiting for the bridge does not spin. The loop ends for
            // good once no "main" window is registered.
            Task.Run(() =>
            {
                while (true)
                {
                    try
                    {
                        if (!ProgramConstants.BridgeSuccess)
                        {
                            continue;
                        }
                        bool getMainId = windowMaps.TryGetValue("main", out int id);
                        if (!getMainId)
                        {
                            break;
                        }
                        Console.WriteLine("send to web heartbeat");
                        // Single throws when the stored id has no window; the catch logs it and
                        // the loop tries again on the next round.
                        var MainWindow = Electron.WindowManager.BrowserWindows.Where(a => a.Id == id).Single();
                        if (MainWindow != null)
                        {
                            Electron.IpcMain.Send(MainWindow, IpcChannel.WebSyncHeartbeat.ToString(), "");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(string.Format("Heartbeat:{0}", ex));

                        continue;
                    }
                    finally
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(5));
                    }
                }
            });
            // Each heartbeat from the renderer refreshes lastHeart, which keeps both send queues
            // flowing.
            Electron.IpcMain.On(IpcChannel.WebSyncHeartbeat.ToString(), (args) =>
            {
                Console.WriteLine("receive web heartbeat");

                lastHeart = UniversalUtil.GetUtcTime();
            });
        }

        /// <summary>
        /// open or jump into game room window
        /// </summary>
        /// <param name="optionInfo"></param>
        /// <returns></returns>
        private async Task ShowModel(OptionInfo optionInfo, bool jumpCheckShow = false)
        {
            // A registered window that still exists is reused; otherwise CreatRoomWindow makes a
            // new one.
            bool isGet = windowMaps.TryGetValue(optionInfo.Window, out int windowId);
            LoggerHelp.Debug($"receive message:{optionInfo.Window},mind:{windowId},isGet:{isGet}---------------");
            if (isGet)
            {
                var getWindow = Electron.WindowManager.BrowserWindows.Where(a => a.Id == windowId)?.FirstOrDefault();
                if (getWindow != null)
                {
                    var isShow = await getWindow.IsVisibleAsync();
                    // A visible window is only focused, unless jumpCheckShow asks for a reload, as
                    // manual joins and match acceptance do.
                    if (!jumpCheckShow && isShow)
                    {
                        getWindow.Focus();
                        return;
                    }
                    // The reused window's session cache is cleared before its new page loads.
                    await getWindow.WebContents.Session.ClearCacheAsync();

                    // Resizing is enabled only while the size and page are set, and is disabled
                    // again before the window is shown.
                    getWindow.SetResizable(true);

                    var display = await GetDisplayAsync();
                    // The requested size is clamped to the work area first; see getChangeSize.
                    getChangeSize(display, optionInfo.Width, optionInfo.Height, out int changeWidth, out int changeHeight);
                    getWindow.SetSize(changeWidth, changeHeight);

                    //skip to url or other process

                    string viewPath = "http://localhost:" + BridgeSettings.WebPort + optionInfo.Url;
                    // The page comes from the local web server on BridgeSettings.WebPort, with Url
                    // as its path.
                    getWindow.LoadURL(viewPath);

                    getWindow.Center();
                    getWindow.SetResizable(false);
                    getWindow.Show();
                    optionInfo = null;
                    return;
                }
            }
            await CreatRoomWindow(optionInfo);
        }

        /// <summary>
        /// create new window
        /// </summary>
        /// <returns></returns>
        private async Task CreatRoomWindow(OptionInfo optionInfo)
        {
            try
            {
                // Reserves the name with -1 until the real id is stored after creation. Add throws
                // for a name already present, so a second request for a registered window is
                // logged and dropped.
                windowMaps.Add(optionInfo.Window, -1);
            }
            catch (Exception ex)
            {
                LoggerHelp.Error(string.Format("CreatRoomWindow error:{0}", ex));
                return;
            }

            bool isGameRoom = optionInfo.Window == "createroom";
            //skip to url or other process
            string viewPath = "http://localhost:" + BridgeSettings.WebPort + optionInfo.Url;

            var display = await GetDisplayAsync();
            getChangeSize(display, optionInfo.Width, optionInfo.Height, out int changeWidth, out int changeHeight);

            // Created hidden at 200 by 200 and resized afterwards; only the room window is modal.
            var window = await Electron.WindowManager.CreateWindowAsync(new BrowserWindowOptions
            {
                Show = false,
                Width = 200,
                Height = 200,
                Frame = false,
                Center = true,
                UseContentSize = true,
                Transparent = true,
                Resizable = false,
                Maximizable = false,
                SkipTaskbar = false,
                Modal = isGameRoom

            }, viewPath);

            //sometimes the page is too big to solve it may be that it is modalized
            if (optionInfo.Window == "createroom")
            {
                // The room window becomes a child of the main window when main is registered.
                bool getMain = windowMaps.TryGetValue("main", out int mainId);
                if (getMain)
                {
                    var parentWindow = Electron.WindowManager.BrowserWindows.Where(a => a.Id == mainId).Single();
                    window.SetParentWindow(parentWindow);
                }
            }
            if (optionInfo.AlwaysOnTop)
            {
                window.SetAlwaysOnTop(true);
            }

            // Replaces the -1 placeholder; from here on the other methods can find the window.
            windowMaps[optionInfo.Window] = window.Id;

            window.SetSize(changeWidth, changeHeight);

            //ShowModalDialog
            if (isGameRoom)
            {
                // The room window is shown at once. Other windows wait for OnReadyToShow, which
                // also centres them.
                window.Show();
            }

            window.OnReadyToShow += () =>
            {
                window.Center();
                window.Show();
            };
            window.OnClose += () =>
            {
                window.SetParentWindow(null);
            };
            // Closing main or the room window leaves the game room. Every close unregisters the
            // name, so a later ShowModel creates the window anew.
            window.OnClosed += () =>
            {
                if (NeedShowWindows.Contains(optionInfo.Window))
                {
                    this.LeaveGameRoom();
                }
                window.SetParentWindow(null);
                windowMaps.Remove(optionInfo.Window);
            };
            // Maximize and restore are reported as WindowMaxStatus "1" and "0"; SendToRenderer
            // picks the target window from its isToMain flag.
            window.OnMaximize += () =>
            {
                SendToRenderer(ChannelMsgType.WindowMaxStatus, "1", false);
            };
            window.OnUnmaximize += () =>
            {
                SendToRenderer(ChannelMsgType.WindowMaxStatus, "0", true);
            };
        }

        /// <summary>
        /// close window
        /// </summary>
        private void CloseWindow(OptionInfo optionInfo)
        {
            try
            {
                // An empty window name quits the whole application.
                if (string.IsNullOrEmpty(optionInfo.Window))
                {
                    Electron.App.Exit();
                    return;
                }
                bool isGet = windowMaps.TryGetValue(optionInfo.Window, out int id);
                if (!isGet)
                {
                    return;
                }
                // Single throws when the id is stale; the catch below logs it.
                var willCloseWindow = Electron.WindowManager.BrowserWindows.Where(a => a.Id == id).Single();
                if (willCloseWindow != null)
                {
                    // Unregistered before Destroy, so the OnClosed handler's own Remove finds
                    // nothing left to remove.
                    windowMaps.Remove(optionInfo.Window);
                    willCloseWindow.Destroy();
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error(string.Format("CloseWindow error:{0}", ex));
            }
        }

        /// <summary>
        /// handle window
        /// </summary>
        /// <param name="optionInfo"></param>
        /// <returns></returns>
        public async Task WindowSize(OptionInfo optionInfo)
        {
            // Size picks the action: "min", "show", "max", "normal" or "hide". Other values do
            // nothing, and an unregistered name returns at once.
            bool isGet = windowMaps.TryGetValue(optionInfo.Window, out int id);
            if (!isGet)
            {
                return;
            }
            var mainWindow = Electron.WindowManager.BrowserWindows.Where(a => a.Id == id).Single();
            if (mainWindow == null)
            {
                return;
            }
            if (optionInfo.Size == "min")
            {
                mainWindow.Minimize();
            }

            if (optionInfo.Size == "show")
            {
                // An unfocused window is minimized and then shown; a focused one is just shown.
                var isFocus = await mainWindow.IsFocusedAsync();
                if (!isFocus)
                {
                    mainWindow.Minimize();
                    mainWindow.Show();
                }
                else
                {
                    mainWindow.Show();
                }
            }

            if (optionInfo.Size == "max")
            {
                mainWindow.Maximize();
            }

            if (optionInfo.Size == "normal")
            {
                mainWindow.Restore();
            }

            //just for merge channel
            if (optionInfo.Size == "hide")
            {
                // "hide" destroys the window and drops its name, so showing it again creates a new
                // one.
                mainWindow.Destroy();
                windowMaps.Remove(optionInfo.Window);
            }
        }

        /// <summary>
        /// change window size
        /// </summary>
        /// <param name="optionInfo"></param>
        /// <returns></returns>
        private async Task ChangeWindowSizeAsync(OptionInfo optionInfo)
        {
            bool isGet = windowMaps.TryGetValue(optionInfo.Window, out int id);
            if (!isGet)
            {
                return;
            }
            var getWindow = Electron.WindowManager.BrowserWindows.Where(a => a.Id == id).Single();
            if (getWindow == null)
            {
                return;
            }

            var display = await GetDisplayAsync();
            getChangeSize(display, optionInfo.Width, optionInfo.Height, out int changeWidth, out int changeHeight);

            // Resizing is enabled for the change. Afterwards only windows in
            // NeedChangeSizeWindows, that is main, stay resizable.
            getWindow.SetResizable(true);
            getWindow.SetMinimizable(true);

            // A minimum size is set only when both minimum values are positive.
            if (optionInfo.MiniHeight > 0 && optionInfo.MiniWidth > 0)
            {
                getWindow.SetMinimumSize(optionInfo.MiniWidth, optionInfo.MiniHeight);
            }
            getWindow.SetSize(changeWidth, changeHeight);

            if (!NeedChangeSizeWindows.Contains(optionInfo.Window))
            {
                getWindow.SetResizable(false);
            }
            // IsCenter re-centres the window after resizing.
            if (optionInfo.IsCenter)
            {
                getWindow.Center();
            }
        }

        /// <summary>
        /// get change size
        /// </summary>
        /// <param name="display"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="changeWidth"></param>
        /// <param name="changeHeight"></param>
        private void getChangeSize(Display display, int width, int height, out int changeWidth, out int changeHeight)
        {
            // Each side is clamped to the work area on its own. Example: a work area of 1920 by
            // 1040 and a request of 2000 by 900 give 1920 by 900.
            var workWidht = display.WorkAreaSize.Width;
            var workHeight = display.WorkAreaSize.Height;

            changeWidth = workWidht > width ? width : workWidht;
            changeHeight = workHeight > height ? height : workHeight;
        }

        /// <summary>
        /// get primary display
        /// </summary>
        /// <returns></returns>
        private async Task<Display> GetDisplayAsync()
        {
            // The primary display is fetched on the first call only.
            if (display == null)
            {
                display = await Electron.Screen.GetPrimaryDisplayAsync();
            }
            return display;
        }

        /// <summary>
        /// operate all window
        /// </summary>
        /// <param name="windowStatus"></param>
        public void OperateAllWindows(WindowStatus windowStatus)
        {
            // Statuses whose ToInt value is negative are ignored.
            if (windowStatus.ToInt() < 0)
            {
                return;
            }
            // Showing after a game when the player was kicked: the room window is detached from
            // main now and destroyed after the loop, and main is then shown.
            bool kickOut = windowStatus.Equals(WindowStatus.Show) && ProgramConstants.IsKickGame;
            BrowserWindow window = null;
            if (kickOut)
            {
                bool isGet = windowMaps.TryGetValue("createroom", out int id);
                if (isGet)
                {
                    window = Electron.WindowManager.BrowserWindows.Where(a => a.Id == id).Single();
                    if (window != null)
                    {
                        window.SetParentWindow(null);
                    }
                }
            }
            // The loop walks a copy of the map, because handlers on other threads may change
            // windowMaps during the pauses.
            foreach (var windowInfo in windowMaps.ToList())
            {
                try
                {
                    // Only main and the room window are touched.
                    if (!NeedShowWindows.Contains(windowInfo.Key))
                    {
                        continue;
                    }
                    // A stale id makes Single throw; the catch logs it and moves on to the next
                    // window.
                    var getWindow = Electron.WindowManager.BrowserWindows.Where(a => a.Id == windowInfo.Value).Single();
                    if (getWindow == null)
                    {
                        continue;
                    }
                    switch (windowStatus)
                    {
                        case WindowStatus.Min:
                            getWindow.Minimize();
                            break;
                        case WindowStatus.Show:
                            // A kicked player's room window is not shown again; it is destroyed
                            // after the loop.
                            if (ProgramConstants.IsKickGame && windowInfo.Key == "createroom")
                            {
                                break;
                            }
                            bool isMain = windowInfo.Key == "main";

                            getWindow.Center();

                            getWindow.Show();

                            if (isMain)
                            {
                                // Main becomes resizable when shown and is fixed again when
                                // hidden.
                                getWindow.SetResizable(true);
                            }
                            break;
                        case WindowStatus.Hide:
                            //this is main window status , when hide the window , re config 
                            if (windowInfo.Key == "main")
                            {
                                getWindow.SetResizable(false);
                            }
                            getWindow.Hide();
                            break;
                        case WindowStatus.Recover:
                            if (ProgramConstants.IsKickGame && windowInfo.Key == "createroom")
                            {
                                break;
                            }
                            getWindow.Restore();
                            break;
                    }
                    // Pauses half a second between windows, blocking the calling thread for about
                    // one second with main and the room window both registered.
                    System.Threading.Thread.Sleep(500);
                }
                catch (Exception ex)
                {
                    LoggerHelp.Error(string.Format("OperateAllWindows error:{0}", ex));
                }
            }
            if (kickOut && window != null)
            {
                // The kicked room window is destroyed and unregistered, and main is then shown
                // through WindowSize.
                window.Destroy();
                windowMaps.Remove("createroom");
                WindowSize(new OptionInfo { Size = "show", Window = "main" });
            }
        }

        /// <summary>
        /// login success handle
        /// </summary>
        /// <param name="loginSuccessInfo">userinfo</param>
        /// <returns></returns>
        public bool LoginSuccess(LoginSuccessInfo loginSuccessInfo)
        {
            try
            {
                // LoadingProcess is initialized first and the identity values follow; Connection's
                // CONNECT frame later reads them from ProgramConstants.
                LoadingProcess.Instance().Initialize();
                ProgramConstants.PLAYERNAME = loginSuccessInfo.NickName;
                ProgramConstants.UserId = loginSuccessInfo.UserId;
                ProgramConstants.Avatar = loginSuccessInfo.Avatar;
                ProgramConstants.Token = loginSuccessInfo.Token;
                ProgramConstants.IsAnchor = loginSuccessInfo.IsAnchor;
                ProgramConstants.CustomField = loginSuccessInfo.CustomField;
                if (ProgramConstants.Headers != null)
                {
                    // The old header dictionary is emptied before the new one replaces it, so any
                    // code still holding the old instance sees no headers. A null Headers from
                    // login is stored as it is, and Connection treats null as empty.
                    ProgramConstants.Headers.Clear();
                }
                ProgramConstants.Headers = loginSuccessInfo.Headers;
                LoggerHelp.Debug(string.Format("loginSuccessInfo:{0}", loginSuccessInfo.UserId));
                // Returns true only when every step finished; any exception is logged and gives
                // false.
                return true;
            }
            catch (Exception ex)
            {
                LoggerHelp.Error(string.Format("登录成功处理失败：{0}", ex));
            }
            return false;
        }
        /// <summary>
        /// modify userinfo
        /// </summary>
        /// <param name="loginSuccessInfo"></param>
        private void ModfiyUserInfo(LoginSuccessInfo loginSuccessInfo)
        {
            try
            {
                // Token and headers are left as they are; the new name, avatar and custom field go
                // out with the next CONNECT frame.
                ProgramConstants.PLAYERNAME = loginSuccessInfo.NickName;
                ProgramConstants.Avatar = loginSuccessInfo.Avatar;
                ProgramConstants.CustomField = loginSuccessInfo.CustomField;
            }
            catch (Exception ex)
            {
                LoggerHelp.Error(string.Format("修改信息失败：{0}", ex));
            }
        }

        /// <summary>
        /// create room
        /// </summary>
        /// <param name="createRoom"></param>
        private void CreateRoom(CreatRoomDTO createRoom)
        {
            LoggerHelp.Debug("创建房间");
            try
            {
                string message;
                // Creation is refused while in a room, while matching, or before the game channel
                // is joined, and the not-joined message wins over the other two. The room window
                // is then closed.
                if (LoadingProcess.Instance().netLobby.isInGameRoom || LoadingProcess.Instance().netLobby.isInMatchIng || !ProgramConstants.JoinGameChannelSuccess)
                {
                    if (!ProgramConstants.JoinGameChannelSuccess)
                    {
                        message = "正在连接服务器请稍后再试";
                    }
                    else
                    {
                        message = LoadingProcess.Instance().netLobby.isInGameRoom ? "您已经创建房间" : "您的游戏正在匹配中";
                    }

                    LoggerHelp.Debug("正在游戏或匹配中");
                    SendNoticeToWeb(new WebNotice { Type = WebNoticeType.ToastWarn, Msg = message, IsAuto = true });
                    CloseWindow(new OptionInfo { Window = "createroom" });
                    return;
                }
                // A failed version check closes the room window. Error code 230001 selects the
                // update message, and every other failure selects the generic one.
                var mValidate = GameApiComponent.VersionValidate();
                if (!mValidate.Success)
                {
                    message = mValidate.ErrorCode == 230001 ? "发现平台新版本，请更新!" : "版本校验异常,请稍候再试";
                    SendNotice(message, WebNoticeType.ToastWarn, 303);
                    CloseWindow(new OptionInfo { Window = "createroom" });
                    return;
                }
                // The lobby creates the room; when it reports failure, the room window is closed.
                bool isSuccess = LoadingProcess.Instance().netLobby.GameCreated(createRoom);
                if (!isSuccess)
                {
                    CloseWindow(new OptionInfo { Window = "createroom" });
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error(string.Format("创建房间错误：{0}", ex));
            }
        }

        /// <summary>
        /// enter lobby
        /// </summary>
        private void EnterLobby()
        {
            try
            {
                if (LoadingProcess.isAlreadyLoaded)
                {
                    // Only reads the lobby's isInitialize property, and only once loading has
                    // finished.
                    _ = LoadingProcess.Instance().netLobby.isInitialize;
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error(string.Format("进入大厅错误：{0}", ex));
            }
        }

        /// <summary>
        /// start game handle
        /// </summary>
        /// <param name="startGame"></param>
        /// <returns></returns>
        public async Task<ApiResponse<object>> StartGame(StartGame startGame)
        {
            LoggerHelp.Debug("开始游戏");
            ApiResponse<object> response = new ApiResponse<object>();
            try
            {
                // The game is locked before launching, and Status is passed to the launch
                // unchanged.
                LoadingProcess.Instance().netLobby.gameLobby.BtnLockGame_LeftClick();
                bool isSuccess = await LoadingProcess.Instance().netLobby.gameLobby.BtnLaunchGame_LeftClick(startGame.Status);
                // Success mirrors the launch result; an exception gives false.
                response.Success = isSuccess;
            }
            catch (Exception ex)
            {
                LoggerHelp.Error(string.Format("开始游戏错误：{0}", ex));
                response.Success = false;
            }
            return response;
        }

        /// <summary>
        /// join game room
        /// </summary>
        /// <param name="joinGameInfo"></param>
        /// <returns></returns>
        public async Task<ApiResponse<object>> JoinGame(JoinGameInfo joinGameInfo)
        {
            LoggerHelp.Debug("加入游戏");
            // Cleared so that ProcessJoinGameAsync treats this as a manual join and opens the room
            // window straight away.
            ProgramConstants.QuickJoinJame = false;
            return await ProcessJoinGameAsync(joinGameInfo);
        }

        /// <summary>
        /// process game join send void
        /// </summary>
        /// <param name="joinGameInfo"></param>
        /// <returns></returns>
        private async Task<ApiResponse<object>> ProcessJoinGameAsync(JoinGameInfo joinGameInfo, bool versionValidate = true)
        {
            ApiResponse<object> response = new ApiResponse<object>();
            try
            {
                string message = "";
                // A busy or not-joined state returns error code 10001 without touching any window;
                // see the finally below.
                if (LoadingProcess.Instance().netLobby.isInGameRoom || LoadingProcess.Instance().netLobby.isInMatchIng || !ProgramConstants.JoinGameChannelSuccess)
                {
                    message = !ProgramConstants.JoinGameChannelSuccess ? "正在连接服务器请稍后再试" : LoadingProcess.Instance().netLobby.isInGameRoom ? "您已加入游戏房间" : "您的游戏正在匹配中";
                    LoggerHelp.Debug("正在游戏或匹配中");
                    response.ErrorCode = 10001;
                    response.ErrorMsg = message;
                    return response;
                }
                Task showTask = null;
                if (!ProgramConstants.QuickJoinJame)
                {
                    // A manual join opens the room window while the version is being checked, and
                    // jumpCheckShow reloads it even if it is visible.
                    showTask = ShowModel(joinGameInfo, true);
                }
                // The check always starts but is awaited only when versionValidate is true. Quick
                // join passes false because QuickJoinGame has already checked once.
                var versionTask = GameApiComponent.VersionValidateAsync();
              
                if (versionValidate)
                {
                    var mValidate = await versionTask;
                    if (!mValidate.Success)
                    {
                        message = mValidate.ErrorCode == 230001 ? "发现平台新版本，请更新!" : "版本校验异常,请稍候再试";
                        // A version failure is code 10002.
                        response.ErrorCode = 10002;
                        response.ErrorMsg = message;
                        return response;
                    }
                }
                // The room is joined only once the version has passed.
                bool isSuccess = LoadingProcess.Instance().netLobby.JoinGameByRoomNo(joinGameInfo.GameRoomNo, joinGameInfo.Password, out string error);
                // The window task is awaited before answering, so the window exists before success
                // or failure is reported.
                if (showTask != null)
                {
                    await showTask;
                }

                if (isSuccess)
                {
                    Action process = null;
                    // For a quick join, the room window opens only when the lobby raises
                    // ShowGameRoom, and the handler removes itself after its first run.
                    process = async () =>
                        {
                            if (ProgramConstants.QuickJoinJame)
                            {
                                await ShowModel(joinGameInfo);
                            }
                            LoadingProcess.Instance().netLobby.ShowGameRoom -= process;
                        };
                    LoadingProcess.Instance().netLobby.ShowGameRoom -= process;
                    LoggerHelp.Debug("JoinGame监听process事件");
                    LoadingProcess.Instance().netLobby.ShowGameRoom += process;

                    response.Success = true;
                    return response;
                }
                // The lobby's error text becomes the error message, and Success stays false.
                response.ErrorMsg = error;
            }
            catch (Exception ex)
            {
                LoggerHelp.Error(string.Format("加入游戏错误：{0}", ex));
                // Unexpected errors give a generic network message.
                response.ErrorMsg = "网络开小差啦，稍后再试试吧";
            }
            finally
            {
                //quick join error not poped page
                if (!string.IsNullOrEmpty(response.ErrorMsg) && !ProgramConstants.QuickJoinJame && response.ErrorCode != 10001)
                {
                    // A failed manual join, other than a busy refusal with code 10001, destroys
                    // the room window through the "hide" action. Quick join failures leave the
                    // windows alone.
                    WindowSize(new OptionInfo() { Window = "createroom", Size = "hide" });
                }
            }
            return response;
        }

        /// <summary>
        /// quick join game
        /// </summary>
        /// <param name="joinGameInfo"></param>
        /// <returns></returns>
        private async void QuickJoinGame(JoinGameInfo joinGameInfo)
        {
            // async void, so callers cannot await it. Every exception is caught here, and the
            // result reaches the renderer only as a QuickJoinGame message.
            LoggerHelp.Debug("快速加入游戏");

            bool processSuccess = false;
            string msg = "未找到快速加入的房间";
            bool isHaveMapsha1 = !string.IsNullOrEmpty(joinGameInfo.Mapsha1);
            // Whether a map hash was given selects a search by hash or by version, and decides
            // whether a failure toast is shown.
            ProgramConstants.QuickJoinJameHavePas = isHaveMapsha1;
            QuickJoinStatus quickJoinStatus = QuickJoinStatus.Failure;
            try
            {
                var versionInfo = GameApiComponent.VersionValidate();
                if (!versionInfo.Success)
                {
                    msg = versionInfo.ErrorCode == 230001 ? "发现平台新版本，请更新!" : "版本校验异常,请稍候再试";
                    SendNotice(msg, WebNoticeType.ToastWarn, 303);
                    return;
                }
                if (LoadingProcess.Instance().netLobby.isInGameRoom || LoadingProcess.Instance().netLobby.isInMatchIng || !ProgramConstants.JoinGameChannelSuccess)
                {
                    msg = !ProgramConstants.JoinGameChannelSuccess ? "正在连接服务器请稍后再试" : LoadingProcess.Instance().netLobby.isInGameRoom ? "您已加入游戏房间" : "您的游戏正在匹配中";
                    LoggerHelp.Debug("正在游戏或匹配中");
                    return;
                }


                //quick join go on

                int tries = 0;
                // Set before the search so ProcessJoinGameAsync skips opening the window. JoinGame
                // clears it again, which stops this search at the next room.
                ProgramConstants.QuickJoinJame = true;
                // RetryQuickJoinLimit is true only for a search by version.
                ProgramConstants.RetryQuickJoinLimit = !isHaveMapsha1;
                lastQuickJoinInfo = joinGameInfo;

                // Runs up to three searches, each passed its try number. Every room found is tried
                // in turn; the first success ends the method, and an empty or failed search ends
                // the loop early.
                while (tries < 3)
                {
                    tries++;
                    var quickJoinInfo = isHaveMapsha1 ? GameApiComponent.GetQuickJoinRoomNosByMapSha1(tries, joinGameInfo.Mapsha1) : GameApiComponent.GetQuickJoinRoomNos(tries, joinGameInfo.Version);
                    if (!quickJoinInfo.Success)
                    {
                        quickJoinStatus = isHaveMapsha1 ? QuickJoinStatus.SearchByPwdFailure : QuickJoinStatus.Failure;
                        break;
                    }

                    var roomNos = quickJoinInfo.Data;
                    if (roomNos == null || roomNos.Count == 0)
                    {
                        quickJoinStatus = isHaveMapsha1 ? QuickJoinStatus.SearchByPwdFailure : QuickJoinStatus.Failure;
                        break;
                    }
                    foreach (var roomId in roomNos)
                    {
                        // When another join has cleared QuickJoinJame, the search stops without a
                        // toast; the finally still reports the failure status.
                        if (!ProgramConstants.QuickJoinJame)
                        {
                            return;
                        }
                        joinGameInfo.GameRoomNo = Convert.ToInt32(roomId);
                        joinGameInfo.Password = "";
                        var joinResponse = await ProcessJoinGameAsync(joinGameInfo, false);
                        // A rejected room ends the search on codes 10001 or 10002 or on the three
                        // lobby errors listed; any other failure moves on to the next room.
                        if (!joinResponse.Success)
                        {
                            msg = joinResponse.ErrorMsg;
                            LoggerHelp.Warn(string.Format("QuickJoinGame:{0},coed:{1}", msg, joinResponse.ErrorCode));
                            //version error and is limit can't to retry
                            if (joinResponse.ErrorCode == 10001 || joinResponse.ErrorCode == 10002)
                            {
                                quickJoinStatus = QuickJoinStatus.Failure;
                                return;
                            }
                            if (joinResponse.ErrorMsg == JoinErrorEnum.JOIN_IN_GAME_ROOM.ToString() || joinResponse.ErrorMsg == JoinErrorEnum.CHANNEL_DENIED_INGAME.ToString() || joinResponse.ErrorMsg == JoinErrorEnum.JOIN_GAME_ERROR.ToString())
                            {
                                quickJoinStatus = QuickJoinStatus.Failure;
                                return;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            processSuccess = true;
                            return;
                        }
                    }
                }
                // tries reaches 3 only after a third search. An earlier break keeps the last
                // room's error as the message. Example: search 1 returns rooms whose joins fail
                // with other errors and search 2 returns none, so tries is 2 and msg keeps the
                // last join error.
                if (tries >= 3)
                {
                    msg = "未找到快速加入的房间";
                    quickJoinStatus = isHaveMapsha1 ? QuickJoinStatus.SearchByPwdFailure : QuickJoinStatus.Failure;
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error(string.Format("快速加入游戏错误：{0}", ex));
            }
            finally
            {
                // Every path that did not join reports a status to the main window. The toast
                // appears only for a search by version that is still in quick-join mode.
                if (!processSuccess)
                {
                    if (ProgramConstants.QuickJoinJame && !isHaveMapsha1)
                    {
                        SendNotice(msg, WebNoticeType.ToastWarn);
                    }
                    SendToRenderer(ChannelMsgType.QuickJoinGame, new { Status = quickJoinStatus.ToInt() }, true);
                }
            }
        }

        /// <summary>
        /// limit to quick join
        /// </summary>
        public void JoinLimitToQuickJoin()
        {
            LoggerHelp.Warn("加入限制游戏");
            // Allows at most four automatic retries per request, since QuickJoinGame requests from
            // the renderer reset the count. Example: counts 0 to 3 each start another search, and
            // the fifth call reports failure instead.
            if (QuickJoinLimitTries >= 4)
            {
                SendNotice("未找到快速加入的房间", WebNoticeType.ToastWarn);
                SendToRenderer(ChannelMsgType.QuickJoinGame, new { Status = QuickJoinStatus.Failure.ToInt() }, true);
                return;
            }

            QuickJoinLimitTries++;
            QuickJoinGame(lastQuickJoinInfo);
        }

        /// <summary>
        /// add ai robot
        /// </summary>
        /// <param name="playerInfo"></param>
        private void SavePlayer(SavePlayerInfo playerInfo)
        {
            lock (changeLock)
            {
                try
                {
                    LoadingProcess.Instance().netLobby.gameLobby.CopyPlayerDataFromUI(playerInfo, playerInfo.HostOperation, false);
                }
                catch (Exception ex)
                {
                    LoggerHelp.Error(string.Format("添加ai机器人错误：{0}", ex));
                }
            }
        }

        /// <summary>
        /// set game option
        /// </summary>
        /// <param name="gameOption"></param>
        private void SetGameOption(GameOptionInfo gameOption)
        {
            LoadingProcess.Instance().netLobby.gameLobby.SetGameOption(gameOption);
        }

        /// <summary>
        /// leave room
        /// </summary>
        public void LeaveGameRoom()
        {
            try
            {
                // Leaves only when a lobby exists and the player is in a room; otherwise nothing
                // happens.
                if (LoadingProcess.Instance().netLobby != null && LoadingProcess.Instance().netLobby.isInGameRoom)
                {
                    Console.WriteLine("leave room..........");
                    LoadingProcess.Instance().netLobby.gameLobby.LeaveGameLobby();
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"leave room error :{ex}");
            }
        }

        /// <summary>
        /// send chat msg
        /// </summary>
        /// <param name="msg"></param>
        private void SendChatMsg(SendChatMessage msg)
        {
            try
            {
                // Empty messages are ignored.
                if (string.IsNullOrEmpty(msg.Message))
                {
                    return;
                }
                //html2txt
                var message = UniversalUtil.Html2Text(msg.Message);
                // Notice types below 2 become 1: 0 gives 1, and 3 stays 3.
                WebNoticeType noticeType = (WebNoticeType)(msg.NoticeType > 1 ? msg.NoticeType : 1);
                var netLobby = LoadingProcess.Instance().netLobby;
                // Outside a room the text goes to the lobby channel through the API; inside a room
                // it goes through the game lobby.
                if (!netLobby.isInGameRoom)
                {
                    GameApiComponent.SendChat(netLobby.LobbyChannelName, message, (int)noticeType, false);
                    return;
                }
                netLobby.gameLobby.SendChatMessage(message, noticeType);
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"SendChatMsg error :{ex}");
            }
        }

        /// <summary>
        /// change map
        /// </summary>
        /// <param name="changeInfo"></param>
        private void ChangeRoomMap(RoomChangeMap changeInfo)
        {
            try
            {
                LoadingProcess.Instance().netLobby.gameLobby.ChangeRoomMap(changeInfo.MapSha1, changeInfo.MapGameMode, changeInfo.ImageUrl, changeInfo.MapName, changeInfo.Label);
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"ChangeRoomMap error :{ex}");
            }
        }

        /// <summary>
        /// do game match operate
        /// </summary>
        /// <param name="operateInfo"></param>
        /// <returns></returns>
        public ApiResponse<object> ProcessGameMatchIng(MatchIngOperateInfo operateInfo)
        {
            ApiResponse<object> response = new ApiResponse<object>();
            try
            {
                // The busy check applies only to START; cancel, accept and deny go through in any
                // state.
                if (operateInfo.OperateType == MatchIngOperateEnum.START)
                {
                    if (LoadingProcess.Instance().netLobby.isInGameRoom || LoadingProcess.Instance().netLobby.isInMatchIng || !ProgramConstants.JoinGameChannelSuccess)
                    {
                        string message = !ProgramConstants.JoinGameChannelSuccess ? "正在连接服务器请稍后再试" : LoadingProcess.Instance().netLobby.isInGameRoom ? "您已加入游戏房间" : "您的游戏正在匹配中";
                        LoggerHelp.Debug("正在游戏或匹配中");
                        response.ErrorMsg = message;
                        return response;
                    }
                }
                // Runs before the switch, so the ShowGameRoom handler that ACCEPT adds below comes
                // after it.
                LoadingProcess.Instance().netLobby.ClearShowEvent();
                // Matching stays true after a started or accepted match. It becomes false when a
                // start fails, on cancel and on deny.
                bool isMatching = true;
                switch (operateInfo.OperateType)
                {
                    case MatchIngOperateEnum.START:
                        ProgramConstants.LastMatchIngType = operateInfo.GameType;
                        ProgramConstants.LastLadderStatus = operateInfo.Ladder;
                        response = GameApiComponent.StartMatching(operateInfo.GameType.ToInt(), operateInfo.Ladder);
                        if (!response.Success)
                        {
                            isMatching = false;
                            break;
                        }
                        break;
                    case MatchIngOperateEnum.CANCEL:
                        response = GameApiComponent.CancelMatching();
                        isMatching = false;
                        break;
                    case MatchIngOperateEnum.ACCEPT:
                        //this times will not be version
                        Action process = null;
                        process = async () =>
                        {
                            // jumpCheckShow reloads the room window even when it is already
                            // visible.
                            await ShowModel(operateInfo, true);
                            LoadingProcess.Instance().netLobby.ShowGameRoom -= process;
                        };
                        LoadingProcess.Instance().netLobby.ShowGameRoom -= process;
                        LoggerHelp.Debug("ProcessGameMatchIng监听process事件");
                        LoadingProcess.Instance().netLobby.ShowGameRoom += process;
                        // listen first: the last confirmation opens the room before its reply comes back
                        response = GameApiComponent.ConfirmCreatedMatching(true);
                        break;
                    case MatchIngOperateEnum.DENIED:
                        response = GameApiComponent.ConfirmCreatedMatching(false);
                        isMatching = false;
                        break;
                }
                LoadingProcess.Instance().netLobby.isInMatchIng = isMatching;
                if (response != null)
                {
                    // A reply that succeeded with HTTP 401 is reported as an authentication
                    // failure, while Success stays true.
                    if (response.Success && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response.ErrorMsg = "身份验证失败!";
                        return response;
                    }
                    else
                    if (response.Success)
                    {
                        return response;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error(string.Format("ProcessGameMatchIng error :{0}", ex));
            }
            // Any failure without its own message gets the generic one.
            if (string.IsNullOrEmpty(response.ErrorMsg))
            {
                response.ErrorMsg = "操作失败!";
            }
            return response;
        }

        /// <summary>
        /// process file download
        /// </summary>
        /// <param name="downLoadInfo"></param>
        private void ProcessDownloadFile(ReceiveDownLoadInfo downLoadInfo)
        {
            // Sign "game" starts or cancels the game download, and "replay" downloads a replay.
            // Any other sign is used as a map file name.
            try
            {
                //game download
                if ("game" == downLoadInfo.Sign)
                {
                    if (downLoadInfo.IsCancel)
                    {
                        // Cancelling returns without starting a download.
                        GameDownloadComponent.Initialize().Cancel(); 
                        return;
                    }
                    GameDownloadComponent.Initialize().StartDownloadGame();
                }
                else if ("replay" == downLoadInfo.Sign)
                {
                    //replay download
                    if (ProgramConstants.ReplayStatus)
                    {
                        // A second replay download is refused while ReplayStatus is set.
                        SendNotice("回放处理中", WebNoticeType.ToastWarn);
                        return;
                    }

                    string fileSavePath = ProgramConstants.GameReplayDownloadPath();
                    // The replay name is the last path segment without its extension, and the save
                    // path adds ".zip". Example: ".../abc.rep" gives "abc" and then "abc.zip".
                    string fileName = Path.GetFileNameWithoutExtension(downLoadInfo.DownLoadPath);
                    // The server checks the replay name first; on failure, its message is shown if
                    // it sent one.
                    var checkResp = GameApiComponent.ReplayCheck(fileName);
                    if (!checkResp.Success)
                    {
                        string message = "回放校验失败";
                        if (!string.IsNullOrEmpty(checkResp.ErrorMsg))
                        {
                            message = checkResp.ErrorMsg;
                        }
                        SendNotice(message, WebNoticeType.ToastWarn);
                        // A finished 100 percent progress is sent to main, so its replay progress
                        // display ends.
                        SendToRenderer(ChannelMsgType.DownloadFile, new ToWebDownLoadInfo { Total = 1, NowReceiveNum = 1, NowPercentage = "100.0", Sign = "replay" }, true);
                        return;
                    }

                    string savePath = fileSavePath + fileName + ".zip";
                    DownLoadUtil.Initialize().DownLoadStart(savePath, downLoadInfo.DownLoadPath, downLoadInfo.Sign, true, DownloadTypeEnum.Replay, downLoadInfo.Date);
                    // Set after the download starts; while it stays set, further replay downloads
                    // are refused.
                    ProgramConstants.ReplayStatus = true;
                }
                else
                {
                    string fileSavePath = ProgramConstants.GameMapDownloadPath();
                    // The sign becomes the file name, so the resulting path is checked to stay
                    // inside the map folder.
                    string savePath = fileSavePath + downLoadInfo.Sign + ".zip";
                    if (!IsInsideSaveFolder(fileSavePath, savePath))
                    {
                        LoggerHelp.Warn($"ProcessDownloadFile invalid sign :{downLoadInfo.Sign}");
                        return;
                    }

                    DownLoadUtil.Initialize().DownLoadStart(savePath, downLoadInfo.DownLoadPath, downLoadInfo.Sign, downLoadInfo.IsMain);
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"ProcessDownloadFile error :{ex}");
            }

        }

        /// <summary>
        /// whether the path stays inside the folder that the save folder prefix points to
        /// </summary>
        /// <param name="fileSavePath"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        private static bool IsInsideSaveFolder(string fileSavePath, string savePath)
        {
            // Appending "0" and taking the directory turns the prefix into a folder: "/data/maps/"
            // gives "/data/maps", and "/data/maps/m_" gives "/data/maps" as well. A null prefix
            // resolves against the current directory.
            string baseDir = Path.GetDirectoryName(Path.GetFullPath((fileSavePath ?? "") + "0"));
            // The trailing separator keeps "/data/maps2/a.zip" from matching "/data/maps".
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            // Compared case-insensitively after ".." is resolved. Sign "a" gives
            // "/data/maps/a.zip" and passes; sign "../b" gives "/data/b.zip" and fails.
            return Path.GetFullPath(savePath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// check version or update
        /// </summary>
        /// <param name="isUpdate"></param>
        private void CheckOrUpdate(bool isUpdate)
        {
            try
            {
                // true downloads the update only when updateType is DIRECT_UPDATE; false starts a
                // check without awaiting it.
                if (isUpdate)
                {
                    //isForceUpdate as type
                    if (AutoUpdateComponent.updateType == UpdateTypeEnum.DIRECT_UPDATE)
                    {
                        Electron.AutoUpdater.DownloadUpdateAsync();
                    }
                }
                else
                {
                    //耗时步骤、方面的话 不在此执行

                    AutoUpdateComponent.AutoUpdateAsync();
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"CheckOrUpdate error :{ex}");
            }
        }

        /// <summary>
        /// sned value to renderer
        /// </summary>
        /// <param name="channelMsgType">msgtype</param>
        /// <param name="sendInfo">info</param>
        /// <param name="isToMain">is to main</param>
        public void SendToRenderer(ChannelMsgType channelMsgType = ChannelMsgType.None, object sendInfo = null, bool isToMain = false, string windowName = "", bool isJump = false)
        {
            try
            {
                // One call at a time builds and queues its message.
                lock (locker)
                {
                    SendChannelMsg sendChannelMsg = new SendChannelMsg
                    {
                        MsgType = channelMsgType,
                        JsonInfo = JsonConvert.SerializeObject(sendInfo)
                    };
                    // These three types are never sent to a window.
                    switch (channelMsgType)
                    {
                        case ChannelMsgType.CreatRoom:
                        case ChannelMsgType.SizeLobby:
                        case ChannelMsgType.ShowLobby:

                            break;
                        default:

                            // Without an explicit name, isToMain picks "main" or "createroom".
                            // Example: isToMain false with no name targets "createroom", and when
                            // that window is not registered the message is dropped.
                            windowName = string.IsNullOrEmpty(windowName) ? (isToMain ? "main" : "createroom") : windowName;
                            bool isGet = windowMaps.TryGetValue(windowName, out int roomId);
                            if (!isGet)
                            {
                                return;
                            }
                            var window = Electron.WindowManager.BrowserWindows.Where(a => a.Id == roomId).FirstOrDefault();
                            // Messages are also dropped, not delayed, while a game is running.
                            if (window != null && !ProgramConstants.IsInGame)
                            {
                                SendToWebInfo sendToWebInfo = new SendToWebInfo
                                {
                                    sendChannelMsg = sendChannelMsg,
                                    channel = IpcChannel.WebSyncFromElectron.ToString(),
                                    browserWindow = window
                                };

                                // Player list, join and quick join messages go to the major queue;
                                // everything else goes to the ordinary one.
                                if (channelMsgType == ChannelMsgType.UpdatePlayerList || channelMsgType == ChannelMsgType.JoinGame || channelMsgType == ChannelMsgType.QuickJoinGame)
                                {
                                    MajorSenderToWebQueue.Enqueue(sendToWebInfo);
                                    return;
                                }
                                SenderToWebQueue.Enqueue(sendToWebInfo);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error(string.Format("发送消息错误：{0}", ex));
            }
        }

        /// <summary>
        /// send a web notice to renderer
        /// </summary>
        /// <param name="webNotice"></param>
        /// <param name="optionInfo"></param>
        /// <param name="isMain"></param>
        public void SendNoticeToWeb(WebNotice webNotice, OptionInfo optionInfo = null, bool isMain = true)
        {
            // A null notice is ignored. An optionInfo is applied first through WindowSize, without
            // waiting for it.
            if (webNotice == null)
            {
                return;
            }
            if (optionInfo != null)
            {
                WindowSize(optionInfo);
            }
            // Notices always go through SendToRenderer as SendWebNotice, to main unless isMain is
            // false.
            SendToRenderer(ChannelMsgType.SendWebNotice, webNotice, isMain, isJump:true);
        }

        /// <summary>
        /// to web error page
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="isMain"></param>
        public void SendNotice(string msg, WebNoticeType type, bool isMain)
        {
            // This overload leaves Code unset; the other overload carries a hint code.
            SendNoticeToWeb(new WebNotice
            {
                Type = type,
                IsAuto = true,
                Msg = msg
            }, isMain: isMain);
        }

        /// <summary>
        /// to web error page
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="isMain"></param>
        public void SendNotice(string msg, WebNoticeType type = WebNoticeType.ToastWarn, int hintCode = 0, bool isMain = true)
        {
            SendNoticeToWeb(new WebNotice
            {
                Type = type,
                IsAuto = true,
                Code = hintCode,
                Msg = msg
            }, isMain: isMain);
        }

        /// <summary>
        /// open web default browser
        /// </summary>
        /// <param name="optionInfo"></param>
        private void OpenDefaultBrowser(OptionInfo optionInfo)
        {
            try
            {
                // An empty URL is ignored.
                if (string.IsNullOrEmpty(optionInfo.Url))
                {
                    return;
                }
                Electron.Shell.OpenExternalAsync(optionInfo.Url);
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"OpenDefaultBrowser error:{ex}");
            }
        }
        /// <summary>
        /// true starts a search and sends the result to the "settingmodal" window; false only sets
        /// Start to false. As async void, it reports results only through that renderer message.
        /// </summary>
        private async void FindGamePath(bool isStart)
        {
            if (isStart)
            {
                FindFileComponent.Start = true;
                var result = await FindFileComponent.FindGameFilePath();
                SendToRenderer(ChannelMsgType.FindGamePath, result, false, "settingmodal");
                // Clearing the result does not change the sent message, because SendToRenderer has
                // already serialized it into JSON.
                result.Clear();
            }
            else
            {
                FindFileComponent.Start = false;
            }
        }

        /// <summary>
        /// game replay
        /// </summary>
        /// <param name="gameReplayInfo"></param>
        private void GameReplay(GameReplayInfo gameReplayInfo)
        {
            GameReplayComponent.Initialize().StartReplay(gameReplayInfo.Name);
        }
        private void ActiveStatusChange(bool status)
        {
            // On activation without a joined game channel, it subscribes once and, if no timer
            // exists, starts one that retries every 3 seconds until JoinGameChannelSuccess. When a
            // timer already runs, only the single subscribe happens. Deactivation leaves the game
            // channel.
            if (status)
            {
                if (ProgramConstants.JoinGameChannelSuccess)
                {
                    LoggerHelp.Debug($"ActiveStatusChange JoinGameChannelSuccess >>>>>");
                    return;
                }
                if (LoadingProcess.Instance().netLobby == null)
                {
                    return;
                }
                LoadingProcess.Instance().netLobby.SubGameChannel();
                if (GAME_CHANNEL_CONNECT_TIMER == null)
                {
                    GAME_CHANNEL_CONNECT_TIMER = new System.Timers.Timer { Interval = 3000 };
                    GAME_CHANNEL_CONNECT_TIMER.Elapsed += (sender, e) =>
                    {
                        if (ProgramConstants.JoinGameChannelSuccess)
                        {
                            LoggerHelp.Debug($"GAME_CHANNEL_CONNECT_TIMER stop >>>>>");
                            GAME_CHANNEL_CONNECT_TIMER.Stop();
                            // Nulled so that a later activation can start a new timer.
                            GAME_CHANNEL_CONNECT_TIMER = null;
                            return;
                        }
                        LoadingProcess.Instance().netLobby.SubGameChannel();
                    };
                    GAME_CHANNEL_CONNECT_TIMER.Start();
                    return;
                }
            }
            else
            {
                LoadingProcess.Instance().netLobby.LeaveGameChannel();
            }
        }
    }
}
