/*
 * Routes callbacks from the Connection it creates (passing itself as the receiver) to the Channel
 * whose name matches, and keeps one shared UserList recording which channel names each known user
 * is in. Channels come from CreateChannel and must then be registered with AddChannel before any
 * callback can reach them. SetMainChannel must be called before Connect, a disconnect or a
 * connection loss, because each of these writes a status message to MainChannel without a null
 * check. On disconnect or loss, non-persistent channels are dropped, persistent ones keep their
 * place but lose their users, and UserList is emptied. The event-args classes below carry data for
 * these and the channels' events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CncElectron.Entities;
using ClientCore;
using System.Threading.Tasks;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// Manages the state for IRC connections and channels.
    /// </summary>
    public class ConnectManager  : IConnectManager, IDisposable
    {

        /// <summary>
        /// The connection gets this instance as its callback target. The game collection is only
        /// used to turn a user's ident prefix into a game index when that user joins.
        /// </summary>
        public ConnectManager(GameCollection gc)
        {
            this.connection = new Connection(this);
            this.gameCollection = gc;
        }

        public bool IsConnected { get { return connected; } }

        /// <summary>
        /// Set to true in OnConnected, and set back to false by both the disconnect path and the
        /// connection-loss path.
        /// </summary>
        bool connected = false;

        Connection connection;

        GameCollection gameCollection;

        public Channel MainChannel { get; private set; }

        public event EventHandler<MatchIngStatusEventArgs> MatchingStatusReceived;

        /// <summary>
        /// Registered channels. All lookups go through FindChannel, which ignores case, and
        /// AddChannel rejects a name that is already present under that comparison.
        /// </summary>
        List<Channel> channels = new List<Channel>();

        /// <summary>
        /// Holds one entry per known user across all channels. RemoveChannelFromUser drops an entry
        /// once its Channels list is empty. OnUserListReceived replaces the whole list with a
        /// sorted copy, so code holding the old reference sees a stale list.
        /// </summary>
        public List<UserInfo> UserList = new List<UserInfo>();

        public void OnChannelModesChanged(string userName, string channelName, string modeString,
            List<string> modeParameters)
        {
            // Callbacks for channels that are not registered are ignored. The same rule holds for
            // every per-channel callback below.
            Channel channel = FindChannel(channelName);
            if (channel == null)
                return;
            LoggerHelp.Debug($" OnChannelModesChanged channel name:{channel.ChannelName}");
            channel.OnChannelModesChanged(userName, modeString);
        }

        public void OnChannelTopicChanged(string userName, string channelName, string topic)
        {
        }

        public void OnChatMessageReceived(string receiver, long userId, string senderIdent, string message, int typeCode)
        {
            Channel channel = FindChannel(receiver);
            if (channel == null)
                return;

            // 设置一下是不是房间管理员
            var user = channel.Users.Find(userId);
            var isAdmin = (user != null) &&
                           ( user.IsAdmin);
            // Carriage returns are turned into spaces so the stored text contains none.
            channel.ChatMessageAdd(new ChatMessage(user?.UserInfo.Name, userId, typeCode, DateTime.Now, message.Replace('\r',' ')));
        }

        public void OnChatMessageReceived(string channelName, GameLobbyChatInfo chatInfo)
        {
            Channel channel = FindChannel(channelName);
            if (channel == null)
                return;
            // A persistent channel receives the full lobby chat info, even when Msg is empty.
            // Other channels only get a plain ChatMessage, and only when Msg has text.
            if (channel.Persistent)
            {
                channel.LobbyChatMessageAdd(chatInfo);
                return;
            }
            
            if (!string.IsNullOrEmpty(chatInfo.Msg))
            {
                channel.ChatMessageAdd(new ChatMessage(chatInfo.UserName, chatInfo.UserId, chatInfo.NoticeType, DateTime.Now, chatInfo.Msg));
            }
        }

        public void OnConnectAttemptFailed()
        {
            
        }

        public event EventHandler Connected;
        public void OnConnected()
        {
            connected = true;
            Connected?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<ConnectionLostEventArgs> ConnectionLost;
        public void OnConnectionLost(string reason)
        {
            DoConnectionLost(reason);
        }

        private void DoConnectionLost(string reason)
        {
            // The event is raised before cleanup, so handlers still see the channels and users as
            // they were when the connection dropped.
            ConnectionLost?.Invoke(this, new ConnectionLostEventArgs(reason));

            // After RemoveAt, i is stepped back so the element that shifted into slot i is checked
            // next. Example with [A temp, B temp, C persistent]: A is removed at i=0, i returns to
            // 0, B is removed, and then C has its users cleared.
            for (int i = 0; i < channels.Count; i++)
            {
                if (!channels[i].Persistent)
                {
                    channels.RemoveAt(i);
                    i--;
                }
                else
                    channels[i].ClearUsers();
            }

            UserList.Clear();
            // Precondition: MainChannel must be set. The notice uses type code 4.
            MainChannel.AddMessage(new ChatMessage(4, "连接已经丢失"));
            connected = false;
        }

        public event EventHandler<PrivateCTCPEventArgs> PrivateCTCPReceived;

        public void OnCTCPParsed(string channelName, string message, long senderId)
        {
            // The work runs on a thread-pool task, so this call returns at once. Channel CTCP
            // handlers and PrivateCTCPReceived handlers therefore run off the caller's thread and
            // may overlap with other callbacks.
            Task.Run((() =>
            {
                Channel channel = FindChannel(channelName);

                // When no channel matches, the message counts as private only if the channel name
                // equals the local user id as text. Any other unmatched message is dropped.
                if (channel == null)
                {
                    // 是否是私聊谈判
                    if (channelName == ProgramConstants.UserId.ToString())
                    {
                        PrivateCTCPEventArgs args = new PrivateCTCPEventArgs(senderId, message);
                        PrivateCTCPReceived?.Invoke(this, args);
                    }

                    return;
                }

                channel.OnCTCPReceived(message, senderId);
            }));
        }

        public event EventHandler Disconnected;
        public void OnDisconnected()
        {
            DoDisconnected();
        }

        /// <summary>
        /// Unlike the connection-loss path, the Disconnected event is raised last, after channels,
        /// the status message and UserList have been handled.
        /// </summary>
        private void DoDisconnected()
        {
            for (int i = 0; i < channels.Count; i++)
            {
                if (!channels[i].Persistent)
                {
                    channels.RemoveAt(i);
                    i--;
                }
                else
                    channels[i].ClearUsers();
            }

            MainChannel.AddMessage(new ChatMessage("您断开了连接"));

            connected = false;
            UserList.Clear();

            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        public void Connect()
        {
            // Precondition: MainChannel must be set. Connect does not wait for ConnectAsync, so
            // connected stays false until OnConnected runs.
            MainChannel.AddMessage(new ChatMessage("连接大厅..."));
            connection.ConnectAsync();
        }

        public void OnIncorrectChannelPassword(string channelName)
        {
            // The null-conditional calls here and in the next two handlers ignore unknown
            // channels.
            Channel channel = FindChannel(channelName);
            channel?.OnJoinGameError("密码错误!");
        }

        public void OnJoinNumberLimit(string channelName)
        {
            Channel channel = FindChannel(channelName);
            channel?.OnJoinGameError("房间人数已满,请稍后再试!");
        }

        public void OnJoinPasswordSuccess(string channelName)
        {
            Channel channel = FindChannel(channelName);
            channel?.OnSubSuccessWithPassword();
        }

        /// <summary>
        /// 收到进入大厅消息
        /// </summary>
        /// <param name="channelName"></param>
        /// <param name="hostId"></param>
        /// <param name="nickName"></param>
        /// <param name="ident"></param>
        /// <param name="avatar"></param>
        public void OnUserJoinedChannel(string channelName, long hostId, string nickName, string ident,string avatar, long userId, string customField)
        {
            // A join for an unregistered channel is ignored entirely: UserList is not touched.
            Channel channel = FindChannel(channelName);
            if (channel == null)
                return;

            // 允许在频道通知前添加管理员前缀。 格式：@（名称）
            bool isAdmin = false;
            string actualNickname = nickName;
            // Example: "@Bob" gives isAdmin true and actualNickname "Bob". The admin flag is
            // stored only on this channel's ChannelUser, not on the shared UserInfo.
            if (nickName.StartsWith("@"))
            {
                isAdmin = true;
                actualNickname = nickName.Remove(0, 1);
            }

            UserInfo user = null;

            // 判断是否存在
            foreach (UserInfo u in UserList)
            {
                // Existing users are matched by name here, whereas every other handler matches
                // users by UserId.
                if (u.Name == actualNickname)
                {
                    // A known user is cloned rather than shared, so this channel's ChannelUser
                    // does not hold the UserList instance. A new user is added to UserList below.
                    user = (UserInfo)u.Clone();
                    break;
                }
            }

            if (user == null)
            {
                // Example: ident "~YR.x@host" gives userIdent "~YR.x" and parts ["~YR", "x"].
                // parts[0] with "~" removed is "YR", which is compared against each game's
                // upper-cased InternalName. FindIndex yields -1 when no game matches. An ident
                // with no "." leaves GameID unset.
                string userIdent = ident.Split('@')[0];
                string[] parts = userIdent.Split('.');
                user = new UserInfo(actualNickname, userIdent, hostId, avatar,userId, customField);
                if (parts.Length > 1)
                {
                    // 设置用户友好游戏名称
                    user.GameID = gameCollection.GameList.FindIndex(g => g.InternalName.ToUpper() == parts[0].Replace("~", string.Empty));
                }
                UserList.Add(user);
            }
            
            ChannelUser channelUser = new ChannelUser(user);
            channelUser.IsAdmin = isAdmin;

            user.Channels.Add(channelName);

            channel.OnUserJoined(channelUser);
        }

        /// <summary>
        /// When the local user is kicked, every user in the channel loses the channel from their
        /// membership, a non-persistent channel is dropped, its users are cleared and the channel
        /// is unsubscribed. When someone else is kicked, only that user's membership changes.
        /// </summary>
        public void OnUserKicked(string channelName, long userId)
        {
            Channel channel = FindChannel(channelName);

            if (channel == null)
                return;

            channel.OnUserKicked(userId);

            if (userId == ProgramConstants.UserId)
            {
                // This must run before ClearUsers, since it walks the channel's current users.
                channel.Users.DoForAllUsers(user => RemoveChannelFromUser(user.UserInfo.UserId, channelName));

                if (!channel.Persistent)
                    channels.Remove(channel);

                channel.ClearUsers();
                connection.UnSubscribe(channelName);
                return;
            }

            RemoveChannelFromUser(userId, channelName);
        }

        public void OnUserLeftChannel(string channelName, long userId)
        {
            ProcessUserLeft(channelName, userId);
        }

        /// <summary>
        /// Shared by the leave and quit callbacks. A quit passes the channel the last run of digits
        /// in the channel name, for example "room_12_345" gives "345". If the name has no digits,
        /// the method returns before any membership cleanup.
        /// </summary>
        private void ProcessUserLeft(string channelName, long userId, bool isQuit = false)
        {
            Channel channel = FindChannel(channelName);

            if (channel == null)
                return;

            if (isQuit)
            {
                var regex = new System.Text.RegularExpressions.Regex(@"(\d+)");
                System.Text.RegularExpressions.MatchCollection mc = regex.Matches(channelName);

                if (mc == null || mc.Count == 0)
                    return;

                channel.OnUserQuit(mc.Last().Value, userId);
            }
            else
                channel.OnUserLeft(userId);

            // When the local user leaves, the cleanup matches the kick path, except that no
            // UnSubscribe is sent.
            if (userId == ProgramConstants.UserId)
            {
                channel.Users.DoForAllUsers(user => RemoveChannelFromUser(user.UserInfo.UserId, channelName));

                if (!channel.Persistent)
                    channels.Remove(channel);

                channel.ClearUsers();
                return;
            }

            RemoveChannelFromUser(userId, channelName);
        }

        /// <summary>
        /// 从所有用户到指定的频道。
        /// </summary>
        /// <param name="userId">用户ID。</param>
        /// <param name="channelName">频道名。</param>
        public void RemoveChannelFromUser(long userId, string channelName)
        {
            // The message is logged for leaves and quits as well as kicks. An unknown id changes
            // nothing.
            LoggerHelp.Info($"收到踢出：{userId}");
            UserInfo user = UserList.Find(a => a.UserId == userId);
            if (user != null)
            {
                user.Channels.Remove(channelName);
                if (user.Channels.Count == 0)
                {
                    // A user in no remaining channel is forgotten, so a later join for that user
                    // is treated as new.
                    UserList.Remove(user);
                }
            }
        }

        /// <summary>
        /// Incoming users are matched to existing entries by UserId, so channels share one instance
        /// per known user. Only unknown users are added from the incoming list. Each user is given
        /// this channel name at most once.
        /// </summary>
        public void OnUserListReceived(string channelName, List<UserInfo> userList)
        {
            Channel channel = FindChannel(channelName);
            if (channel == null)
                return;

            List<ChannelUser> channelUsers = new List<ChannelUser>();

            foreach (var userInfo in userList)
            {
                UserInfo user = UserList.Find(u => u.UserId == userInfo.UserId);
                if (user == null)
                {
                    user = userInfo;
                    UserList.Add(user);
                }

                if (!user.Channels.Contains(channelName))
                {
                    user.Channels.Add(channelName);
                }
                channelUsers.Add(new ChannelUser(user));
            }

            // 通过名称字母先排序
            UserList = UserList.OrderBy(u => u.Name).ToList();

            channel.OnUserListReceived(channelUsers);
        }

        public void OnUserQuitServer(string channelName, long userId)
        {
            ProcessUserLeft(channelName, userId, true);
        }

        public event EventHandler WelcomeMessageReceived;

        public void OnWelcomeMessageReceived(string message)
        {
            this.WelcomeMessageReceived?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 通过名称搜索频道。
        /// </summary>
        /// <param name="channelName">频道名。</param>
        /// <returns>找到的频道（如果未找到，则为null）。</returns>
        public Channel FindChannel(string channelName)
        {
            // Both sides are lower-cased, so "Lobby" and "lobby" are the same channel.
            channelName = channelName.ToLower();

            // A copy is searched, since callbacks on other threads add and remove channels.
            foreach (Channel channel in channels.ToArray())
            {
                if (channel.ChannelName.ToLower() == channelName)
                {
                    return channel;
                }
            }

            return null;
        }

        public Channel CreateChannel(string uiName, string channelName, bool persistent, bool isChatChannel, string password)
        {
            // The channel is not registered here; pass it to AddChannel so callbacks can find it.
            return new Channel(uiName, channelName, persistent, isChatChannel, password, this.connection);
        }

        /// <summary>
        /// 添加通道。
        /// </summary>
        /// <param name="channel">添加的频道。</param>
        public void AddChannel(Channel channel)
        {
            // Throws ArgumentException if a channel with the same name, ignoring case, is already
            // registered.
            if (FindChannel(channel.ChannelName) != null)
            {
                throw new ArgumentException("已经存在频道", "channel");
            }

            channels.Add(channel);
        }

        /// <summary>
        /// 从管理器中删除非持久通道。
        /// </summary>
        /// <param name="channel">要移除的通道。</param>
        public void RemoveChannel(Channel channel)
        {
            // Persistent channels are never removed. Disconnects and self-kicks only clear their
            // users.
            if (channel.Persistent)
                throw new ArgumentException("永久通道无法删除。", "channel");

            channels.Remove(channel);
        }

        public void SendCustomMessage(QueuedMessage qm)
        {
            // Only hands the message to the connection's queue; sending is left to the connection.
            connection.QueueMessage(qm);
        }

        /// <summary>
        /// 构建消息
        /// </summary>
        /// <param name="messageInfo">消息体</param>
        /// <returns></returns>
        public string ConstructMsg(MessageInfo messageInfo)
        {
            // Text building is done entirely by the connection.
            return connection.ConstructMsg(messageInfo);
        }

        public void SetMainChannel(Channel channel)
        {
            MainChannel = channel;
        }

        public void OnUserMatchIng(MatchIngCallBackDTO matchIngCallBack)
        {

            // 用户获得开始向P2P对战
            this.MatchingStatusReceived?.Invoke(this, new MatchIngStatusEventArgs(matchIngCallBack));
        }

        public void OnGameRoomNosReceived(string channelName, GameLobbyChatInfo gameRoomInviteInfo)
        {
            Channel channel = FindChannel(channelName);
            if (channel == null)
                return;

            // Channels that are not registered are ignored here as well.
            channel.GameRoomsReceived(gameRoomInviteInfo);
        }

        #region IDisposable Support
        public void Dispose()
        {
            // The connection is released and nulled before the disconnect cleanup runs.
            // Afterwards, Connect, SendCustomMessage, ConstructMsg or a self-kick on this instance
            // would throw NullReferenceException.
            connection.Dispose();
            connection = null;
            DoDisconnected();
        }
        #endregion
    }

    /// <summary>
    /// Carries the ChannelUser for events about a single channel member.
    /// </summary>
    public class ChannelUserEventArgs : EventArgs
    {
        public ChannelUserEventArgs(ChannelUser user)
        {
            User = user;
        }

        public ChannelUser User { get; private set; }
    }

    public class UserNameEventArgs : EventArgs
    {
        public UserNameEventArgs(long userId)
        {
            UserId = userId;
        }

        public string UserName { get; private set; }

        public long UserId { get; private set; }
    }

    public class SocketMessageEventArgs : EventArgs
    {
        public SocketMessageEventArgs(ChatMessage ircMessage)
        {
            Message = ircMessage;
        }

        public ChatMessage Message { get; private set; }
    }
    public class LobbyChatEventArgs : EventArgs
    {
        public LobbyChatEventArgs(GameLobbyChatInfo gameLobbyChatInfo)
        {
            Message = gameLobbyChatInfo;
        }

        public GameLobbyChatInfo Message { get; private set; }
    }

    public class UserEventArgs : EventArgs
    {
        public UserEventArgs(UserInfo ircUser)
        {
            User = ircUser;
        }

        public UserInfo User { get; private set; }
    }

    public class IndexEventArgs : EventArgs
    {
        public IndexEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }

    public class UserNameChangedEventArgs : EventArgs
    {
        public UserNameChangedEventArgs(string oldUserName, UserInfo user)
        {
            OldUserName = oldUserName;
            User = user;
        }

        public string OldUserName { get; }
        public UserInfo User { get; }
    }

    /// <summary>
    /// Carries a channel CTCP payload together with the sender's id.
    /// </summary>
    public class ChannelCTCPEventArgs : EventArgs
    {
        public ChannelCTCPEventArgs(string message, long senderId)
        {
            Message = message;
            SenderId = senderId;
        }

        public string Message { get; private set; }

        public long SenderId { get; set; }
    }
    /// <summary>
    /// Reason holds the string given to OnConnectionLost.
    /// </summary>
    public class ConnectionLostEventArgs : EventArgs
    {
        public ConnectionLostEventArgs(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; private set; }
    }
    /// <summary>
    /// Raised from OnCTCPParsed on a pool thread, with the sender's id and the raw CTCP message.
    /// </summary>
    public class PrivateCTCPEventArgs : EventArgs
    {
        public PrivateCTCPEventArgs(long sender, string message)
        {
            Sender = sender;
            Message = message;
        }

        public long Sender { get; private set; }

        public string Message { get; private set; }

    }
    /// <summary>
    /// Wraps the matching callback DTO unchanged for MatchingStatusReceived.
    /// </summary>
    public class MatchIngStatusEventArgs : EventArgs
    {
        public MatchIngStatusEventArgs(MatchIngCallBackDTO matchIngCallBack)
        {
            this.matchIngCallBack = matchIngCallBack;
        }

        public MatchIngCallBackDTO matchIngCallBack { get; set; }
    }

    public class UserLeftLobbyEventArgs : EventArgs
    {
        public UserLeftLobbyEventArgs(String roomNo, long userId)
        {
            RoomNo = roomNo;
            UserId = userId;
        }

        public string RoomNo { get; set; }

        public long UserId { get; private set; }

    }
}
