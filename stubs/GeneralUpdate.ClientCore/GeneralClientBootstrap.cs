// Stand-in for GeneralUpdate's GeneralClientBootstrap: downloads the update packages the server lists.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using GeneralUpdate.ClientCore.Models;
using GeneralUpdate.ClientCore.Strategys;
using GeneralUpdate.ClientCore.Update;

namespace GeneralUpdate.ClientCore
{
    /// <summary>
    /// Downloads each version that UpdateUrl lists, oldest first, with progress, and hands it to the strategy,
    /// which unpacks it and at the end starts the update tool.
    /// </summary>
    public class GeneralClientBootstrap
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        private ClientParameter parameter;
        private ClientStrategy strategy;

        public event EventHandler<MutiDownloadProgressChangedEventArgs> MutiDownloadProgressChanged;

        public event EventHandler<MutiDownloadStatisticsEventArgs> MutiDownloadStatistics;

        public event EventHandler<MutiDownloadCompletedEventArgs> MutiDownloadCompleted;

        public event EventHandler<MutiAllDownloadCompletedEventArgs> MutiAllDownloadCompleted;

        public event EventHandler<MutiDownloadErrorEventArgs> MutiDownloadError;

        public event EventHandler<ExceptionEventArgs> Exception;

        public event Action ExcuteStrategyEnd;

        public GeneralClientBootstrap Config(ClientParameter clientParameter)
        {
            parameter = clientParameter;
            return this;
        }

        public GeneralClientBootstrap Strategy<T>() where T : ClientStrategy, new()
        {
            strategy = new T();
            return this;
        }

        public async Task LaunchTaskAsync()
        {
            try
            {
                using (var http = new HttpClient())
                {
                    foreach (VersionInfo version in await GetVersionsAsync(http))
                    {
                        string package;
                        try
                        {
                            package = await DownloadAsync(http, version);
                        }
                        catch (Exception ex)
                        {
                            MutiDownloadError?.Invoke(this, new MutiDownloadErrorEventArgs(version, ex));
                            return;
                        }
                        MutiDownloadCompleted?.Invoke(this, new MutiDownloadCompletedEventArgs(version));
                        strategy.Unpack(package, parameter);
                    }
                }
                MutiAllDownloadCompleted?.Invoke(this, new MutiAllDownloadCompletedEventArgs(true));
                strategy.StartUpdateTool(parameter);
                ExcuteStrategyEnd?.Invoke();
            }
            catch (Exception ex)
            {
                Exception?.Invoke(this, new ExceptionEventArgs(ex));
            }
        }

        /// <summary>
        /// Reads {success, data: [{name, version, url, md5, pubTime}]}; no package to install is a failure.
        /// </summary>
        private async Task<List<VersionInfo>> GetVersionsAsync(HttpClient http)
        {
            var reply = JsonSerializer.Deserialize<UpdateReply>(await http.GetStringAsync(parameter.UpdateUrl), JsonOptions);
            if (!reply.Success || reply.Data == null || reply.Data.Count == 0)
            {
                throw new InvalidOperationException($"no update package for version {parameter.ClientVersion}: {reply.ErrorMsg}");
            }
            return reply.Data;
        }

        /// <summary>
        /// Downloads one package to a temporary file, reporting progress on every block and statistics every second,
        /// and checks its MD5.
        /// </summary>
        private async Task<string> DownloadAsync(HttpClient http, VersionInfo version)
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using (HttpResponseMessage response = await http.GetAsync(version.Url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                long total = response.Content.Headers.ContentLength ?? -1;
                using (Stream source = await response.Content.ReadAsStreamAsync())
                using (FileStream target = File.Create(file))
                {
                    var buffer = new byte[81920];
                    var clock = Stopwatch.StartNew();
                    long received = 0;
                    long lastReceived = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read);
                        received += read;
                        if (total > 0)
                        {
                            MutiDownloadProgressChanged?.Invoke(this, new MutiDownloadProgressChangedEventArgs((double)received / total));
                        }
                        if (clock.ElapsedMilliseconds >= 1000 || received == total)
                        {
                            double bytesPerSecond = (received - lastReceived) / Math.Max(clock.Elapsed.TotalSeconds, 0.001);
                            double secondsLeft = total > received ? (total - received) / bytesPerSecond : 0;
                            MutiDownloadStatistics?.Invoke(this, new MutiDownloadStatisticsEventArgs(version, FormatSpeed(bytesPerSecond), DateTime.MinValue.AddSeconds(secondsLeft)));
                            lastReceived = received;
                            clock.Restart();
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(version.MD5))
            {
                string md5;
                using (FileStream stream = File.OpenRead(file))
                {
                    md5 = Convert.ToHexString(MD5.HashData(stream));
                }
                if (!md5.Equals(version.MD5, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(file);
                    throw new InvalidDataException($"{version} MD5 is {md5}, expected {version.MD5}");
                }
            }
            return file;
        }

        private static string FormatSpeed(double bytesPerSecond)
        {
            if (bytesPerSecond >= 1048576)
            {
                return (bytesPerSecond / 1048576).ToString("F1") + "MB/s";
            }
            return bytesPerSecond >= 1024 ? (bytesPerSecond / 1024).ToString("F1") + "KB/s" : (int)bytesPerSecond + "B/s";
        }

        private sealed class UpdateReply
        {
            public bool Success { get; set; }

            public List<VersionInfo> Data { get; set; }

            public string ErrorMsg { get; set; }
        }
    }
}
