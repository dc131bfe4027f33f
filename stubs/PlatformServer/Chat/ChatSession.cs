// Stand-in for the platform's chat server: one client socket of ChatHub.
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace PlatformServer.Chat
{
    /// <summary>
    /// A connected socket: its user, its subscriptions (id -> destination) and its frames to send, in order.
    /// </summary>
    internal class ChatSession
    {
        private readonly WebSocket socket;
        private readonly Channel<StompFrame> outbox = Channel.CreateUnbounded<StompFrame>();

        public ChatSession(WebSocket socket)
        {
            this.socket = socket;
        }

        public long UserId { get; set; }

        public bool Connected { get; set; }

        public Dictionary<string, string> Subscriptions { get; } = new Dictionary<string, string>();

        public void Send(StompFrame frame)
        {
            outbox.Writer.TryWrite(frame);
        }

        /// <summary>
        /// No more frames: the send loop closes the socket once the queued ones are out.
        /// </summary>
        public void Complete()
        {
            outbox.Writer.TryComplete();
        }

        public async Task SendLoopAsync()
        {
            try
            {
                await foreach (StompFrame frame in outbox.Reader.ReadAllAsync())
                {
                    await socket.SendAsync(Encoding.UTF8.GetBytes(frame.ToString()), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException)
            {
            }
        }
    }
}
