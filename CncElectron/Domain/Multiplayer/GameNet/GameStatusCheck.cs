/*
 * Polls network health on a timer and pushes the results to the renderer windows. NetStatusCheck
 * keeps one shared instance. RefreshServerStatusAsync stores the tunnel and starts a timer. Each
 * tick refreshes the tunnel ping and packet loss. Every sixth tick it also times a game-server
 * status request and caches the result. Each tick then sends the tunnel figures, server status and
 * websocket status in one update. ExtendedWebClient puts a fixed timeout on each request, and
 * PlayerCountEventArgs carries a player count.
 */
using ClientCore;
using CncElectron.Domain.Component;
using CncElectron.Entities;
using System;
using System.Net;
using Timer = System.Timers.Timer;

#pragma warning disable IDE0059
namespace CncElectron.Domain.Multiplayer.GameNet
{
    public class NetStatusCheck
    {
        private NetTunnel netTunnel;

        private static NetStatusCheck instance;

        /// <summary>
        /// Creates the instance on the first call; later calls return that same object.
        /// </summary>
        public static NetStatusCheck Initialize()
        {
            if (instance == null)
            {
                instance = new NetStatusCheck();
                return instance;
            }
            return instance;
        }

        private Timer refreshTimer;

        private string serverStatus;
        private int skipCount;

        public void RefreshServerStatusAsync(NetTunnel netTunnel)
        {
            this.netTunnel = netTunnel;
            // The 1 ms interval makes the first check run almost at once; the handler then raises
            // it to 5000 ms.
            refreshTimer = new()
            {
                Interval = 1,
                Enabled = true
            };
            refreshTimer.Elapsed += RefreshStatus_Elapsed;
            refreshTimer.Start();
        }

        private void RefreshStatus_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (refreshTimer.Interval == 1)
            {
                refreshTimer.Interval = 5000;
            }
            CheckStatus();
        }

        public void CheckStatus()
        {
            try
            {
                AllNetworkInfo allNetworkInfo = new();
                if (netTunnel != null)
                {
                    netTunnel.UpdatePing();
                    allNetworkInfo.TunnelPing = netTunnel.PingInMs;
                    allNetworkInfo.TunnelPkLose = netTunnel.PackageLose;
                }

                //game server
                long time = UniversalUtil.GetUtcTimeMs();
                // skipCount starts at 0, so the first call queries the server, resets the count
                // and leaves it at 1. Calls two to six see 1–5 and reuse the cached serverStatus.
                // The seventh sees 6 and queries again: about every 30 s at a 5 s interval.
                if (skipCount % 6 == 0)
                {
                    HttpStatusCode statusCode = GameApiComponent.ServerStatus();
                    if (statusCode == HttpStatusCode.OK)
                    {
                        // Milliseconds from just before the request until it returned OK; "-1"
                        // marks any other status code.
                        serverStatus = (UniversalUtil.GetUtcTimeMs() - time).ToString();
                    }
                    else
                    {
                        serverStatus = "-1";
                    }

                    skipCount = 0;
                }

                allNetworkInfo.ServerStatus = serverStatus;
                allNetworkInfo.WsStatus = ProgramConstants.WebsocketStatus;

                skipCount++;
                // set to all panels
                WindowManager.Initialize().SendToRenderer(ChannelMsgType.UpdateNetworkInfo, allNetworkInfo, true);
            }
            catch (Exception ex)
            {
                // Any failure only logs, and no update is sent for that tick.
                LoggerHelp.Error($"RefreshStatus error:{ex}");
            }
        }
    }

    internal class ExtendedWebClient : WebClient
    {
        private readonly int timeout;
        public ExtendedWebClient(int timeout) : base()
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest webRequest = base.GetWebRequest(address);
            // WebRequest.Timeout is in milliseconds.
            webRequest.Timeout = timeout;
            return webRequest;
        }
    }

    internal class PlayerCountEventArgs : EventArgs
    {
        public PlayerCountEventArgs(int playerCount)
        {
            this.PlayerCount = playerCount;
        }

        public int PlayerCount { get; set; }
    }
}
