/*
 * Keeps the current list of tunnel servers from the tunnel centre. StartRefresh loads the list
 * once right away and starts a two-minute timer a single time. Each tick reloads the list only
 * while ConnectManager reports a connection and then pings every tunnel in turn. Tunnels from the
 * first load therefore keep PingInMs at -1 until the first tick.
 */
using System.Collections.Generic;
using CncElectron.Domain.Online;
using CncElectron.Entities.Response;
using ClientCore;
using ClientCore.Http;
using Timer = System.Timers.Timer;

namespace CncElectron.Domain.Multiplayer.GameNet
{
    /// <summary>
    /// 从隧道中心读取隧道服务器列表，在线期间定时刷新列表并测量各隧道的延迟
    /// </summary>
    public class TunnelHandler
    {
        private const double REFRESH_INTERVAL = 120000;

        private readonly ConnectManager connectionManager;

        private Timer refreshTimer;

        public TunnelHandler(ConnectManager connectionManager)
        {
            this.connectionManager = connectionManager;
        }

        /// <summary>
        /// 隧道列表；刷新时整体替换
        /// </summary>
        public List<NetTunnel> Tunnels { get; private set; } = new List<NetTunnel>();

        /// <summary>
        /// 立即读取一次隧道列表，之后在连接期间定时刷新
        /// </summary>
        public void StartRefresh()
        {
            // Loading runs on every call, even when the timer already exists.
            LoadTunnels();
            if (refreshTimer != null)
            {
                return;
            }
            refreshTimer = new Timer { Interval = REFRESH_INTERVAL, AutoReset = true };
            refreshTimer.Elapsed += (sender, e) => RefreshTunnels();
            refreshTimer.Start();
        }

        private bool LoadTunnels()
        {
            var response = new RestHttpHelper<ApiResponse<List<NetTunnel>>>().Get(Config.Initialize().tunnelUrl + "tunnel/center/list", null, false);
            // A null, unsuccessful or empty reply counts as a failure; false lets RefreshTunnels
            // skip pinging.
            if (response == null || !response.Success || response.Data == null || response.Data.Count == 0)
            {
                LoggerHelp.Error($"获取隧道列表失败:{response?.ErrorMsg}");
                return false;
            }
            Tunnels = response.Data;
            LoggerHelp.Info($"隧道数量:{Tunnels.Count}");
            return true;
        }

        private void RefreshTunnels()
        {
            // Nothing happens while disconnected, and a failed reload skips pinging, so the old
            // ping values stay as they were.
            if (!connectionManager.IsConnected || !LoadTunnels())
            {
                return;
            }
            // Tunnels are pinged one after another, so ten unreachable tunnels can keep this timer
            // tick busy for about 40 seconds.
            foreach (NetTunnel tunnel in Tunnels)
            {
                tunnel.UpdatePing();
            }
        }
    }
}
