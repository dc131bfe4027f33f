/*
 * Checks a server for a newer client version and runs one of two update paths, reporting status
 * and progress to the renderer window through WindowManager. AutoUpdateAsync works out the current
 * version from the settings file and the assembly version. It then asks GameApiComponent for the
 * newest version and picks a full or an incremental update from the server's type and the size of
 * the version gap. The full path drives Electron's AutoUpdater through handlers kept in static
 * fields, so a later call can detach them. The incremental path extracts an update tool and runs
 * it through one shared GeneralClientBootstrap. All state is static and shared by both paths.
 */
using System;
using ClientCore;
using System.Collections.Generic;
using GeneralUpdate.ClientCore;
using System.Threading;
using GeneralUpdate.ClientCore.Update;
using GeneralUpdate.ClientCore.Strategys;
using System.IO;
using GeneralUpdate.ClientCore.Models;
using Newtonsoft.Json;
using System.Threading.Tasks;
using ClientCore.Settings;
using Ionic.Zip;
using ElectronNET.API;
using ElectronNET.API.Entities;

namespace CncElectron.Domain.Component
{
    public class AutoUpdateComponent
    {
        /// <summary>
        /// Set on each check from the server's ClientType, then overridden to FullUpdate when the
        /// version gap is too large for the incremental path.
        /// </summary>
        public static UpdateTypeEnum updateType;
        /// <summary>
        /// Highest percentage sent to the renderer during the incremental download; EndProcess sets
        /// it back to 0 so the next download reports from the bottom again.
        /// </summary>
        static int lastPercentage = 0;
        /// <summary>
        /// Target version of the running check, set in AutoUpdateAsync and written to settings by
        /// GeneralClientBootstrap_ExcuteStrategyEnd; FullAutoUpdateAsync uses its own parameter of
        /// the same name instead.
        /// </summary>
        private static string newVersionStr;

        /// <summary>
        /// One bootstrap serves every call, so IncrementalUpdate removes its handlers after each
        /// run; otherwise they would fire once more for each earlier call.
        /// </summary>
        private static GeneralClientBootstrap generalClientBootstrap = new GeneralClientBootstrap();
        /// <summary>
        /// Peak speed reported during the current full download, reset after the 100% event.
        /// </summary>
        private static long btesPerSecond = 0;
        /// <summary>
        /// Raised once the full download reports 100%, carrying an estimated number of seconds that
        /// paces the timed progress bar.
        /// </summary>
        private static event EventHandler<DownloadActualProgressEvent> ActualProgress;
        /// <summary>
        /// These fields hold the lambdas last attached to Electron.AutoUpdater so the next
        /// FullAutoUpdateAsync call can detach them by reference; a newly written lambda would not
        /// match the attached one.
        /// </summary>
        private static Action<string> onError;
        private static Action onCheckingForUpdate;
        private static Action<UpdateInfo> onUpdateNotAvailable, onUpdateAvailable, onUpdateDownloaded;
        private static Action<ProgressInfo> onDownloadProgress;
        /// <summary>
        /// Returns without any renderer message when the server lists no versions or the listed
        /// version is not newer; only a failed validation or an exception reports status false.
        /// </summary>
        public static async Task AutoUpdateAsync()
        {
            LoggerHelp.Info("start check update!");
            // Must run before PlatformVersion is read below and before any handler writes it.
            UserIniSettings.Initialize(ClientConfiguration.Instance.SettingsIniName);
            //获取旧版本号
            var oldVersionStr = UserIniSettings.Instance.PlatformVersion.Value;
            // A stored value of exactly 9.9.9 skips this adjustment and is sent to the server as
            // it is; any other value is checked against the assembly version.
            if (string.IsNullOrEmpty(oldVersionStr)||!oldVersionStr.Equals("9.9.9")){
                var appVersion = Program.AssemblyVession.ToString();
                var versionParts = appVersion.Split(".");
                var revision= versionParts[versionParts.Length - 1];
                var appVersionStr = appVersion.Substring(0, appVersion.Length - revision.Length - 1);
                if (string.IsNullOrEmpty(oldVersionStr))
                {
                    oldVersionStr = appVersionStr;
                }
                else 
                {
                    // This block sits outside the try, so a stored value that Version cannot parse
                    // throws straight to the caller.
                    var appVersionObj = new Version(appVersionStr);
                    var oldVersionObj = new Version(oldVersionStr);
                    if(oldVersionObj > appVersionObj)
                    {
                        //如果旧版本大于程序版本迭代代号，则优先既定版本号
                        oldVersionStr = appVersionStr;
                    }
                }
                Console.WriteLine("oldVersionStr:" + oldVersionStr);
            }
            try
            {
                LoggerHelp.Info("start check update request !");
                var updateValidate = GameApiComponent.VersionValidateV2(oldVersionStr);
                if (!updateValidate.Success)
                {
                    // Sent from an unawaited background task after one second, so this method
                    // returns before the renderer hears that no update is needed.
                    Task.Run( () => {
                            Thread.Sleep(TimeSpan.FromSeconds(1));
                            LoggerHelp.Info("不需要更新!");
                            WindowManager.Initialize().SendToRenderer(ChannelMsgType.UpdateInfo, new ToWebUpdateInfo() { Version = oldVersionStr, Status = Convert.ToInt32(false), Note = "" });
                            return;
                    }) ;
                    return;
                }
                var updateVersions = updateValidate.Data.UpdateVersions;
                if (updateVersions == null || updateVersions.Count <= 0)
                {
                    return;
                }
                // Only the first listed entry is used, in the order the server returns.
                newVersionStr = updateVersions[0].Version;
                Version oldVersion = new Version(oldVersionStr);
                Version newVersion = new Version(newVersionStr);
                if (oldVersion >= newVersion)
                {
                    LoggerHelp.Warn("no update");
                    return;
                }
                updateType = (UpdateTypeEnum)updateValidate.Data.ClientType;
                // A jump of more than two builds, more than one minor step or any major step
                // forces a full update: 1.2.3 to 1.2.6 (build +3) is full, while 1.2.3 to 1.3.0
                // (minor +1, build -3) keeps the server's type.
                if (((newVersion.Build - oldVersion.Build > 2)||
                    (newVersion.Minor - oldVersion.Minor > 1)||
                    (newVersion.Major - oldVersion.Major > 0)))
                {
                    updateType = UpdateTypeEnum.FullUpdate;
                }
                // A type not named in the cases leaves the switch with no update and no message.
                switch (updateType)
                {
                    case UpdateTypeEnum.FullUpdate:
                        await FullAutoUpdateAsync(newVersionStr);
                        break;
                    case UpdateTypeEnum.IncrementalUpdate:
                    case UpdateTypeEnum.FixedUpdate:
                    case UpdateTypeEnum.ForceUpdate:
                        // Status true goes out before IncrementalUpdate starts, because its
                        // strategy-end handler exits the app.
                        WindowManager.Initialize().SendToRenderer(ChannelMsgType.UpdateInfo, new ToWebUpdateInfo() { Version = newVersionStr, Status = Convert.ToInt32(true) });
                        await IncrementalUpdate(oldVersionStr, (int)updateType);
                        break;
                }
            }
            catch (Exception ex)
            {
                // On any failure the version sent to the server is written back, so the next check
                // starts from it.
                UserIniSettings.Instance.PlatformVersion.Value = oldVersionStr;
                UserIniSettings.Instance.SaveSettings();
                WindowManager.Initialize().SendToRenderer(ChannelMsgType.UpdateInfo, new ToWebUpdateInfo() { Version = oldVersionStr, Status = Convert.ToInt32(false), Note = "" });
                ClientCore.LoggerHelp.Error($"AutoUpdateAsync error:{ex}");
            }
        }
        /// <summary>
        /// 完整包更新
        /// </summary>
        /// <returns></returns>
        private static async Task FullAutoUpdateAsync(string newVersionStr)
        {
            try
            {
                // Shared by every handler of this call: the watchdog started in
                // OnCheckingForUpdate runs while it is true, and the error, not-available and
                // available handlers clear it to stop the watchdog.
                var startCheck = true;
                // With automatic download off, a found update is only reported by
                // OnUpdateAvailable; this method starts no download itself.
                Electron.AutoUpdater.AutoDownload = false;
                // The previous call's handlers are removed first, so a repeated check fires each
                // handler once.
                Electron.AutoUpdater.OnError -= onError;
                Electron.AutoUpdater.OnCheckingForUpdate -= onCheckingForUpdate;
                Electron.AutoUpdater.OnUpdateNotAvailable -= onUpdateNotAvailable;
                Electron.AutoUpdater.OnUpdateAvailable -= onUpdateAvailable;
                ActualProgress -= AutoUpdateComponent_ActualProgress;
                Electron.AutoUpdater.OnDownloadProgress -= onDownloadProgress;
                Electron.AutoUpdater.OnUpdateDownloaded -= onUpdateDownloaded;
                // Each handler is stored in its field and attached in the same expression, so the
                // field holds exactly what is attached.
                Electron.AutoUpdater.OnError += onError = message => {
                    LoggerHelp.Error("check update error:" + message);
                    startCheck = false;
                    WindowManager.Initialize().SendToRenderer(ChannelMsgType.UpdateInfo, new ToWebUpdateInfo() { Version = "", Status = Convert.ToInt32(false), Note = "" });
                };
                Electron.AutoUpdater.OnCheckingForUpdate += onCheckingForUpdate = () => {
                    LoggerHelp.Debug("start check uptade");
                    startCheck = true;
                    // Polls once a second; if no other handler has cleared startCheck after ten
                    // polls, about ten seconds, it tells the renderer there is no update and
                    // stops.
                    Task.Run(()=> {
                        var index = 0;
                        while (startCheck)
                        {
                            if (index >= 10)
                            {
                                LoggerHelp.Debug("check update compensation");
                                WindowManager.Initialize().SendToRenderer(ChannelMsgType.UpdateInfo, new ToWebUpdateInfo() { Version = "", Status = Convert.ToInt32(false), Note = "" });
                                return;
                            }
                            index++;
                            Thread.Sleep(TimeSpan.FromSeconds(1));
                        }
                    });
                };
                Electron.AutoUpdater.OnUpdateNotAvailable += onUpdateNotAvailable = info => {
                    LoggerHelp.Debug("check update notAvailable");
                    startCheck = false;
                    // The app_version_code header gets the updater's version only when the key
                    // already exists with an empty value; a missing key stays missing.
                    if(ProgramConstants.Headers !=null)
                    {
                        if(ProgramConstants.Headers.TryGetValue("app_version_code",out string version)) {
                            if(string.IsNullOrEmpty(version))
                            {
                                ProgramConstants.Headers["app_version_code"] = info.Version;
                            }
                        }
                    }
                    WindowManager.Initialize().SendToRenderer(ChannelMsgType.UpdateInfo, new ToWebUpdateInfo() { Version = info.Version, Status = Convert.ToInt32(false), Note = info.ReleaseNotes.Length > 0 ? info.ReleaseNotes[0].Note : "" });
                    // Here newVersionStr is this method's parameter, the version chosen in
                    // AutoUpdateAsync, so the stored version moves forward even though the updater
                    // found nothing to install.
                    if (!string.IsNullOrEmpty(newVersionStr)) {
                        UserIniSettings.Instance.PlatformVersion.Value = newVersionStr;
                        UserIniSettings.Instance.SaveSettings();
                    }
                };
                Electron.AutoUpdater.OnUpdateAvailable += onUpdateAvailable = info => {
                    startCheck = false;
                    WindowManager.Initialize().SendToRenderer(ChannelMsgType.UpdateInfo, new ToWebUpdateInfo() 
                    { 
                        Version = info.Version,
                        Status = Convert.ToInt32(true),
                        Note = info.ReleaseNotes.Length > 0 ? info.ReleaseNotes[0].Note : ""
                    });
                };
                ActualProgress += AutoUpdateComponent_ActualProgress;
                Electron.AutoUpdater.OnDownloadProgress += onDownloadProgress = info => {
                    var speedMessage = "Download speed: " + info.BytesPerSecond;
                    var percentMessage = "Downloaded " + info.Percent + "%";
                    LoggerHelp.Debug("message1:" + speedMessage + ",message2:" + percentMessage);
                    // Keeps the peak speed seen so far, not the latest one.
                    if (btesPerSecond < Convert.ToInt64(info.BytesPerSecond))
                    {
                        btesPerSecond = Convert.ToInt64(info.BytesPerSecond);
                    }
                    // Percent is compared as text, so only the exact string 100 triggers this; the
                    // estimate is 1048576 / peak × 108, so a peak of 1048576 B/s gives 108 s and
                    // 2097152 B/s gives 54 s.
                    if (info.Percent == "100")
                    {
                        var seconds = Convert.ToInt32(1048576f / btesPerSecond * 108);
                        ActualProgress?.Invoke(null, new DownloadActualProgressEvent(seconds));
                        // Reset so the next download measures its own peak.
                        btesPerSecond = 0;
                    }
                };
                Electron.AutoUpdater.OnUpdateDownloaded += onUpdateDownloaded = info => {
                    // Sends the final 100 that the timed progress loop never reaches, then stores
                    // the new version before quitting to install.
                    WindowManager.Initialize().SendToRenderer(ChannelMsgType.DataTransmission, new ToWebDownLoadInfo()
                    {
                        NowPercentage = "100",
                        Sign = "updateClient",
                    });
                    UserIniSettings.Instance.PlatformVersion.Value = newVersionStr;
                    UserIniSettings.Instance.SaveSettings();
                    Electron.AutoUpdater.QuitAndInstall();
                };
                var currentVersion = await Electron.App.GetVersionAsync();
                // Starts the check that raises the handlers above; its result is used here only
                // for logging.
                var updateCheckResult = await Electron.AutoUpdater.CheckForUpdatesAsync();
                var availableVersion = updateCheckResult.UpdateInfo.Version;
                LoggerHelp.Debug("Current version: " + currentVersion + " - available version: " + availableVersion + " ");
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"更新错误：{ex}");
            }
        }
        private static void AutoUpdateComponent_ActualProgress(object sender, DownloadActualProgressEvent e)
        {
            // Sends 0 through 99 on a background task, waiting TimeLeft / 100 seconds per step, or
            // 0.5 s when that is under one: TimeLeft 108 gives about one second a step and about
            // 100 s in all, while any TimeLeft below 100 takes about 50 s.
            Task.Run(() => {
                var percenage = 0;
                while (percenage < 100)
                {
                    LoggerHelp.Debug($"send NowPercentage:{percenage}");
                    WindowManager.Initialize().SendToRenderer(ChannelMsgType.DataTransmission, new ToWebDownLoadInfo()
                    {
                        NowPercentage = percenage.ToString(),
                        Sign = "updateClient",
                    });
                    percenage++;
                    var timeLeft = e.TimeLeft/100;
                    Thread.Sleep(TimeSpan.FromSeconds(timeLeft<1?0.5: timeLeft));
                }
            });
        }
        /// <summary>
        /// 增量更新
        /// </summary>
        /// <param name="oldVersion"></param>
        /// <param name="updateType"></param>
        /// <returns></returns>
        private async static Task IncrementalUpdate(string oldVersion, int updateType)
        {
            try
            {
                // Any running copy of the tool is killed first so its files can be deleted and
                // replaced below.
                var updateToolExName = Path.GetFileNameWithoutExtension(ProgramConstants.AutoUpdateTool);
                UniversalUtil.KillGameInstanceByName(new List<string>() { updateToolExName });
                // updateZipPath holds the tool's path in the resource folder, where the zip is
                // extracted, and clientStartupPath holds its copy in the client folder.
                var clientStartupPath = ProgramConstants.ClientPath + ProgramConstants.AutoUpdateTool;
                var updateZipPath = ProgramConstants.GetBaseResourcePath() + ProgramConstants.AutoUpdateTool;
                // Both copies are deleted first, so the tool comes fresh from the zip on each run;
                // File.Delete does nothing for a missing file.
                File.Delete(updateZipPath);
                File.Delete(clientStartupPath);
                if (!File.Exists(clientStartupPath))
                {
                    if (!File.Exists(updateZipPath))
                    {
                        try
                        {
                            // Every entry is extracted into the resource folder, overwriting; a
                            // failure is only logged, and the existence check below decides
                            // whether to go on.
                            using (ZipFile zips = ZipFile.Read(ProgramConstants.GetUpdateToolZipPath()))
                            {
                                foreach (ZipEntry item in zips)
                                {
                                    item.Extract($"{ProgramConstants.GetBaseResourcePath()}", ExtractExistingFileAction.OverwriteSilently);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerHelp.Error($"Extract updateTool error:{ex},zipFile:{updateZipPath}");
                        }
                    }
                    // Without the tool the update is abandoned with only a warning, although the
                    // renderer has already received status true.
                    if (!File.Exists(updateZipPath))
                    {
                        LoggerHelp.Warn("cannot find updateTool");
                        return;
                    }
                    File.Copy(updateZipPath, clientStartupPath);
                }
             
                var clientParameter = new ClientParameter();
                clientParameter.ClientVersion = oldVersion;
                clientParameter.ClientType = updateType;
                clientParameter.AppName = Path.GetFileNameWithoutExtension(ProgramConstants.AutoUpdateTool);
                clientParameter.MainAppName = "peltalia.ra2";
                // Drops ClientPath's last character and uses backslashes: C:/Game/ becomes
                // C:\Game.
                clientParameter.InstallPath = ProgramConstants.ClientPath.Remove(ProgramConstants.ClientPath.Length - 1, 1).Replace('/', '\\');
                // Both URLs carry the old version as the version query value.
                clientParameter.ValidateUrl = Config.Initialize().gatewayAdress + $"battlecenter/redwar/version/v2/validate?version={clientParameter.ClientVersion}";
                clientParameter.UpdateUrl = Config.Initialize().gatewayAdress + $"battlecenter/redwar/version/v1/update-info?version={clientParameter.ClientVersion}";
                clientParameter.RestartPath = await Electron.App.GetPathAsync(ElectronNET.API.Entities.PathName.Exe);
                // Added for this run only; the finally block removes them because the bootstrap is
                // shared.
                generalClientBootstrap.MutiDownloadProgressChanged += OnMutiDownloadProgressChanged;
                generalClientBootstrap.MutiDownloadStatistics += OnMutiDownloadStatistics;
                generalClientBootstrap.MutiDownloadCompleted += OnMutiDownloadCompleted;
                generalClientBootstrap.MutiAllDownloadCompleted += OnMutiAllDownloadCompleted;
                generalClientBootstrap.MutiDownloadError += OnMutiDownloadError;
                generalClientBootstrap.Exception += OnException;
                LoggerHelp.Debug("clientParameter :" + JsonConvert.SerializeObject(clientParameter));
                // Not removed in finally: its own handler removes it on success, and OnException
                // or OnMutiDownloadError remove it on failure.
                generalClientBootstrap.ExcuteStrategyEnd += GeneralClientBootstrap_ExcuteStrategyEnd;
                // Runs ClientStrategy with the parameters above, while the attached handlers
                // report progress and completion.
                await generalClientBootstrap
                    .Config(clientParameter)
                    .Strategy<ClientStrategy>()
                    .LaunchTaskAsync();
                return;
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"IncrementalUpdate main exception:{ex}");
            }
            finally
            {
                generalClientBootstrap.MutiDownloadProgressChanged -= OnMutiDownloadProgressChanged;
                generalClientBootstrap.MutiDownloadStatistics -= OnMutiDownloadStatistics;
                generalClientBootstrap.MutiDownloadCompleted -= OnMutiDownloadCompleted;
                generalClientBootstrap.MutiAllDownloadCompleted -= OnMutiAllDownloadCompleted;
                generalClientBootstrap.MutiDownloadError -= OnMutiDownloadError;
                generalClientBootstrap.Exception -= OnException;
            }
        }
        /// <summary>
        /// Runs when the strategy finishes: stores the target version set by AutoUpdateAsync, then
        /// exits the app with code 0.
        /// </summary>
        private static void GeneralClientBootstrap_ExcuteStrategyEnd()
        {
            Console.WriteLine("ExcuteStrategyEnd");
            UserIniSettings.Instance.PlatformVersion.Value = newVersionStr;
            UserIniSettings.Instance.SaveSettings();
            Electron.App.Exit(0);
            generalClientBootstrap.ExcuteStrategyEnd -= GeneralClientBootstrap_ExcuteStrategyEnd;
        }
        /// <summary>
        /// The strategy-end handler is detached, so a later end event neither saves the version nor
        /// exits, and the progress counter is reset.
        /// </summary>
        private static void OnException(object sender, ExceptionEventArgs e)
        {
            LoggerHelp.Error($"IncrementalUpdate exception:{e.Exception}");
            generalClientBootstrap.ExcuteStrategyEnd -= GeneralClientBootstrap_ExcuteStrategyEnd;
            EndProcess();
        }
        /// <summary>
        /// Same handling as OnException, for a failed download.
        /// </summary>
        private static void OnMutiDownloadError(object sender, MutiDownloadErrorEventArgs e)
        {
            LoggerHelp.Error($"IncrementalUpdate {e.Version.Name} download error:{e.Exception}");
            generalClientBootstrap.ExcuteStrategyEnd -= GeneralClientBootstrap_ExcuteStrategyEnd;
            EndProcess();
        }
        /// <summary>
        /// This and OnMutiDownloadCompleted only log and reset the counter, so a following download
        /// reports from zero.
        /// </summary>
        private static void OnMutiAllDownloadCompleted(object sender, MutiAllDownloadCompletedEventArgs e)
        {
            LoggerHelp.Debug($"Is all download completed {e.IsAllDownloadCompleted}.");
            EndProcess();
          }

        private static void OnMutiDownloadCompleted(object sender, MutiDownloadCompletedEventArgs e)
        {
            LoggerHelp.Debug($"{e.Version.Name} download completed.");
            EndProcess();
           }

        /// <summary>
        /// Remaining is sent as unpadded hour:minute:second, for example 0:5:7.
        /// </summary>
        private static void OnMutiDownloadStatistics(object sender, MutiDownloadStatisticsEventArgs e)
        {
            Console.WriteLine($"Speed:{e.Speed},Remaining:{e.Remaining},Version:{e.Version}");
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.DataTransmission, new ToWebDownLoadInfo()
            {
                Speed = e.Speed,
                TimeLeft = $"{e.Remaining.Hour}:{e.Remaining.Minute}:{e.Remaining.Second}",
                Sign = "updateClient",
            });
        }

        private static void OnMutiDownloadProgressChanged(object sender, MutiDownloadProgressChangedEventArgs e)
        {
            // Multiplies by 100 and truncates: 0.456 gives 45; only a value above the last one
            // sent goes out, so 0.459 after 0.456 sends nothing and the bar never moves back.
            var progressPercentage = (int)(e.ProgressPercentage * 100);
            if (progressPercentage > lastPercentage)
            {
                lastPercentage = progressPercentage;
                WindowManager.Initialize().SendToRenderer(ChannelMsgType.DataTransmission, new ToWebDownLoadInfo()
                {
                    NowPercentage = progressPercentage.ToString(),
                    Sign = "updateClient",
                });
            }
        }
        /// <summary>
        /// Called on every error and completion so progress reporting restarts at 0.
        /// </summary>
        private static void EndProcess()
        {
            lastPercentage = 0;
        }
    }
}
