/*
 * Checks, repairs and test-runs the game installation the platform launches. PerformCheck requires
 * gamemd.exe in the game path and, optionally, a saved readiness flag. It then compares a SHA-1 of
 * the local launcher files with a hash decrypted from the client configuration, re-extracts the
 * spawner and extension entries from the bundled archive on a mismatch, and moves stray top-level
 * files into a copy folder. PlayGameTest extracts the archives and starts a test game. Its exit
 * handler treats the presence of stats.dmp as success, stores that in the readiness settings and
 * reports it. The static IsAres flag carries the mode from the start of a test to its exit
 * handler.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ElectronNET.API;
using Ionic.Zip;
using CncElectron.Domain.Component;

namespace CncElectron.Domain
{
    using ClientCore;
    using ClientCore.FileUtils;
    using ClientCore.Game;
    using ClientCore.Settings;

    public class GameVerIficate
    {
        /// <summary>
        /// Shared instance, created on the first Initialize call and returned by every later call.
        /// </summary>
        private static GameVerIficate instance;
        /// <summary>
        /// Set by PlayGameTest and read later by the exit handler to choose the collection type and
        /// which readiness flags to store.
        /// </summary>
        private static bool IsAres;
        public static GameVerIficate Initialize()
        {
            if (instance == null)
            {
                instance = new GameVerIficate();
            }
            return instance;
        }
        /// <summary>
        /// Does nothing when gamemd.exe is not found. Otherwise the base archive is extracted
        /// first, and in Ares mode the Ares archive is extracted over it.
        /// </summary>
        public void PlayGameTest(bool isAres=false)
        {
            IsAres = isAres;
            if (!CheckGameFile(ProgramConstants.GamePath))
            {
                return;
            }
            ExtractZipFile(ProgramConstants.GetGameFileResourcePath(), ProgramConstants.GamePath);
            if (isAres)
            {
                try {
                    // Ares2.dll is deleted before the Ares archive is extracted. A failed delete
                    // is only logged, and the extraction still runs.
                    var ares2DllPath = ProgramConstants.GamePath + "Ares2.dll";
                    if (System.IO.File.Exists(ares2DllPath)) System.IO.File.Delete(ares2DllPath);
                }
                catch (Exception ex)
                {
                    LoggerHelp.Error(string.Format(" PlayGameTest error :{0}", ex));
                }
                ExtractZipFile(ProgramConstants.GetGameAresFileResourcePath(), ProgramConstants.GamePath);
            }
            UserIniSettings.Instance.SaveSettings(true);
            // Each handler unsubscribes itself on its first call, so subscribing again for every
            // test run does not stack handlers.
            GameProcessLogic.GameRunasProcessExited += GameProcessLogic_GameProcessTestExited;
            GameProcessLogic.GameProcessStarting += GameProcessLogic_GameProcessStarting;
            GameProcessLogic.StartGameProcess(true,   isAres ? GameStartTypeEnum.ARES: GameStartTypeEnum.RULES);

        }

        /// <summary>
        /// Removes any stats.dmp left by an earlier run before the game starts, so that a dump
        /// found after exit can only come from this run.
        /// </summary>
        private void GameProcessLogic_GameProcessStarting()
        {
            GameProcessLogic.GameProcessStarting -= GameProcessLogic_GameProcessStarting;
            var dumpFile = ProgramConstants.GamePath + "stats.dmp";
            if (File.Exists(dumpFile)) File.Delete(dumpFile);
        }

        /// <summary>
        /// The test counts as passed only when stats.dmp exists after the game exits. The file is
        /// then deleted so the next test starts clean.
        /// </summary>
        private void GameProcessLogic_GameProcessTestExited()
        {
            GameProcessLogic.GameRunasProcessExited -= GameProcessLogic_GameProcessTestExited;
            var dumpFile = ProgramConstants.GamePath + "stats.dmp";
            FileInfo fileInformation= new FileInfo(dumpFile);
            var testStatus = false;
            if (fileInformation.Exists && fileInformation.Length>=0) 
            {
                testStatus = true;
                File.Delete(dumpFile); 
            } 
            // The collection report runs on a background task and its exceptions are swallowed, so
            // a failed report never blocks the settings update below.
            Task.Run(() => {
                try
                {
                    CollectType collectType;
                    if (IsAres)
                    {
                        collectType = testStatus ? CollectType.SUCCESS_ARES: CollectType.FAILED_ARES;
                    }
                    else
                    {
                        collectType = testStatus ? CollectType.SUCCESS_RA2 : CollectType.FAILED_RA2;
                    }
                    GameApiComponent.PlatformCollect(collectType, ProgramConstants.DeveiceId, "");
                }
                catch (Exception )
                {
                }

            });
            // An Ares test sets both the general and the Ares readiness flags. A normal test sets
            // only the general flag.
            if (IsAres)
            {
                UserIniSettings.Instance.ReadyCheckStatus.Value = testStatus;
                UserIniSettings.Instance.AresReadyCheckStatus.Value = testStatus;
            }
            else
            {
                UserIniSettings.Instance.ReadyCheckStatus.Value = testStatus;

            }
            UserIniSettings.Instance.SaveSettings(false);

            // hashStatus is recomputed at this point from the files on disk. gameMd carries the
            // test result.
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.READY_CHECK, new { hashStatus = CheckGameHashStatus(), gameMd = testStatus , isAres= IsAres }, true);
        }
       

        /// <summary>
        /// 获取云端游戏包hash
        /// </summary>
        /// <returns></returns>
        public string GetGameExeHash() {
            // The expected launcher hash is stored encrypted in the client configuration and is
            // decrypted here with the configured key.
            var gameHash = UniversalUtil.RSADecrypt(ClientConfiguration.Instance.PrivateKey, ClientConfiguration.Instance.GameClientHash);
            return gameHash;
        }
        /// <summary>
        /// 获取云端平台包hash
        /// </summary>
        /// <returns></returns>
        private string GetPlatromHash() {
            var platformHash = UniversalUtil.RSADecrypt(ClientConfiguration.Instance.PrivateKey, ClientConfiguration.Instance.PlatformHash);
            return platformHash;
        }

        /// <summary>
        /// The result is a concatenation of three hashes, not a hash of them: the wwwroot tree, the
        /// game resource archive and the game option file. It is compared as a whole string with
        /// GetPlatromHash.
        /// </summary>
        private string GetNowPlatromHash() {
            var platformHash =  Utilities.RecursiveCheckHash( ProgramConstants.GetWwwrootPath()) + Utilities.CalculateSha1ForFile(ProgramConstants.GetGameFileResourcePath()) + Utilities.CalculateSha1ForFile(ProgramConstants.GetGameOptionPath());
            return platformHash;
        }

        /// <summary>
        /// On a mismatch the background task waits 3 s, shows a notice, waits 5 s more and then
        /// exits the whole Electron app.
        /// </summary>
        private void CheckPlatformHash() {
            Task.Run(() => {
                var platformHash = GetNowPlatromHash();
                var hash = GetPlatromHash();
                if (platformHash != hash) {
                    Thread.Sleep(TimeSpan.FromSeconds(3));
                    WindowManager.Initialize().SendNotice("检测到平台文件被修改,将在5秒后自动退出平台!", WebNoticeType.SUCC);
                    Thread.Sleep(TimeSpan.FromSeconds(5));
                    Electron.App.Exit();
                }

            });
        }

        /// <summary>
        /// 获取本地游戏包hash
        /// </summary>
        /// <returns></returns>
        public string GetNowGameExeHash() {
            // Each of the four files is hashed with SHA-1. The hex strings are joined in a fixed
            // order and the joined string is hashed again. Changing the order or the file set
            // changes the result, so it would no longer match the configured hash.
            var gameExeHash = Utilities.CalculateSha1ForFile(ProgramConstants.GamePath + ClientConfiguration.Instance.GetGameExecutableName());
            var extensionsDll = Utilities.CalculateSha1ForFile(ProgramConstants.GamePath + ClientConfiguration.Instance.ExtensionsDll);
            var spawner2XDP = Utilities.CalculateSha1ForFile(ProgramConstants.GamePath + ClientConfiguration.Instance.Spawner2XDP);
            var spawnerXDP = Utilities.CalculateSha1ForFile(ProgramConstants.GamePath + ClientConfiguration.Instance.SpawnerXDP);
            var result = gameExeHash + extensionsDll + spawner2XDP + spawnerXDP;
            return Utilities.CalculateSha1ForString(result);
        }
        /// <summary>
        /// 校验游戏客户端hash
        /// </summary>
        /// <returns></returns>
        public bool CheckGameHashStatus() {
            // Exact, case-sensitive string comparison between the local hash and the configured
            // hash.
            var nowGameExeHash = GetNowGameExeHash();
            var gameExeHash = GetGameExeHash();
            return nowGameExeHash == gameExeHash;
        }
        /// <summary>
        /// 校验游戏客户端hash
        /// </summary>
        /// <returns></returns>
        public bool CheckGameHashStatus(string hash)
        {
            // Compares a hash supplied by the caller with the configured hash instead of hashing
            // local files.
            var result= hash == GetGameExeHash();
            return result;
        }
        /// <summary>
        /// 执行嗲吗检查 防止修改
        /// </summary>
        public bool PerformCheck(bool isDelay =true, bool checkReady = true, bool aresCheckReady = false,bool isMain=true) {
            // A missing game path returns false at once. The notice is sent after 5 s on a
            // background task, without blocking the caller.
            if (!CheckGameFile(ProgramConstants.GamePath)) {
                Task.Run(() => {
                    Thread.Sleep(TimeSpan.FromSeconds(5));
                    WindowManager.Initialize().SendNotice("检测到您未正确设置游戏路径，请进行设置!", WebNoticeType.NOT_READY, ingoreType.SETTING, true);
                });
                return false;
            }
            if (checkReady) {
                var ready = UserIniSettings.Instance.ReadyCheckStatus.Value;
                var aresready = UserIniSettings.Instance.AresReadyCheckStatus.Value;
                // Only the flag for the requested mode is checked. For example,
                // aresCheckReady=false with ready=false fails. aresCheckReady=true with
                // aresready=false fails even when ready is true.
                if ((!aresCheckReady && !ready) || (aresCheckReady && !aresready))
                {
                    // isMain only chooses the notice text, its ignore type and the last notice
                    // argument. Both branches return false.
                    if (isMain)
                    {
                        Task.Run(() =>
                        {
                            WindowManager.Initialize().SendNotice(aresCheckReady ? "检测到您未进行过Ares模式赛前准备!" : "检测到您未进行过赛前准备!", WebNoticeType.NOT_READY, ingoreType.PLAYGAME, true);
                        });
                    }
                    else
                    {
                        Task.Run(() =>
                        {
                            WindowManager.Initialize().SendNotice(aresCheckReady ? "检测到您未进行过Ares模式赛前准备!立即测试会自动退出当前房间!" : "检测到您未进行过赛前准备!", WebNoticeType.NOT_READY, ingoreType.PLAYGAMELOBBY, false);
                        });
                    }
                    return false;
                }

            }
            // The value returned is the hash status from before any repair. A mismatch still
            // returns false even though the repair below restores the files in the background.
            bool result = CheckGameHashStatus();
            Task repair = Task.CompletedTask;
            if (!result) {
                repair = Task.Run(() => {
                    // With onlyExe set, only archive entries whose names contain "-spawn",
                    // "extensions" or "spawner" are written, and they overwrite the existing
                    // files.
                    ExtractZipFile(ProgramConstants.GetGameFileResourcePath(), ProgramConstants.GamePath,true);
                    if (isDelay) {
                        Thread.Sleep(TimeSpan.FromSeconds(5));

                    }
                    WindowManager.Initialize().SendNotice("检测到游戏启动器已变更已修复!", WebNoticeType.SUCC);
                });
            }

            
            // Runs on every call that gets past the path and readiness checks, whatever the hash
            // result. Files in the top level of the game folder are moved, overwriting, into the
            // copy folder unless they have an ignored extension or are in GameRelatedFiles. A file
            // that fails is logged and the loop goes on. It waits for the repair, whose extraction
            // writes temporary files there.
            repair.ContinueWith(_ => {
                // Only the top level of the game folder is scanned. Subfolders, including the copy
                // folder, are left untouched.
                var files = Directory.GetFiles(ProgramConstants.GamePath);
                var status = false;
                foreach (var filePath in files)
                {
                    try
                    {

                        var suffix = Path.GetExtension(filePath);
                        // GetExtension returns the extension with its leading dot, for example
                        // ".ini", so the ignore list is matched against that form.
                        if (UniversalUtil.IgnoreFileSuffix.Contains(suffix)) continue;
                        var fileName = Path.GetFileName(filePath);

                        if (!UniversalUtil.GameRelatedFiles.Contains(fileName))
                        {
                            status = true;
                            var targetPath = ProgramConstants.GameGameFileCopy();
                            if (!Directory.Exists(targetPath))
                            {
                                Directory.CreateDirectory(targetPath);
                            }
                            // The folder path and the file name are joined by plain concatenation,
                            // so the path from GameGameFileCopy has to end with a separator.
                            var targetFilePath = targetPath + fileName;
                            File.Move(filePath, targetFilePath, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHelp.Error($"{ex}");
                    }
                }

                // status is set before the move is attempted. The notice is therefore shown when
                // any file qualified for moving, even if every move failed.
                if (status)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(5));
                    WindowManager.Initialize().SendNotice("检测到部分文件可能会影响游戏体验!相应文件已挪到游戏目录【" + ProgramConstants.GameFileCopy + "】文件夹下", WebNoticeType.SUCC);

                }

            });
            return result;
        }
        /// <summary>
        /// 解压遗传文件 到目录中
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="destDir"></param>
        public void ExtractZipFile(string zipFile, string destDir, bool onlyExe =false)
        {
            // Any exception, such as a missing or unreadable archive, is logged at debug level and
            // swallowed. Callers carry on as if extraction had finished.
            try
            {
                var result = ZipFile.IsZipFile(zipFile);
                using (var zip = ZipFile.Read(zipFile))
                {
                    foreach (var zipEntry in zip)
                    {
                        if (onlyExe) {
                            var fileName = zipEntry.FileName;
                            if (!(fileName.Contains("-spawn") || fileName.Contains("extensions")|| fileName.Contains("spawner")))
                            {
                                continue;
                            }
                        }
                        zipEntry.Extract(destDir, ExtractExistingFileAction.OverwriteSilently);
                    }
                }

            }
            catch (Exception ex)
            {

                LoggerHelp.Debug($"GameVerIficate ExtractZipFile error:{ex}");
            }
        }

        /// <summary>
        /// 验证游戏文件
        /// </summary>
        /// <param name="gamePath"></param>
        /// <returns></returns>
        public bool CheckGameFile(string gamePath)
        {
            // Only gamemd.exe in the top level of the folder is looked for. A folder that does not
            // exist throws, which is logged and returns false.
            try
            {
                if(string.IsNullOrEmpty(gamePath))
                {
                    return false;
                }
                var files = Directory.GetFiles(gamePath, "gamemd.exe");
                if (files.Length ==0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"CheckGameFile error:{ex}");
            }
            return false;

        }
    }
}
