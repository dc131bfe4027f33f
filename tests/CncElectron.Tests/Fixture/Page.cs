/*
 * Connects to the bridge's websocket, registers as a window's page by sending its URL as the first
 * frame, then runs a background loop that collects incoming messages into a locked list. Next
 * marks each message it returns as taken, so successive calls walk through messages of one type in
 * arrival order; Has looks at all of them, taken or not. Sends go through a semaphore because the
 * receive loop also answers heartbeats on the same socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ClientCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CncElectron.Tests.Fixture
{
    /// <summary>
    /// A renderer on the Electron stand-in's bridge, as the page at a window's URL: sends ToMainSyncMessage,
    /// keeps every WebSyncFromElectron message and answers the heartbeat.
    /// </summary>
    public sealed class Page : IDisposable
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();
        /// <summary>
        /// Every message received since connecting, in arrival order; guarded by locking the list
        /// itself because the receive loop adds while tests read.
        /// </summary>
        private readonly List<Received> received = new List<Received>();
        /// <summary>
        /// Lets one send run at a time; ClientWebSocket allows only one outstanding send.
        /// </summary>
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1);

        public Page(int port, string path)
        {
            socket.ConnectAsync(new Uri($"ws://localhost:{port}/electron/ipc"), CancellationToken.None).Wait();
            SendText($"http://localhost:{port}{path} ");
            Task.Run(Receive);
        }

        /// <summary>
        /// What a page's script does: ipcRenderer.send('ToMainSyncMessage', JSON.stringify({msgType, jsonInfo})).
        /// </summary>
        public void Send(ChannelMsgType type, object jsonInfo)
        {
            SendFrame(IpcChannel.ToMainSyncMessage.ToString(), JsonConvert.SerializeObject(new { msgType = (int)type, jsonInfo }));
        }

        /// <summary>
        /// The first message of that type (and match) not taken yet, waiting for it; its jsonInfo parsed.
        /// </summary>
        public JToken Next(ChannelMsgType type, Func<JToken, bool> match = null, int seconds = 30)
        {
            Received found = null;
            // The first untaken match is marked taken inside the same lock, so two waiters can't
            // both claim it.
            Client.WaitUntil(() =>
            {
                lock (received)
                {
                    found = received.FirstOrDefault(a => !a.Taken && a.Type == (int)type && (match == null || match(a.Info)));
                    if (found != null)
                    {
                        found.Taken = true;
                    }
                }
                return found != null;
            }, seconds, "renderer message " + type);
            return found.Info;
        }

        /// <summary>
        /// Whether a message of that type (and match) came, without waiting or taking it.
        /// </summary>
        public bool Has(ChannelMsgType type, Func<JToken, bool> match = null)
        {
            lock (received)
            {
                // Counts taken messages too, so it also sees ones an earlier Next already
                // consumed.
                return received.Any(a => a.Type == (int)type && (match == null || match(a.Info)));
            }
        }

        private void SendFrame(string channel, params object[] args)
        {
            SendText(JsonConvert.SerializeObject(new { channel, args }));
        }

        private void SendText(string text)
        {
            sending.Wait();
            try
            {
                socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }
            finally
            {
                sending.Release();
            }
        }

        private async Task Receive()
        {
            // Fragments of one message are appended after count, so a whole message must fit in
            // the 1 MiB buffer.
            var buffer = new byte[1 << 20];
            while (socket.State == WebSocketState.Open)
            {
                int count = 0;
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), CancellationToken.None);
                    count += result.Count;
                }
                while (!result.EndOfMessage);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return;
                }
                JObject frame = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, count));
                string channel = (string)frame["channel"];
                if (channel == IpcChannel.WebSyncHeartbeat.ToString())
                {
                    // Heartbeats are answered on the same channel with an empty string argument.
                    SendFrame(channel, "");
                }
                else if (channel == IpcChannel.WebSyncFromElectron.ToString())
                {
                    // The message is the first argument; its jsonInfo is itself a JSON string,
                    // parsed again, and an empty or missing one becomes a JSON null.
                    JToken message = frame["args"][0];
                    string info = (string)message["jsonInfo"];
                    lock (received)
                    {
                        received.Add(new Received { Type = (int)message["msgType"], Info = string.IsNullOrEmpty(info) ? JValue.CreateNull() : JToken.Parse(info) });
                    }
                }
            }
        }

        public void Dispose()
        {
            socket.Abort();
            socket.Dispose();
        }

        /// <summary>
        /// One received message; Taken is set by Next and read only under the list's lock.
        /// </summary>
        private sealed class Received
        {
            public int Type;
            public JToken Info;
            public bool Taken;
        }
    }
}
