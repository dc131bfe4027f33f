/*
 * Runs game replays in two ways. StartReplay asks the game API for a replay server, points
 * spawn.ini at it and launches the game in playback mode. The local path is driven by download
 * events: a finished Replay zip is extracted with a per-game password, the user files folder is
 * emptied, and the game's bin zip is requested. When that GameBin zip arrives for the same game
 * id, it is extracted and GlobalReplayManager serves the bin on a local tunnel before the game
 * starts. Extracted paths are collected for deletion when the game exits, and errors reset
 * ReplayStatus and notify the user.
 */
using ClientCore;
using ClientCore.Game;
using FileUtils = ClientCore.FileUtils;
using Ionic.Zip;
using ReplayCore.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CncElectron.Domain.Component
{
    /// <summary>
    /// game-replay回放相关功能
    /// </summary>
    public class GameReplayComponent
    {
        private static GameReplayComponent _instance;
        /// <summary>
        /// Assigned only by StartLocalReplay and cleaned after each replayed game exits.
        /// </summary>
        private GlobalReplayManager replayManager;
        /// <summary>
        /// Id of the last extracted Replay zip. A later GameBin zip is accepted only if its file
        /// name matches this id.
        /// </summary>
        private string lastReplayGameId;
        /// <summary>
        /// Returns one shared instance created on first call. The constructor is public, so any
        /// instance built directly subscribes its own handlers to the downloader.
        /// </summary>
        public static GameReplayComponent Initialize()
        {
            if (_instance == null)
            {
                _instance = new GameReplayComponent();
                return _instance;
            }
            return _instance;
        }

        /// <summary>
        /// Paths of extracted replay files, deleted and cleared when the replayed game exits.
        /// </summary>
        private List<string> replayConfigs = new List<string>();
        public GameReplayComponent()
        {
            DownLoadUtil.Initialize().DownloadFailed += GameReplayComponent_DownloadFailed;
            DownLoadUtil.Initialize().DownloadFileCompleted += GameReplayComponent_DownloadFileCompleted;
        }

        /// <summary>
        /// 下载回放数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void GameReplayComponent_DownloadFileCompleted(object sender, DownloadFileCompletedEvent e)
        {
            if (e.DownloadType != DownloadTypeEnum.Replay && e.DownloadType != DownloadTypeEnum.GameBin)
                return;
            // 新开线程进行解压，不然会导致下载线程阻塞
            Task.Run(() =>
            {
                // The static lock lets only one extraction run at a time. A GameBin zip that
                // finishes while its Replay zip is still being handled waits until that work,
                // including setting lastReplayGameId, is done.
                lock (locker)
                {
                    string zipFile = e.SaveFilePath;
                    try
                    {
                        // 下载完毕后进行回放解压
                        if (File.Exists(zipFile))
                        {
                            // The game id is the zip's file name without extension, so ".../G.zip"
                            // gives "G". The bin zip is saved under the same id, so both branches
                            // agree on it.
                            string gameId = Path.GetFileNameWithoutExtension(zipFile);
                            if (e.DownloadType == DownloadTypeEnum.Replay) //游戏时下载的回放数据
                            {
                                lastReplayGameId = gameId;
                                // The archive password is obtained per game id, so each replay zip
                                // opens with its own password.
                                string GamePassword = UniversalUtil.GetMapPassword(gameId);
                                using (ZipFile zip = ZipFile.Read(zipFile))
                                {
                                    zip.Password = GamePassword;
                                    foreach (ZipEntry zipEntry in zip)
                                    {
                                        if (!IsInsideDirectory(e.SaveDirectoryPath, zipEntry.FileName))
                                        {
                                            LoggerHelp.Error($"Extract replay skip entry:{zipEntry.FileName}");
                                            continue;
                                        }
                                        zipEntry.Extract(e.SaveDirectoryPath, ExtractExistingFileAction.OverwriteSilently);
                                        // The recorded path is built from GamePath and the entry
                                        // name, for deletion after the game exits.
                                        replayConfigs.Add(ProgramConstants.GamePath + zipEntry.FileName);
                                    }
                                }
                                File.Delete(zipFile);

                                // getDataBin saves into this folder, so emptying it before the bin
                                // download clears older bins and zips. The folder is recreated
                                // only if it already existed.
                                string userFilePath = ProgramConstants.ClientUserFilesPath;
                                if (Directory.Exists(userFilePath))
                                {
                                    Directory.Delete(userFilePath, true);
                                    Directory.CreateDirectory(userFilePath);
                                }
                                // e.Date becomes the folder part of the bin URL.
                                StartDownloadGameBin(gameId, e.Date);
                            }
                            else //下载的源文件
                            {
                                // The bin download is reported complete before the id check, so
                                // the renderer's replay progress is ended whichever way the check
                                // goes.
                                WindowManager.Initialize().SendToRenderer(ChannelMsgType.SendDownloadInfo, new ToWebDownLoadInfo
                                {
                                    Total = 1,
                                    NowReceiveNum = 1,
                                    NowPercentage = "100.0",
                                    Sign = "replay"
                                }, true, "", false);
                                // A bin whose name does not match the last replay is rejected, and
                                // the remembered id and ReplayStatus are cleared. The return ends
                                // only this task.
                                if (gameId != lastReplayGameId)
                                {
                                    lastReplayGameId = string.Empty;
                                    ProgramConstants.ReplayStatus = false;
                                    WindowManager.Initialize().SendNotice("回放数据错误,请重试");
                                    return;
                                }
                                // zipExtract deletes the bin zip itself. StartLocalReplay then
                                // expects gameId.bin under ClientUserFilesPath; if the zip did not
                                // supply it, the replay stops with a not-found notice.
                                zipExtract(e.SaveDirectoryPath, zipFile);
                                StartLocalReplay(gameId);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHelp.Error(string.Format("Extract replay file error:{0},zipFile:{1}", ex, zipFile));
                        // Any extraction or file error resets the replay state through
                        // processError.
                        processError("数据下载失败,请重试");
                    }
                }
            });
        }

        private void zipExtract(string saveDirectoryPath, string sourcePath)
        {
            using (ZipFile zip = ZipFile.Read(sourcePath))
            {
                foreach (ZipEntry zipEntry in zip)
                {
                    if (!IsInsideDirectory(saveDirectoryPath, zipEntry.FileName))
                    {
                        LoggerHelp.Error($"Extract replay skip entry:{zipEntry.FileName}");
                        continue;
                    }
                    zipEntry.Extract(saveDirectoryPath, ExtractExistingFileAction.OverwriteSilently);
                    // These paths are recorded from the actual save directory and the entry name.
                    replayConfigs.Add(Path.Combine(saveDirectoryPath, zipEntry.FileName));
                }
            }
            File.Delete(sourcePath);
        }

        private static bool IsInsideDirectory(string baseDir, string entryName)
        {
            // Applies the same containment test as the download component: full paths are compared
            // case-insensitively after the base gains a trailing separator, so entries that climb
            // out with "../" are rejected.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void GameReplayComponent_DownloadFailed(object sender, DownloadTypeEnum e)
        {
            // Replay and game-bin download failures are reported; other downloads are not ours.
            if (e != DownloadTypeEnum.Replay && e != DownloadTypeEnum.GameBin)
                return;
            processError("数据下载失败,请重试");
        }
        /// <summary>
        /// Clears the remembered game id and ReplayStatus, sends a final replay progress message at
        /// 100 percent and shows msg as a notice.
        /// </summary>
        private void processError(string msg = "数据下载失败,请重试")
        {
            lastReplayGameId = string.Empty;
            ProgramConstants.ReplayStatus = false;
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.SendDownloadInfo, new ToWebDownLoadInfo
            {
                Total = 1,
                NowReceiveNum = 1,
                NowPercentage = "100.0",
                Sign = "replay"
            }, true, "", false);
            WindowManager.Initialize().SendNotice(msg);
        }

        public void StartReplay(string gameId)
        {
            Task.Run(() =>
            {
                LoggerHelp.Debug("StartReplay gameId:" + gameId);
                // Requests data for the current user only. A null or unsuccessful response ends
                // the task silently, leaving spawn.ini untouched.
                var serverInfoResponse = GameApiComponent.GetReplayServerInfo(new List<long> { ProgramConstants.UserId }, gameId, false);

                if (serverInfoResponse == null || !serverInfoResponse.Success)
                {
                    return;
                }

                var serverResponse = serverInfoResponse.Data;
                string spawnIni = GetFilePath("spawn", ".ini");
                try
                {
                    // spawn.ini gets the server's IP and port for the tunnel, and the first slot's
                    // value as the connect port. With no slots, the index throws and the error is
                    // only logged.
                    ModifyIni(spawnIni, serverResponse.Port, serverResponse.Ip,
                        serverResponse.Solts[0].Solt);
                    var apiRes = GameApiComponent.ReplayStart(gameId);
                    if (!apiRes.Success)
                    {
                        WindowManager.Initialize().SendNotice(apiRes.ErrorMsg);
                        LoggerHelp.Error($"ReplayStart false ");
                        return;
                    }
                    // Launches the game directly with no replay manager, attaching the same exit
                    // handler as the local path.
                    ReplayManager_ServiceStarted();
                }
                catch (Exception ex)
                {
                    LoggerHelp.Error($"StartReplay error:{ex}");
                }
            });
        }

        private void StartDownloadGameBin(string gameId, string dataPrefix)
        {
            // With data prefix P and id G, the URL ends in "/P/G.zip" and the file is saved as
            // ClientUserFilesPath + "G.zip".
            string downloadUrl = Config.Initialize().gameDataUrl + $"/{dataPrefix}/{gameId}.zip";
            var filePath = getDataBin(gameId, true);
            DownLoadUtil.Initialize().DownLoadStart(filePath, downloadUrl, "", true, DownloadTypeEnum.GameBin, "", true, 3);
        }

        private string getDataBin(string gameId, bool isZip)
        {
            string suffix = isZip ? ".zip" : ".bin";
            // Uses plain concatenation, so ClientUserFilesPath must already end with a separator;
            // for id G this gives ...G.zip or ...G.bin.
            return ProgramConstants.ClientUserFilesPath + gameId + suffix;
        }

        private void StartLocalReplay(string gameId)
        {
            // Fixed local ports. The first is the replay manager's tunnel port; the second is
            // written as the spawn connect port and registered with the manager.
            int tunnelPort = 58689;
            int ddrawPort = 13928;
            string binFilePath = getDataBin(gameId, false);
            string spawnIni = GetFilePath("spawn", ".ini");
            try
            {
                // Without the extracted bin, the replay stops before spawn.ini or the manager are
                // touched.
                if (!File.Exists(binFilePath))
                {
                    processError("未找到回放数据");
                    return;
                }
                ModifyIni(spawnIni, tunnelPort, "127.0.0.1", ddrawPort);
                replayManager = GlobalReplayManager.Initialize();
                replayManager.RefreshData(binFilePath, spawnIni);
                replayManager.AddRequestTable((short)ddrawPort);
                // Removing before adding keeps a single subscription on the shared manager, even
                // after many local replays.
                replayManager.ServiceStarted -= ReplayManager_ServiceStarted;
                replayManager.ServiceStarted += ReplayManager_ServiceStarted;
                // The game launch is left to the ServiceStarted handler subscribed above.
                replayManager.Init(tunnelPort);
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"StartReplay error:{ex}");
                processError("回放数据错误,请重试");
            }
        }

        private void ReplayManager_ServiceStarted()
        {
            // 游戏进程启动并监听物理内存
            GameProcessLogic.StartGameProcess(true, GameStartTypeEnum.PLAYBACK);
            // A new exit subscription is added on each launch. The exit handler removes itself
            // first, so each launch gets exactly one cleanup.
            GameProcessLogic.GameRunasProcessExited += GameProcessLogic_GameRunasProcessExited;
        }

        private void GameProcessLogic_GameRunasProcessExited()
        {
            GameProcessLogic.GameRunasProcessExited -= GameProcessLogic_GameRunasProcessExited;
            Task.Run(() =>
            {
                ProgramConstants.ReplayStatus = false;
                if(replayConfigs.Count > 0)
                {
                    try
                    {
                        // If a delete throws, the remaining files are skipped and the list keeps
                        // all its entries, so they are tried again after the next replay.
                        foreach (var item in replayConfigs)
                        {
                            File.Delete(item);
                        }
                        replayConfigs.Clear();
                    }
                    catch (Exception ex)
                    {
                        LoggerHelp.Error($"GameProcessLogic_GameRunasProcessExited :{ex}");
                    }
                }
                if (replayManager != null)
                {
                    // Once a local replay has set the manager, it is cleaned after every replayed
                    // game exit.
                    replayManager.Clean();
                }
            });
        }

        private void ModifyIni(string path, int udpPort, string udpIp, int connectPort)
        {
            // The file at path is loaded, but the result is always written to GamePath +
            // "spawn.ini"; both callers pass that same file.
            FileUtils.IniFile ini = new FileUtils.IniFile(path);

            ini.SetIntValue("Settings", "Port", connectPort);
            ini.SetStringValue("Tunnel", "Ip", udpIp);
            ini.SetIntValue("Tunnel", "Port", udpPort);
            ini.WriteIniFile(ProgramConstants.GamePath + "spawn.ini");
        }

        private string GetFilePath(string name, string suffix)
        {
            return ProgramConstants.GamePath + name + suffix;
        }

        /// <summary>
        /// Static, so extraction is serialized across every instance.
        /// </summary>
        private static readonly object locker = new object();
    }
}
