/*
 * Downloads one large file in fixed 4 MiB ranges on a background task. A HEAD request gives the
 * total length, then DownloadRange appends each inclusive range to the open file and retries only
 * that range, while ReportProgress raises an event whenever the whole percentage changes. The
 * file's own length is the cursor, so each range starts where the last ended, and a failed attempt
 * is undone by truncating back. Completion, failure and progress events are raised on the
 * background thread; cancellation deletes the partial file and raises none of them.
 */
using ClientCore;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace CncElectron.Domain.Component
{
    /// <summary>
    /// 大文件（游戏压缩包）分段下载：按 Range 逐段请求，一段失败时重下这一段，可取消
    /// </summary>
    public class BigFileDownLoadUtil
    {
        /// <summary>
        /// Size of one range request. Example with a 10485760-byte file: ranges 0-4194303,
        /// 4194304-8388607, then 8388608-10485759, where the last is clipped to the total.
        /// </summary>
        private const long RangeSize = 4 * 1024 * 1024;
        private static BigFileDownLoadUtil _instance;
        private static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Every DownLoadStart replaces this, so CancelDownload reaches only the most recently
        /// started download.
        /// </summary>
        private CancellationTokenSource cancellation;

        public event EventHandler<DownloadFileCompletedEvent> DownloadFileCompleted;
        public event EventHandler<DownloadProgressEvent> DownloadProgressChanged;
        public event EventHandler<Exception> DownloadFailed;

        public static BigFileDownLoadUtil Initialize()
        {
            if (_instance == null)
            {
                _instance = new BigFileDownLoadUtil();
            }
            return _instance;
        }

        /// <summary>
        /// 后台下载；isRetry 为真时每段最多再试 retryTimes 次；取消时删除已下载的部分，不触发事件
        /// </summary>
        public void DownLoadStart(string savePath, string url, string sign, bool isMain, bool isRetry, int retryTimes)
        {
            cancellation = new CancellationTokenSource();
            CancellationToken token = cancellation.Token;
            Task.Run(async () =>
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(savePath)));
                    long total;
                    using (var request = new HttpRequestMessage(HttpMethod.Head, url))
                    using (HttpResponseMessage response = await httpClient.SendAsync(request, token))
                    {
                        response.EnsureSuccessStatusCode();
                        // Without a Content-Length the ranges cannot be planned, so the download
                        // fails through DownloadFailed. A length of 0 skips the loop and completes
                        // with an empty file.
                        total = response.Content.Headers.ContentLength ?? throw new HttpRequestException($"no length:{url}");
                    }
                    using (FileStream file = File.Create(savePath))
                    {
                        // One instance is reused and mutated for the whole download, so handlers
                        // receive the same object each time. The -1 start forces the first report.
                        var progress = new DownloadProgressEvent { TotalBytesToReceive = total, ProgressPercentage = -1, Sign = sign, IsMain = isMain };
                        while (file.Length < total)
                        {
                            // The end is inclusive, hence the -1. With retries off, each range
                            // gets a single attempt.
                            await DownloadRange(url, file, Math.Min(file.Length + RangeSize, total) - 1, isRetry ? retryTimes : 0, progress, token);
                        }
                    }
                    DownloadFileCompleted?.Invoke(this, new DownloadFileCompletedEvent
                    {
                        SaveFilePath = savePath,
                        SaveDirectoryPath = Path.GetDirectoryName(savePath),
                        IsMain = isMain
                    });
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    // Runs after the using block has closed the file, so the partial file can be
                    // deleted. An OperationCanceledException without a cancel request falls to the
                    // next catch instead.
                    File.Delete(savePath);
                    LoggerHelp.Info($"下载已取消:{url}");
                }
                catch (Exception ex)
                {
                    DownloadFailed?.Invoke(this, ex);
                }
            });
        }

        public void CancelDownload()
        {
            // Does nothing if no download has been started yet.
            cancellation?.Cancel();
        }

        /// <summary>
        /// 从文件当前长度下载到 to（含），写在文件末尾
        /// </summary>
        private async Task DownloadRange(string url, FileStream file, long to, int retryTimes, DownloadProgressEvent progress, CancellationToken token)
        {
            // The range begins at the current file length, which is also the offset a retry
            // truncates back to.
            long from = file.Length;
            for (int times = 0; ; times++)
            {
                try
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        request.Headers.Range = new RangeHeaderValue(from, to);
                        using (HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                        {
                            // A server that ignores Range answers 200 with the whole body;
                            // requiring 206 keeps that body from being appended after earlier
                            // ranges.
                            if (response.StatusCode != HttpStatusCode.PartialContent)
                            {
                                throw new HttpRequestException($"range {from}-{to}:{response.StatusCode}");
                            }
                            using (Stream stream = await response.Content.ReadAsStreamAsync(token))
                            {
                                byte[] buffer = new byte[81920];
                                int read;
                                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                                {
                                    await file.WriteAsync(buffer, 0, read, token);
                                    ReportProgress(file.Length, progress);
                                }
                            }
                        }
                    }
                    // A stream that ends early or runs over leaves the file at the wrong length,
                    // and this is treated as a failed attempt.
                    if (file.Length != to + 1)
                    {
                        throw new IOException($"range {from}-{to} ended at {file.Length}");
                    }
                    return;
                }
                catch (Exception ex) when (!token.IsCancellationRequested && times < retryTimes)
                {
                    LoggerHelp.Warn($"DownloadRange retry {times + 1}:{ex.Message}");
                    // Undoes the partial write so the retry starts from the same offset. Retries
                    // stop on cancellation or after retryTimes extra attempts, so 2 gives 3
                    // attempts; the last exception then propagates to DownLoadStart.
                    file.SetLength(from);
                }
            }
        }

        private void ReportProgress(long received, DownloadProgressEvent progress)
        {
            // Whole-number percentage of the total: 5242880 of 10485760 gives 50. The total is
            // never 0 here, because an empty file skips the loop. After a truncating retry the
            // percentage can drop, and the lower value is reported too.
            int percentage = (int)(received * 100 / progress.TotalBytesToReceive);
            if (percentage != progress.ProgressPercentage)
            {
                progress.ProgressPercentage = percentage;
                progress.BytesReceived = received;
                DownloadProgressChanged?.Invoke(this, progress);
            }
        }
    }
}
