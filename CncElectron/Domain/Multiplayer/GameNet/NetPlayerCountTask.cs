/*
 * Asks the gateway for the online player count once right away and then every 30 seconds on a
 * timer. A successful reply updates PlayerCount and raises NetGameCountUpdated; a failed request
 * or failed reply is only logged, and the previous count stays. Requests run on thread-pool
 * threads, so handlers are not called on any particular thread.
 */
using System;
using System.Threading.Tasks;
using CncElectron.Entities.Response;
using ClientCore;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;

namespace CncElectron.Domain.Multiplayer.GameNet
{
    /// <summary>
    /// 定时向平台查询在线人数，每次查询成功后触发 NetGameCountUpdated
    /// </summary>
    internal static class NetPlayerCountTask
    {
        private const int REFRESH_INTERVAL = 30000;

        /// <summary>
        /// Each request may take up to 10 seconds.
        /// </summary>
        private const int REQUEST_TIMEOUT = 10000;

        private static Timer refreshTimer;

        public static int PlayerCount { get; private set; }

        public static event EventHandler<PlayerCountEventArgs> NetGameCountUpdated;

        /// <summary>
        /// 立即查询一次，之后定时查询；只启动一次
        /// </summary>
        public static void InitializeService()
        {
            // Later calls do nothing; the timer and the event handler are set up only once.
            if (refreshTimer != null)
            {
                return;
            }
            refreshTimer = new Timer { Interval = REFRESH_INTERVAL, AutoReset = true };
            refreshTimer.Elapsed += (sender, e) => RefreshPlayerCount();
            refreshTimer.Start();
            // The first request runs on the thread pool, so this method does not wait for the
            // network.
            Task.Run(RefreshPlayerCount);
        }

        private static void RefreshPlayerCount()
        {
            try
            {
                using (ExtendedWebClient client = new ExtendedWebClient(REQUEST_TIMEOUT))
                {
                    // Any shared request headers are copied onto each request.
                    if (ProgramConstants.Headers != null)
                    {
                        foreach (var header in ProgramConstants.Headers)
                        {
                            client.Headers[header.Key] = header.Value;
                        }
                    }
                    string text = client.DownloadString(Config.Initialize().gatewayAdress + "battlecenter/redwar/user/v1/online-count");
                    ApiResponse<int> response = JsonConvert.DeserializeObject<ApiResponse<int>>(text);
                    // A null body or a response that is not marked as successful leaves
                    // PlayerCount unchanged and raises no event.
                    if (response == null || !response.Success)
                    {
                        LoggerHelp.Warn($"获取在线人数失败:{text}");
                        return;
                    }
                    PlayerCount = response.Data;
                    // The sender is null because the class is static.
                    NetGameCountUpdated?.Invoke(null, new PlayerCountEventArgs(PlayerCount));
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Warn($"获取在线人数失败:{ex.Message}");
            }
        }
    }
}
