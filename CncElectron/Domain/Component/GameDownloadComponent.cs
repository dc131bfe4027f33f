/*
 * Downloads the game archive through the shared big-file downloader, extracts it next to the
 * download and reports each stage to the renderer's settings modal as ToWebDownLoadInfo messages.
 * The single instance subscribes once to the downloader's failed, progress and completed events.
 * StartDownloadGame and Cancel drive the downloader, and the completed handler extracts the
 * archive, locates gamemd.exe and deletes the archive. Entries that would resolve outside the
 * target directory are skipped. NowPercentage carries "-1" on failure, 1 to 100 during extraction,
 * and "101" once the executable path is known.
 */
using ClientCore;
using Ionic.Zip;
using System;
using System.IO;
using System.Linq;

namespace CncElectron.Domain.Component
{
    /// <summary>
    /// game-zip下载组件
    /// </summary>
	public class GameDownloadComponent
    {
        private static GameDownloadComponent _instance;
        /// <summary>
        /// Lazily creates the one instance on first call. Because the constructor is private, the
        /// event handlers are attached only by that first construction.
        /// </summary>
        public static GameDownloadComponent Initialize()
        {
            if (_instance == null)
            {
                _instance = new GameDownloadComponent();
                return _instance;
            }
            return _instance;
        }

        private GameDownloadComponent()
        {
            BigFileDownLoadUtil.Initialize().DownloadFileCompleted += GameDownloadComponent_DownloadFileCompleted;
            BigFileDownLoadUtil.Initialize().DownloadProgressChanged += GameDownloadComponent_DownloadProgressChanged;
            BigFileDownLoadUtil.Initialize().DownloadFailed += GameDownloadComponent_DownloadFailed;
        }

        private void GameDownloadComponent_DownloadFailed(object sender, object e)
        {
            // NowPercentage "-1" marks failure to the renderer. This handler is also called when
            // extraction yields no executable, and then e is a message string rather than a
            // downloader event.
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.SendDownloadInfo, new ToWebDownLoadInfo
            {
                NowPercentage = "-1"
            }, false, "settingmodal", false);

            LoggerHelp.Error($"游戏下载失败,{e}");
        }

        private void GameDownloadComponent_DownloadProgressChanged(object sender, DownloadProgressEvent e)
        {
            // Byte counts are cast to int before sending, and progress is forwarded with the
            // event's own Sign and IsMain.
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.SendDownloadInfo, new ToWebDownLoadInfo
            {
                Total = (int)e.TotalBytesToReceive,
                NowReceiveNum = (int)e.BytesReceived,
                NowPercentage = e.ProgressPercentage.ToString(),
                Sign = e.Sign
            }, e.IsMain, "settingmodal", false);
        }

        private void GameDownloadComponent_DownloadFileCompleted(object sender, DownloadFileCompletedEvent e)
        {
            // ExtractZipFile returns the zip entry name of gamemd.exe with forward slashes. With a
            // save directory "D:\Games" and the entry "yr/gamemd.exe", the result is
            // "D:\Games\yr\gamemd.exe". If extraction fails or no such entry exists, the download
            // is reported failed and the archive is kept.
            string gameFileName = ExtractZipFile(e.SaveFilePath, e.SaveDirectoryPath);
            if (string.IsNullOrEmpty(gameFileName))
            {
                GameDownloadComponent_DownloadFailed(sender, "extract failed:" + e.SaveFilePath);
                return;
            }
            string savePath = e.SaveDirectoryPath + Path.DirectorySeparatorChar + gameFileName.Replace('/', Path.DirectorySeparatorChar);
            // "101" lies above the 1 to 100 range sent during extraction, so it marks the finished
            // install and carries the executable path.
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.SendDownloadInfo, new ToWebDownLoadInfo
            {
                SavePath = savePath,
                Sign = "game-zip",
                NowPercentage = "101"
            }, e.IsMain, "settingmodal", false);

            try
            {
                // The archive is deleted only after a successful extraction. A failed delete is
                // just logged, and the install still counts as done.
                File.Delete(e.SaveFilePath);
            }
            catch (Exception ex)
            {
                LoggerHelp.Error("删除失败," + ex.Message);
            }
        }

        public void StartDownloadGame()
        {
            DirectoryInfo dirInfo = new DirectoryInfo(ProgramConstants.ClientPath);
            // The archive is saved as yr.zip three directory levels above ClientPath. ClientPath
            // needs at least three ancestors, or a Parent here is null and this throws.
            string dicParent = dirInfo.Parent.Parent.Parent.FullName;
            string savePath = Path.Combine(dicParent, "yr.zip");
            BigFileDownLoadUtil.Initialize().DownLoadStart(savePath, Config.Initialize().gameUrl, "game", false, true, 3);
        }

        /// <summary>
        /// 取消下载
        /// </summary>
        public void Cancel()
        {
            BigFileDownLoadUtil.Initialize().CancelDownload();
        }

        /// <summary>
        /// 解压zip
        /// </summary>
        /// <param name="zipFile">压缩文件</param>
        /// <param name="destDir">解压目录</param>
        private string ExtractZipFile(string zipFile, string destDir)
        {
            try
            {
                string gameFileName = "";
                bool isZip = ZipFile.IsZipFile(zipFile);//判断文件是否是压缩文件
                int lastPercentage = 0;
                using (ZipFile zip = ZipFile.Read(zipFile))
                {
                    // With zero entries the loop never runs, so nothing is divided by zero and an
                    // empty name is returned.
                    int count = zip.Count();
                    int index = 0;
                    foreach (ZipEntry zipEntry in zip)
                    {
                        if (IsInsideDirectory(destDir, zipEntry.FileName))
                        {
                            zipEntry.Extract(destDir, ExtractExistingFileAction.OverwriteSilently);
                            // Only an entry named gamemd.exe matches; the last such entry wins.
                            if (Path.GetFileName(zipEntry.FileName).Equals("gamemd.exe", StringComparison.OrdinalIgnoreCase))
                            {
                                gameFileName = zipEntry.FileName;
                            }
                        }
                        else
                        {
                            LoggerHelp.Error($"ExtractZipFile skip entry:{zipEntry.FileName}");
                        }
                        index++;
                        //解压进度
                        int now = index * 100 / count;
                        if (now > lastPercentage)
                        {
                            lastPercentage = now;
                            WindowManager.Initialize().SendToRenderer(ChannelMsgType.SendDownloadInfo, new ToWebDownLoadInfo
                            {
                                Sign = "game-zip",
                                NowPercentage = now.ToString(),
                            }, false, "settingmodal", false);
                        }
                    }
                }
                return gameFileName;
            }
            catch (Exception ex)
            {
                // Any read or extract error is logged and becomes an empty name, which the
                // completed handler reports as a failed download.
                LoggerHelp.Debug($"GameVerIficate ExtractZipFile error:{ex}");
            }
            return string.Empty;
        }

        private static bool IsInsideDirectory(string baseDir, string entryName)
        {
            // An empty base falls back to the current directory. The trailing separator stops
            // "D:\Games" from also matching "D:\GamesOld\x". An entry "../evil.dll" resolves to
            // "D:\evil.dll", fails the prefix test and is skipped.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
