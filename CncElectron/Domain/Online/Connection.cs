/*
 * Keeps one chat link open as STOMP frames over a WebSocket, sends queued commands and turns
 * incoming events into IConnectManager callbacks. The constructor starts SendLoopAsync, which
 * waits until a CONNECTED frame sets connected. ConnectAsync opens the socket, sends CONNECT and
 * starts ReceiveLoopAsync; when that loop loses the socket it clears the queue and the channel
 * set, reports the loss and calls ConnectAsync again. The queue and the channel set are shared
 * with caller threads under locks on themselves, and sendLock keeps frames whole. CONNECT reads
 * the player's values from ProgramConstants, so they must be set before ConnectAsync runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ClientCore;
using CncElectron.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// The chat connection: STOMP 1.2 frames over one WebSocket to Config.wsUrl. It sends CONNECT
    /// with the login headers and the player's name, avatar and custom field, SUBSCRIBE to
    /// /user/queue/events and to /topic/&lt;channel&gt; for each joined channel, UNSUBSCRIBE, and
    /// each command as the JSON body of a SEND to /app/command; it reads MESSAGE frames whose
    /// body is a UserEventDTO (event, destination, body, timestamp).
    /// </summary>
    public class Connection : IDisposable
    {
        /// <summary>
        /// Starts the text of every CTCP notice.
        /// </summary>
        public const string msgStartFlag = "\u0001";

        /// <summary>
        /// Subscribed with the id "events" on every CONNECTED, so each new connection gets the
        /// personal event queue again without tracking it in subscribedChannels.
        /// </summary>
        private const string USER_QUEUE = "/user/queue/events";

        /// <summary>
        /// Milliseconds between a lost or failed connection and the next attempt.
        /// </summary>
        private const int RECONNECT_WAIT = 5000;

        /// <summary>
        /// Starts the send loop at once, but that loop only waits until a CONNECTED frame arrives,
        /// so ConnectAsync still has to be called to open the link.
        /// </summary>
        public Connection(IConnectManager connectionManager)
        {
            this.connectionManager = connectionManager;
            Task.Run(SendLoopAsync);
        }

        private readonly IConnectManager connectionManager;

        /// <summary>
        /// A list rather than a queue because SendLoopAsync picks by priority and due time, not by
        /// arrival order; every access locks the list itself.
        /// </summary>
        private readonly List<QueuedMessage> messageQueue = new List<QueuedMessage>();

        /// <summary>
        /// Starts at zero. QueueMessage and each CONNECTED release it once to wake the send loop,
        /// and surplus releases only cause extra rescans of the queue.
        /// </summary>
        private readonly SemaphoreSlim queueSignal = new SemaphoreSlim(0);

        /// <summary>
        /// One frame at a time on the socket.
        /// </summary>
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Holds lowercased channel names, which also serve as the STOMP subscription id. This lets
        /// UnSubscribe name the subscription, and a second join of the same channel sends no second
        /// SUBSCRIBE.
        /// </summary>
        private readonly HashSet<string> subscribedChannels = new HashSet<string>();

        /// <summary>
        /// Cancelled only by Dispose; it ends a pending connect, receive, send or queue wait.
        /// </summary>
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        /// <summary>
        /// Replaced by each connect attempt. SendFrameAsync always writes to the newest socket, and
        /// Dispose disposes whichever one is current.
        /// </summary>
        private ClientWebSocket socket;

        /// <summary>
        /// True from CONNECTED until the socket is lost; queued messages wait while false.
        /// </summary>
        private volatile bool connected;

        /// <summary>
        /// Once set, the connect loop, the send loop and the receive loop all stop instead of
        /// reconnecting.
        /// </summary>
        private volatile bool disposed;

        public Random Rng { get; } = new Random();

        /// <summary>
        /// Connects and sends CONNECT, trying again after a pause until it succeeds or the connection is disposed.
        /// </summary>
        public async Task ConnectAsync()
        {
            // Only the exception types caught below lead to another try; any other error from the
            // connect escapes to the caller.
            while (!disposed)
            {
                ProgramConstants.WebsocketStatus = (int)WebSocketState.Connecting;
                var newSocket = new ClientWebSocket();
                // Stored before connecting, so Dispose during the handshake disposes this socket
                // and ends the attempt.
                socket = newSocket;
                try
                {
                    // The address is read again on every attempt. A malformed address gives
                    // UriFormatException, which is retried every RECONNECT_WAIT milliseconds like
                    // a network failure.
                    await newSocket.ConnectAsync(new Uri(Config.Initialize().wsUrl), cancellation.Token);
                }
                catch (Exception ex) when (ex is WebSocketException || ex is OperationCanceledException || ex is UriFormatException)
                {
                    LoggerHelp.Error($"chat connect error:{ex.Message}");
                    ProgramConstants.WebsocketStatus = (int)WebSocketState.Closed;
                    // A failure caused by Dispose ends quietly, without the failure callback or
                    // another try.
                    if (disposed)
                        return;
                    connectionManager.OnConnectAttemptFailed();
                    await Task.Delay(RECONNECT_WAIT);
                    continue;
                }

                // The login headers are copied first and the four fixed keys are then set on top,
                // so a login header named "name" is replaced by PLAYERNAME. A null Headers gives
                // just the four keys.
                var headers = new Dictionary<string, string>(ProgramConstants.Headers ?? new Dictionary<string, string>())
                {
                    ["accept-version"] = "1.2",
                    ["name"] = ProgramConstants.PLAYERNAME,
                    ["avatar"] = ProgramConstants.Avatar,
                    ["customField"] = ProgramConstants.CustomField
                };
                // CONNECT is written before reading starts; the server's CONNECTED reply waits in
                // the socket until ReceiveLoopAsync reads it.
                await SendFrameAsync("CONNECT", headers, "");
                // Not awaited. From here on the receive loop owns reconnecting, so ConnectAsync
                // returns as soon as the handshake frame is out.
                _ = ReceiveLoopAsync(newSocket);
                return;
            }
        }

        /// <summary>
        /// Callable from any thread. The message goes out only while connected and once its SendAt
        /// has passed, in the order SendLoopAsync chooses.
        /// </summary>
        public void QueueMessage(QueuedMessage qm)
        {
            lock (messageQueue)
            {
                messageQueue.Add(qm);
            }
            queueSignal.Release();
        }

        public void QueueMessage(QueuedMessageType type, int priority, MessageInfo messageInfo)
        {
            QueueMessage(new QueuedMessage(messageInfo, type, priority));
        }

        /// <summary>
        /// Queues a message that carries the given sequence number.
        /// </summary>
        public void QueueMessage(QueuedMessageType type, int priority, int dataSequence, MessageInfo messageInfo)
        {
            // The ID becomes the "sequence" field of the JSON body; the other overloads leave it
            // at its default.
            QueueMessage(new QueuedMessage(messageInfo, type, priority) { ID = dataSequence });
        }

        /// <summary>
        /// The JSON text of one command, as the server reads it from a SEND body.
        /// </summary>
        public string ConstructMsg(MessageInfo messageInfo)
        {
            // Always uses sequence 0, so the text matches what SendLoopAsync sends for a message
            // whose ID is 0.
            return ConstructMsg(messageInfo, 0);
        }

        private static string ConstructMsg(MessageInfo messageInfo, int sequence)
        {
            // Enum fields are written by name through ToString. The result is one object with the
            // keys command, channel, parameters, sendType, prefix and sequence, in that order.
            return JsonConvert.SerializeObject(new
            {
                command = messageInfo.commandType.ToString(),
                channel = messageInfo.channel,
                parameters = messageInfo.parameters,
                sendType = messageInfo.sendType.ToString(),
                prefix = messageInfo.prefix,
                sequence
            });
        }

        /// <summary>
        /// Stops receiving the messages of a channel.
        /// </summary>
        public void UnSubscribe(string channelName)
        {
            // Lowercased to match the keys the send loop stored. A channel that was never
            // subscribed, or was already removed, sends nothing.
            string channel = channelName.ToLowerInvariant();
            lock (subscribedChannels)
            {
                if (!subscribedChannels.Remove(channel))
                    return;
            }
            // Not awaited; a failed send is only logged inside SendFrameAsync.
            _ = SendFrameAsync("UNSUBSCRIBE", new Dictionary<string, string> { ["id"] = channel }, "");
        }

        /// <summary>
        /// Sends the due message of highest priority, the earliest first among equals; a join
        /// subscribes to its channel before it is sent.
        /// </summary>
        private async Task SendLoopAsync()
        {
            while (!disposed)
            {
                QueuedMessage next = null;
                // Stays infinite unless a message is waiting for its time. An empty queue or a
                // lost connection therefore sleeps until QueueMessage or CONNECTED releases
                // queueSignal.
                TimeSpan wait = Timeout.InfiniteTimeSpan;
                lock (messageQueue)
                {
                    // While not connected nothing is taken, so queued messages stay until the next
                    // CONNECTED or until a loss clears them.
                    if (connected)
                    {
                        DateTime now = DateTime.Now;
                        // Only due messages count, highest Priority first and earliest SendAt
                        // among equals. Example: A has priority 1 and is due, B has priority 5 and
                        // is due, C has priority 9 and is due in one second. B is sent now, A
                        // next, and C when its time comes.
                        next = messageQueue.Where(m => m.SendAt <= now).OrderByDescending(m => m.Priority).ThenBy(m => m.SendAt).FirstOrDefault();
                        // When nothing is due but the queue is not empty, the wait runs to the
                        // earliest SendAt. With that 300 ms ahead, the loop sleeps 300 ms unless a
                        // new message wakes it sooner.
                        if (next != null)
                            messageQueue.Remove(next);
                        else if (messageQueue.Count > 0)
                            wait = messageQueue.Min(m => m.SendAt) - now;
                    }
                }

                if (next == null)
                {
                    try
                    {
                        // Returns on a release or when the wait runs out; cancellation by Dispose
                        // throws and ends the loop.
                        await queueSignal.WaitAsync(wait, cancellation.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    continue;
                }

                // Lowercased so the stored name matches what UnSubscribe removes; the channel may
                // be null for commands that have none.
                string channel = next.Command.channel?.ToLowerInvariant();
                bool subscribe = false;
                // Both JOIN spellings of the enum subscribe. HashSet.Add returns false for a
                // channel already held, so a repeated join sends no second SUBSCRIBE.
                if (next.Command.commandType == OptionCommandType.JOIN || next.Command.commandType == OptionCommandType.Join)
                {
                    lock (subscribedChannels)
                    {
                        subscribe = subscribedChannels.Add(channel);
                    }
                }
                // Both frames are awaited in order and pass through sendLock, so the SUBSCRIBE is
                // on the socket before the SEND that joins.
                if (subscribe)
                    await SendFrameAsync("SUBSCRIBE", new Dictionary<string, string> { ["id"] = channel, ["destination"] = "/topic/" + channel }, "");

                // The message has already left the queue, so a failed send is logged and the
                // message is not queued again.
                await SendFrameAsync("SEND", new Dictionary<string, string> { ["destination"] = "/app/command", ["content-type"] = "application/json" }, ConstructMsg(next.Command, next.ID));
            }
        }

        /// <summary>
        /// Builds the text frame as the command line, one "key:value" line per header, a blank
        /// line, the body and a NUL. Example: UNSUBSCRIBE with id "abc" and an empty body gives
        /// "UNSUBSCRIBE\nid:abc\n\n\0".
        /// </summary>
        private async Task SendFrameAsync(string command, Dictionary<string, string> headers, string body)
        {
            var frame = new StringBuilder(command).Append('\n');
            foreach (var header in headers)
                frame.Append(header.Key).Append(':').Append(header.Value).Append('\n');
            frame.Append('\n').Append(body).Append('\0');

            // ClientWebSocket allows only one send at a time, and the send loop, OnFrame and
            // UnSubscribe may all send at once. The lock also keeps each frame whole.
            await sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes(frame.ToString()), WebSocketMessageType.Text, true, cancellation.Token);
            }
            catch (Exception ex)
            {
                // A lost socket also ends the receive loop, which reports the loss.
                LoggerHelp.Error($"chat send error:{ex.Message}");
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>
        /// Reads frames until the socket closes, then reports the loss and reconnects after a pause.
        /// </summary>
        private async Task ReceiveLoopAsync(ClientWebSocket webSocket)
        {
            // Kept when the server closes the socket normally; an exception replaces it with its
            // own message.
            string reason = "连接已关闭";
            try
            {
                // A WebSocket message may arrive in several pieces. Bytes are gathered until
                // EndOfMessage and only then decoded, so a UTF-8 character split across pieces
                // still decodes whole.
                var buffer = new byte[8192];
                var message = new List<byte>();
                // Carries text across messages, since one STOMP frame can span several WebSocket
                // messages and one message can hold several frames.
                var pending = new StringBuilder();
                while (true)
                {
                    WebSocketReceiveResult result = await webSocket.ReceiveAsync(buffer, cancellation.Token);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    message.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));
                    if (!result.EndOfMessage)
                        continue;
                    pending.Append(Encoding.UTF8.GetString(message.ToArray()));
                    message.Clear();

                    // Each frame ends with a NUL; newlines between frames are heart-beats.
                    int end;
                    // Each pass cuts one complete frame. Example: pending "\nA\0B" yields the
                    // frame "A" after trimming and leaves "B" to be completed by later messages.
                    while ((end = pending.ToString().IndexOf('\0')) >= 0)
                    {
                        string frame = pending.ToString(0, end).TrimStart('\r', '\n');
                        pending.Remove(0, end + 1);
                        OnFrame(frame);
                    }
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is OperationCanceledException || ex is ObjectDisposedException)
            {
                // The reason later handed to OnConnectionLost is the exception's message.
                reason = ex.Message;
            }

            // After Dispose the loop ends without reporting or reconnecting.
            if (disposed)
                return;

            // Messages queued before the loss are dropped rather than sent on the next connection.
            // The channel set is emptied so that later joins subscribe again on the new socket.
            connected = false;
            lock (messageQueue)
            {
                messageQueue.Clear();
            }
            lock (subscribedChannels)
            {
                subscribedChannels.Clear();
            }
            ProgramConstants.WebsocketStatus = (int)WebSocketState.Closed;
            webSocket.Dispose();
            // The callback runs before the pause, so the manager hears of the loss at once, and
            // hears of the next failure or success through ConnectAsync.
            connectionManager.OnConnectionLost(reason);
            await Task.Delay(RECONNECT_WAIT);
            // This does not nest deeply: ConnectAsync returns once CONNECT is sent and a fresh
            // receive loop has started, and then this loop finishes.
            await ConnectAsync();
        }

        private void OnFrame(string frame)
        {
            // The headers end at the first blank line and the body follows it. Example:
            // "MESSAGE\nid:1\n\n{}" gives lines ["MESSAGE","id:1"] and the body "{}". A frame
            // without a blank line has an empty body.
            int split = frame.IndexOf("\n\n");
            string[] lines = (split < 0 ? frame : frame.Substring(0, split)).Split('\n');
            string body = split < 0 ? "" : frame.Substring(split + 2);
            switch (lines[0])
            {
                case "CONNECTED":
                    // Set first so that queued messages become eligible; the release at the end
                    // wakes a send loop that was waiting without a timeout.
                    connected = true;
                    ProgramConstants.WebsocketStatus = (int)WebSocketState.Open;
                    // Renewed on every connection. It is not awaited, and sendLock keeps it whole
                    // beside the send loop's frames.
                    _ = SendFrameAsync("SUBSCRIBE", new Dictionary<string, string> { ["id"] = "events", ["destination"] = USER_QUEUE }, "");
                    connectionManager.OnConnected();
                    queueSignal.Release();
                    break;
                case "MESSAGE":
                    try
                    {
                        // Any error, whether in deserializing or inside the callback itself, is
                        // logged with the body, and reading goes on with the next frame.
                        Dispatch(JsonConvert.DeserializeObject<UserEventDTO>(body));
                    }
                    catch (Exception ex)
                    {
                        LoggerHelp.Error($"chat message error:{ex}，body:{body}");
                    }
                    break;
                case "ERROR":
                    // Only the ERROR frame's header lines are logged, joined with commas; its body
                    // is not.
                    LoggerHelp.Error($"chat server error:{string.Join(",", lines.Skip(1))}");
                    break;
            }
        }

        /// <summary>
        /// Hands one server event to its IConnectManager callback.
        /// </summary>
        private void Dispatch(UserEventDTO userEvent)
        {
            // Destination becomes the channel name passed to every callback.
            string channel = userEvent.Destination;
            // Null when Body is not a JToken. Events that index body would then throw, and OnFrame
            // catches and logs that.
            JToken body = userEvent.Body as JToken;
            // Event names not listed here are ignored.
            switch (userEvent.Event)
            {
                case "welcome":
                    connectionManager.OnWelcomeMessageReceived(userEvent.Body?.ToString());
                    break;
                case "join":
                    // The explicit casts need each field present with a fitting value. A missing
                    // numeric field makes the cast throw, and the join is then only logged.
                    connectionManager.OnUserJoinedChannel(channel, (long)body["hostId"], (string)body["name"], (string)body["ident"], (string)body["avatar"], (long)body["userId"], (string)body["customField"]);
                    break;
                case "part":
                    connectionManager.OnUserLeftChannel(channel, (long)body["userId"]);
                    break;
                case "quit":
                    connectionManager.OnUserQuitServer(channel, (long)body["userId"]);
                    break;
                case "kick":
                    connectionManager.OnUserKicked(channel, (long)body["userId"]);
                    break;
                case "userList":
                    connectionManager.OnUserListReceived(channel, body.ToObject<List<UserInfo>>());
                    break;
                case "chat":
                    connectionManager.OnChatMessageReceived(channel, body.ToObject<GameLobbyChatInfo>());
                    break;
                case "notice":
                    string message = (string)body["message"];
                    if (message != null && message.StartsWith(msgStartFlag, StringComparison.Ordinal))
                        connectionManager.OnCTCPParsed(channel, message.Substring(msgStartFlag.Length), (long)body["senderId"]);
                    break;
                case "passwordOk":
                    connectionManager.OnJoinPasswordSuccess(channel);
                    break;
                case "passwordError":
                    connectionManager.OnIncorrectChannelPassword(channel);
                    break;
                case "full":
                    connectionManager.OnJoinNumberLimit(channel);
                    break;
                case "mode":
                    // A missing parameters field throws here, and OnFrame logs it.
                    connectionManager.OnChannelModesChanged((string)body["userName"], channel, (string)body["modeString"], body["parameters"].ToObject<List<string>>());
                    break;
                case "matching":
                    connectionManager.OnUserMatchIng(body.ToObject<MatchIngCallBackDTO>());
                    break;
                case "roomNos":
                    connectionManager.OnGameRoomNosReceived(channel, body.ToObject<GameLobbyChatInfo>());
                    break;
            }
        }

        public void Dispose()
        {
            // disposed is set first, so the loops woken by the cancel and by the socket disposal
            // stop instead of reconnecting. The instance cannot be connected again.
            disposed = true;
            connected = false;
            cancellation.Cancel();
            socket?.Dispose();
            ProgramConstants.WebsocketStatus = (int)WebSocketState.Closed;
        }
    }
}
