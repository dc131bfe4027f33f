/*
 * Describes one tunnel server read from the tunnel centre's JSON list, using the "address" and
 * "port" fields, and measures it with ICMP pings. UpdatePing blocks for up to four one-second
 * timeouts, then overwrites the average delay and the loss percentage together.
 */
using System;
using System.Net.NetworkInformation;
using ClientCore;
using Newtonsoft.Json;

namespace CncElectron.Domain.Multiplayer.GameNet
{
    /// <summary>
    /// 一台隧道服务器（隧道中心列表中的一项）及其延迟与丢包
    /// </summary>
    public class NetTunnel
    {
        private const int PING_COUNT = 4;

        private const int PING_TIMEOUT = 1000;

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }

        /// <summary>
        /// 平均延迟（毫秒），全部超时为 -1
        /// </summary>
        public int PingInMs { get; private set; } = -1;

        /// <summary>
        /// 丢包率（百分数）
        /// </summary>
        public string PackageLose { get; private set; } = "0";

        /// <summary>
        /// 向隧道服务器发送几次 ping，更新平均延迟与丢包率
        /// </summary>
        public void UpdatePing()
        {
            int received = 0;
            long totalTime = 0;
            // Only Address is pinged; Port plays no part in the measurement.
            using (Ping ping = new Ping())
            {
                for (int i = 0; i < PING_COUNT; i++)
                {
                    try
                    {
                        PingReply reply = ping.Send(Address, PING_TIMEOUT);
                        if (reply.Status == IPStatus.Success)
                        {
                            received++;
                            totalTime += reply.RoundtripTime;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A ping that throws is counted as lost, the same as a timeout.
                        LoggerHelp.Warn($"ping tunnel {Address} error:{ex.Message}");
                    }
                }
            }
            // Only successful replies are averaged: replies of 20, 30 and 40 ms give 30.
            PingInMs = received == 0 ? -1 : (int)(totalTime / received);
            // Integer percentage of lost pings: one lost out of four gives "25", and all lost
            // gives "100".
            PackageLose = ((PING_COUNT - received) * 100 / PING_COUNT).ToString();
        }
    }
}
