/*
 * Downloads a map or replay file with one GET on a background task and sends progress to the
 * renderer window as it goes. For a map, the archive is then opened with the password for its
 * SHA1, extracted beside itself and deleted, and each extracted .map file is handed to the map
 * loader. Only after that are the final 100% progress and the completion event sent. Any failure
 * in the download or the extraction restarts the whole sequence and overwrites the file, until the
 * retry allowance runs out and DownloadFailed reports the download type.
 */
using ClientCore;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace CncElectron.Domain.Component
{
    /// <summary>
    /// 地图与回放下载：进度发给页面；地图压缩包用地图 SHA1 的密码解压到地图目录并由地图加载器读取
    /// </summary>
    public class DownLoadUtil
    {
        private static DownLoadUtil _instance;
        private static readonly HttpClient httpClient = new HttpClient();

        public event EventHandler<DownloadFileCompletedEvent> DownloadFileCompleted;
        public event EventHandler<DownloadTypeEnum> DownloadFailed;

        public static DownLoadUtil Initialize()
        {
            if (_instance == null)
            {
                _instance = new DownLoadUtil();
            }
            return _instance;
        }

        /// <summary>
        /// 后台下载；失败时 isRetry 为真则再试 retryTimes 次，最后仍失败则触发 DownloadFailed
        /// </summary>
        /// <param name="sign">页面的下载标识，地图为地图 SHA1</param>
        /// <param name="date">回放的大版本号，随完成事件传回</param>
        public void DownLoadStart(string savePath, string url, string sign, bool isMain, DownloadTypeEnum downloadType = DownloadTypeEnum.Map, string date = "", bool isRetry = false, int retryTimes = 0)
        {
            Task.Run(async () =>
            {
                for (int times = 0; ; times++)
                {
                    try
                    {
                        long total = await DownloadFile(savePath, url, sign, isMain);
                        if (downloadType == DownloadTypeEnum.Map)
                        {
                            ExtractMap(savePath, sign);
                        }
                        SendProgress(sign, isMain, total, total);
                        DownloadFileCompleted?.Invoke(this, new DownloadFileCompletedEvent
                        {
                            SaveFilePath = savePath,
                            SaveDirectoryPath = Path.GetDirectoryName(savePath),
                            DownloadType = downloadType,
                            Date = date,
                            IsMain = isMain
                        });
                        return;
                    }
                    catch (Exception ex)
                    {
                        LoggerHelp.Error($"DownLoadStart error:{url},{ex}");
                        // Attempts stop at the first success or after retryTimes extra tries when
                        // isRetry is set, so retryTimes 2 gives 3 attempts. With isRetry false,
                        // one failure is final.
                        if (!isRetry || times >= retryTimes)
                        {
                            DownloadFailed?.Invoke(this, downloadType);
                            return;
                        }
                    }
                }
            });
        }

        private async Task<long> DownloadFile(string savePath, string url, string sign, bool isMain)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(savePath)));
            using (HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                // A missing Content-Length gives 0, which keeps percentages at 0 and avoids
                // dividing by zero. The count returned is the number of bytes actually read.
                long total = response.Content.Headers.ContentLength ?? 0;
                long received = 0;
                int lastPercentage = -1;
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                using (FileStream file = File.Create(savePath))
                {
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await file.WriteAsync(buffer, 0, read);
                        received += read;
                        int percentage = total > 0 ? (int)(received * 100 / total) : 0;
                        // 100% 在地图解压读取之后才发
                        if (percentage != lastPercentage && percentage < 100)
                        {
                            // At most one message is sent per whole percent, so even a large file
                            // sends about a hundred updates.
                            lastPercentage = percentage;
                            SendProgress(sign, isMain, total, received);
                        }
                    }
                }
                // Both the total and the received count in the final progress message use this
                // value, so that message always shows 100.0.
                return received;
            }
        }

        private void SendProgress(string sign, bool isMain, long total, long received)
        {
            // The percentage is formatted with one decimal in invariant culture: 1234 of 5000
            // bytes gives 24.68, which is sent as 24.7. A total of 0 gives 0.0.
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.SendDownloadInfo, new ToWebDownLoadInfo
            {
                Total = (int)total,
                NowReceiveNum = (int)received,
                NowPercentage = (total > 0 ? received * 100.0 / total : 0).ToString("0.0", CultureInfo.InvariantCulture),
                Sign = sign
            }, isMain);
        }

        /// <summary>
        /// 解压到压缩包所在的地图目录，删除压缩包，再读取其中的地图文件
        /// </summary>
        private void ExtractMap(string zipFile, string sha1)
        {
            // The archive's own folder is the extraction root. GetFullPath makes it absolute, so
            // the prefix check below compares full paths on both sides.
            string mapDirectory = Path.GetDirectoryName(Path.GetFullPath(zipFile));
            var mapFiles = new List<string>();
            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                zip.Password = UniversalUtil.GetMapPassword(sha1);
                foreach (ZipEntry zipEntry in zip)
                {
                    string target = Path.GetFullPath(Path.Combine(mapDirectory, zipEntry.FileName));
                    // Entries whose resolved path falls outside the map folder are logged and
                    // skipped. Appending the separator stops a sibling folder whose name merely
                    // starts with the same text from passing.
                    if (!target.StartsWith(mapDirectory + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        LoggerHelp.Error($"Extract map skip entry:{zipEntry.FileName}");
                        continue;
                    }
                    zipEntry.Extract(mapDirectory, ExtractExistingFileAction.OverwriteSilently);
                    // Only .map entries are queued. They are loaded after the archive has been
                    // closed and deleted.
                    if (target.EndsWith(".map", StringComparison.OrdinalIgnoreCase))
                    {
                        mapFiles.Add(target);
                    }
                }
            }
            File.Delete(zipFile);
            foreach (string mapFile in mapFiles)
            {
                // Skipped when no map loader exists; the extracted files then only stay on disk.
                LoadingProcess.Instance().mapLoader?.LoadCustomMap(mapFile);
            }
        }
    }
}
