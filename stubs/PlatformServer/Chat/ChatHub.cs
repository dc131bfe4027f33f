// Stand-in for the platform's chat server: STOMP 1.2 over the WebSocket at ws/websocket.
//
// The protocol, shared by this hub and the client's Connection (design section 4):
// Frames: the command line, "name:value" header lines, an empty line, the body, a NUL byte; one
// frame per WebSocket text message, UTF-8, headers not escaped. Channel names go lower case.
// Client -> server
//   CONNECT      accept-version:1.2, the login headers (access_token: the user id), name, avatar,
//                customField. Answer CONNECTED (version:1.2); without a numeric access_token
//                ERROR (message header) and the socket is closed.
//   SUBSCRIBE    id, destination: /user/queue/events (id "events", right after CONNECTED; the hub
//                answers with welcome) or /topic/<channel> (id = the channel, sent before the JOIN).
//   UNSUBSCRIBE  id.
//   SEND         destination:/app/command, content-type:application/json, body: one command as
//                Connection.ConstructMsg writes it:
//                {"command","channel","parameters","sendType","prefix","sequence"}
//                command is an OptionCommandType name, sendType a JoinSendType name, channel the
//                target channel; prefix and sequence (the number it was queued with, else 0) are
//                not read. By command, with its parameters:
//     JOIN, Join [channel, password, name, avatar, customField]: the first join creates the channel
//                with this password and the joiner as its host; a wrong password -> passwordError;
//                a new member past maxPlayersOfChannel -> full; else passwordOk to the joiner,
//                join to the channel (to the joiner alone if already a member or sendType is
//                SilenceJoin), userList to the joiner.
//     PART       [channel]: part to the channel; an empty channel is removed.
//     KICK       [channel, userId]: host only; kick to the channel and the user is removed.
//     BAN        [channel, mode, mask]: host only; mode to the channel.
//     NOTICE     [channel, text]: notice to the channel.
//     PRIVATE    [noticeType, text]: chat to the channel.
//   A text that reaches the platform over HTTP (noticeMsg) is handled as if its user sent it here, but for
//   join-room's JOIN, which leaves the channel to the joiner's own JOIN (HandleCommand).
// Server -> client
//   MESSAGE      destination, subscription, message-id, content-type:application/json; body a
//                UserEventDTO {"event","destination" (the channel),"body","timestamp" (seconds)}.
//                "To the channel": to the sockets of its members (and of the one leaving it)
//                subscribed to /topic/<channel>, the sender's too; "to the user": to the user's
//                sockets subscribed to /user/queue/events.
//     welcome        "text"                                      -> OnWelcomeMessageReceived
//     join           {hostId,name,ident,avatar,userId,customField}; hostId: the channel's host,
//                    ident: the user id as text                  -> OnUserJoinedChannel
//     part, quit, kick {userId}                  -> OnUserLeftChannel, OnUserQuitServer, OnUserKicked
//     userList       [{userId,name,ident,avatar,hostUserId,customField}] -> OnUserListReceived
//     chat           {userId,userName,avatar,msg,noticeType} (GameLobbyChatInfo) -> OnChatMessageReceived
//     notice         {senderId,message}; a message starting with Connection.msgStartFlag (U+0001)
//                    -> OnCTCPParsed with the rest of it
//     passwordOk, passwordError, full   null  -> OnJoinPasswordSuccess, OnIncorrectChannelPassword,
//                                              OnJoinNumberLimit
//     mode           {userName,modeString,parameters}            -> OnChannelModesChanged
//     matching       MatchIngCallBackDTO                         -> OnUserMatchIng
//     roomNos        {roomNos,version,havePas}                   -> OnGameRoomNosReceived
//   When the last socket of a user closes, the user leaves every channel with quit to each.
// The client sends its queued commands by priority (highest first), then SendAt; a lost socket
// -> OnConnectionLost, the queue and subscriptions dropped, a new connection after 5 s.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace PlatformServer.Chat
{
    /// <summary>
    /// The chat channels, their members and the sockets subscribed to them.
    /// </summary>
    public class ChatHub
    {
        private const string UserQueue = "/user/queue/events";
        private const string TopicPrefix = "/topic/";

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        private readonly Func<string, int> maxPlayersOfChannel;
        private readonly object gate = new object();
        private readonly List<ChatSession> sessions = new List<ChatSession>();
        private readonly Dictionary<string, ChatChannel> channels = new Dictionary<string, ChatChannel>();
        private readonly Dictionary<long, ChatUser> users = new Dictionary<long, ChatUser>();
        private long messageId;

        public ChatHub(Func<string, int> maxPlayersOfChannel)
        {
            this.maxPlayersOfChannel = maxPlayersOfChannel;
        }

        public int OnlineCount
        {
            get
            {
                lock (gate)
                {
                    return sessions.Where(s => s.Connected).Select(s => s.UserId).Distinct().Count();
                }
            }
        }

        public async Task AcceptAsync(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
            var session = new ChatSession(socket);
            Task sending = session.SendLoopAsync();
            lock (gate)
            {
                sessions.Add(session);
            }
            // The host's stop ends the socket too, so clients see the server go.
            var lifetime = context.RequestServices.GetRequiredService<IHostApplicationLifetime>();
            using var stop = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, lifetime.ApplicationStopping);
            try
            {
                var buffer = new byte[8192];
                var message = new List<byte>();
                var pending = new StringBuilder();
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, stop.Token);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    message.AddRange(buffer.Take(result.Count));
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    pending.Append(Encoding.UTF8.GetString(message.ToArray()));
                    message.Clear();
                    foreach (StompFrame frame in StompFrame.TakeFrames(pending))
                    {
                        OnFrame(session, frame);
                    }
                }
            }
            catch (Exception ex) when (ex is WebSocketException || ex is OperationCanceledException)
            {
            }
            finally
            {
                Close(session);
                session.Complete();
                await sending;
            }
        }

        /// <summary>
        /// passwordChecked: a JOIN the platform let through after its own room password check. The channel part is left to
        /// the joiner's own JOIN, sent with the channel key once it listens to the channel, so the members' answers to the
        /// join reach it.
        /// </summary>
        public void HandleCommand(long userId, string commandText, bool passwordChecked = false)
        {
            ChatCommand command = JsonSerializer.Deserialize<ChatCommand>(commandText, JsonOptions);
            string channelName = (command.Channel ?? "").ToLowerInvariant();
            string type = command.Command.ToUpperInvariant();
            // Asked before the lock, so the rooms' owner may call this hub while holding its own.
            int maxPlayers = type == "JOIN" ? maxPlayersOfChannel(channelName) : 0;
            lock (gate)
            {
                switch (type)
                {
                    case "JOIN":
                        if (!passwordChecked)
                        {
                            Join(userId, channelName, command, maxPlayers);
                        }
                        break;
                    case "PART":
                        Leave(channelName, userId, "part");
                        break;
                    case "KICK":
                        if (IsHost(channelName, userId))
                        {
                            Leave(channelName, long.Parse(command.Param(1)), "kick");
                        }
                        break;
                    case "BAN":
                        if (IsHost(channelName, userId))
                        {
                            ToChannel(channelName, "mode", new { userName = User(userId).Name, modeString = command.Param(1), parameters = command.Parameters.Skip(2) });
                        }
                        break;
                    case "NOTICE":
                        ToChannel(channelName, "notice", new { senderId = userId, message = command.Param(1) });
                        break;
                    case "PRIVATE":
                        ChatUser sender = User(userId);
                        ToChannel(channelName, "chat", new { userId, userName = sender.Name, avatar = sender.Avatar, msg = command.Param(1), noticeType = int.Parse(command.Param(0)) });
                        break;
                }
            }
        }

        public void SendToUser(long userId, string eventName, string destination, object body)
        {
            lock (gate)
            {
                ToUser(userId, eventName, destination, body);
            }
        }

        public void SendToChannel(string channel, string eventName, object body)
        {
            lock (gate)
            {
                ToChannel(channel.ToLowerInvariant(), eventName, body);
            }
        }

        private void OnFrame(ChatSession session, StompFrame frame)
        {
            if (frame.Command == "CONNECT" || frame.Command == "STOMP")
            {
                if (!long.TryParse(frame.Header("access_token"), out long userId))
                {
                    session.Send(new StompFrame("ERROR", "", "message", "access_token is not a user id"));
                    session.Complete();
                    return;
                }
                lock (gate)
                {
                    session.UserId = userId;
                    session.Connected = true;
                    ChatUser user = User(userId);
                    user.Name = frame.Header("name") ?? user.Name;
                    user.Avatar = frame.Header("avatar") ?? user.Avatar;
                    user.CustomField = frame.Header("customField") ?? user.CustomField;
                }
                session.Send(new StompFrame("CONNECTED", "", "version", "1.2", "heart-beat", "0,0"));
                return;
            }
            if (!session.Connected)
            {
                return;
            }
            switch (frame.Command)
            {
                case "SUBSCRIBE":
                    lock (gate)
                    {
                        session.Subscriptions[frame.Header("id")] = frame.Header("destination");
                        if (frame.Header("destination") == UserQueue)
                        {
                            ToUser(session.UserId, "welcome", null, $"Welcome {User(session.UserId).Name}");
                        }
                    }
                    break;
                case "UNSUBSCRIBE":
                    lock (gate)
                    {
                        session.Subscriptions.Remove(frame.Header("id"));
                    }
                    break;
                case "SEND":
                    if (frame.Header("destination") == "/app/command")
                    {
                        HandleCommand(session.UserId, frame.Body);
                    }
                    break;
                case "DISCONNECT":
                    session.Complete();
                    break;
            }
        }

        private void Join(long userId, string channelName, ChatCommand command, int maxPlayers)
        {
            ChatUser user = User(userId);
            user.Name = command.Param(2) ?? user.Name;
            user.Avatar = command.Param(3) ?? user.Avatar;
            user.CustomField = command.Param(4) ?? user.CustomField;
            string password = command.Param(1) ?? "";
            if (!channels.TryGetValue(channelName, out ChatChannel channel))
            {
                channel = new ChatChannel { Password = password, HostId = userId };
                channels[channelName] = channel;
            }
            else if (channel.Password != password)
            {
                ToUser(userId, "passwordError", channelName, null);
                return;
            }
            bool isMember = channel.Members.Contains(userId);
            if (!isMember && maxPlayers > 0 && channel.Members.Count >= maxPlayers)
            {
                ToUser(userId, "full", channelName, null);
                return;
            }
            if (!isMember)
            {
                channel.Members.Add(userId);
            }
            ToUser(userId, "passwordOk", channelName, null);
            var joined = new { hostId = channel.HostId, name = user.Name, ident = userId.ToString(), avatar = user.Avatar, userId, customField = user.CustomField };
            if (isMember || command.SendType == "SilenceJoin")
            {
                ToUser(userId, "join", channelName, joined);
            }
            else
            {
                ToChannel(channelName, "join", joined);
            }
            ToUser(userId, "userList", channelName, channel.Members.Select(id => new { userId = id, name = User(id).Name, ident = id.ToString(), avatar = User(id).Avatar, hostUserId = channel.HostId, customField = User(id).CustomField }).ToList());
        }

        private void Leave(string channelName, long userId, string eventName)
        {
            if (channels.TryGetValue(channelName, out ChatChannel channel) && channel.Members.Remove(userId))
            {
                ToChannel(channelName, eventName, new { userId }, userId);
                if (channel.Members.Count == 0)
                {
                    channels.Remove(channelName);
                }
            }
        }

        private void Close(ChatSession session)
        {
            lock (gate)
            {
                sessions.Remove(session);
                if (!session.Connected || sessions.Any(s => s.Connected && s.UserId == session.UserId))
                {
                    return;
                }
                foreach (var pair in channels.Where(c => c.Value.Members.Contains(session.UserId)).ToList())
                {
                    Leave(pair.Key, session.UserId, "quit");
                }
            }
        }

        private bool IsHost(string channelName, long userId)
        {
            return channels.TryGetValue(channelName, out ChatChannel channel) && channel.HostId == userId;
        }

        private ChatUser User(long userId)
        {
            if (!users.TryGetValue(userId, out ChatUser user))
            {
                user = new ChatUser { Name = userId.ToString() };
                users[userId] = user;
            }
            return user;
        }

        private void ToUser(long userId, string eventName, string destination, object body)
        {
            Deliver(sessions.Where(s => s.UserId == userId), UserQueue, eventName, destination, body);
        }

        /// <summary>
        /// To the members of the channel (and the one leaving it) subscribed to its topic.
        /// </summary>
        private void ToChannel(string channelName, string eventName, object body, long leaving = 0)
        {
            channels.TryGetValue(channelName, out ChatChannel channel);
            Deliver(sessions.Where(s => s.UserId == leaving || channel != null && channel.Members.Contains(s.UserId)), TopicPrefix + channelName, eventName, channelName, body);
        }

        private void Deliver(IEnumerable<ChatSession> targets, string subscribed, string eventName, string destination, object body)
        {
            string json = JsonSerializer.Serialize(new { @event = eventName, destination, body, timestamp = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() }, JsonOptions);
            foreach (ChatSession session in targets)
            {
                foreach (var subscription in session.Subscriptions.Where(s => s.Value == subscribed))
                {
                    session.Send(new StompFrame("MESSAGE", json, "destination", subscribed, "subscription", subscription.Key, "message-id", (++messageId).ToString(), "content-type", "application/json"));
                }
            }
        }

        private class ChatChannel
        {
            public string Password;
            public long HostId;
            public readonly List<long> Members = new List<long>();
        }

        private class ChatUser
        {
            public string Name;
            public string Avatar;
            public string CustomField;
        }

        private class ChatCommand
        {
            public string Command { get; set; }
            public string Channel { get; set; }
            public List<string> Parameters { get; set; } = new List<string>();
            public string SendType { get; set; }

            public string Param(int index)
            {
                return index < Parameters.Count ? Parameters[index] : null;
            }
        }
    }
}
