// Stand-in for Electron's ipcMain: messages to and from the pages over the bridge's WebSocket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElectronNET.API
{
    /// <summary>
    /// Routes {channel, args} frames: a page's send reaches the listeners of its channel, Send reaches
    /// every page of that window or open at the path of the URL it shows.
    /// </summary>
    public sealed class IpcMain
    {
        private readonly Dictionary<string, List<Action<object>>> listeners = new Dictionary<string, List<Action<object>>>();
        private readonly List<RendererConnection> connections = new List<RendererConnection>();

        internal IpcMain()
        {
        }

        /// <summary>
        /// The listener gets the first argument the page sent: a string as is, an object or array as a JToken.
        /// </summary>
        public void On(string channel, Action<object> listener)
        {
            lock (listeners)
            {
                if (!listeners.TryGetValue(channel, out List<Action<object>> list))
                {
                    listeners[channel] = list = new List<Action<object>>();
                }
                list.Add(listener);
            }
        }

        public void Send(BrowserWindow window, string channel, params object[] data)
        {
            string path = new Uri(window.Url).AbsolutePath;
            string frame = JsonConvert.SerializeObject(new { channel, args = data });
            RendererConnection[] targets;
            lock (connections)
            {
                targets = connections.Where(a => a.WindowId == window.Id || string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase)).ToArray();
            }
            foreach (RendererConnection connection in targets)
            {
                connection.Send(frame);
            }
        }

        /// <summary>
        /// Serves one page's socket: its first frame is the page's location.href, the others are its messages.
        /// </summary>
        internal async Task ServeAsync(WebSocket socket, CancellationToken stopping)
        {
            var connection = new RendererConnection(socket);
            try
            {
                string text;
                while ((text = await ReceiveAsync(socket, stopping)) != null)
                {
                    if (connection.Path != null)
                    {
                        Dispatch(text);
                        continue;
                    }
                    connection.Path = Follow(connection, text);
                    lock (connections)
                    {
                        connections.Add(connection);
                    }
                }
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, stopping);
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex is WebSocketException)
            {
            }
            finally
            {
                lock (connections)
                {
                    connections.Remove(connection);
                }
            }
        }

        /// <summary>
        /// The first frame is "href windowId": a page of a known window that navigated itself moves that window
        /// to its URL, as Electron's window follows its page; the page learns its window's id.
        /// </summary>
        private static string Follow(RendererConnection connection, string text)
        {
            string[] parts = text.Split(' ');
            string path = new Uri(parts[0]).AbsolutePath;
            BrowserWindow window = Electron.WindowManager.BrowserWindows.FirstOrDefault(a => a.Id.ToString() == parts[1])
                ?? Electron.WindowManager.BrowserWindows.FirstOrDefault(a => string.Equals(new Uri(a.Url).AbsolutePath, path, StringComparison.OrdinalIgnoreCase));
            if (window != null)
            {
                window.Follow(parts[0]);
                connection.WindowId = window.Id;
                Task.Delay(200).ContinueWith(task => window.ReadyToShow());
                connection.Send(JsonConvert.SerializeObject(new { channel = "electron:window", args = new[] { window.Id } }));
            }
            return path;
        }

        private void Dispatch(string text)
        {
            JObject message = JObject.Parse(text);
            string channel = (string)message["channel"];
            JToken first = (message["args"] as JArray)?.FirstOrDefault();
            Action<object>[] targets;
            lock (listeners)
            {
                targets = listeners.TryGetValue(channel, out List<Action<object>> list) ? list.ToArray() : new Action<object>[0];
            }
            foreach (Action<object> listener in targets)
            {
                try
                {
                    listener(first is JValue value ? value.Value : first);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("electron: ipcMain listener of " + channel + " failed: " + ex);
                }
            }
        }

        private static async Task<string> ReceiveAsync(WebSocket socket, CancellationToken stopping)
        {
            var buffer = new byte[8192];
            using (var message = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, stopping);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        return null;
                    }
                    message.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);
                return Encoding.UTF8.GetString(message.ToArray());
            }
        }

        /// <summary>
        /// One page's socket and the path it reported; sends go out one at a time, in order.
        /// </summary>
        private sealed class RendererConnection
        {
            private readonly WebSocket socket;

            public RendererConnection(WebSocket socket)
            {
                this.socket = socket;
            }

            public string Path { get; set; }

            public int WindowId { get; set; }

            public void Send(string frame)
            {
                lock (this)
                {
                    try
                    {
                        socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
