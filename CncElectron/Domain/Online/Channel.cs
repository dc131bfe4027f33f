using System;
using System.Collections.Generic;
using ClientCore;
using CncElectron.Entities;


using CncElectron.Domain.IDomain;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// A channel (room) on PSChat.
    /// </summary>
	public class Channel
	{
        /// <summary>
        /// Message cap. AddMessage drops the oldest entry when the list holds exactly this many.
        /// </summary>
        private const int MESSAGE_LIMIT = 1024;

        public Channel(string uiName, string channelName, bool persistent, bool isChatChannel,
            string password, Connection connection)
        {
            // Chat channels keep users sorted by ChannelUserComparison, admins first and then by
            // name. Other channels use an unsorted collection.
            if (isChatChannel)
                users = new SortedUserCollection<ChannelUser>(ChannelUser.ChannelUserComparison);
            else
                users = new UnsortedUserCollection<ChannelUser>();

            UIName = uiName;
            // Stored lowercased, and every outgoing message uses this form.
            ChannelName = channelName.ToLowerInvariant();
            Persistent = persistent;
            IsChatChannel = isChatChannel;
            Password = password;
            this.connection = connection;

            // Persistent channels call the handler once up front, so join and leave notices are
            // off from the start. The subscription keeps them off after each settings save.
            if (persistent)
            {
                Instance_SettingsSaved(null, EventArgs.Empty);
                ClientCore.Settings.UserIniSettings.Instance.SettingsSaved += Instance_SettingsSaved;
            }
        }
        private IUserCollection<ChannelUser> users;
     

		/// <summary>
        /// Gets the name of the channel that shows itself in its UI
        /// tab etc.
        /// </summary>
        public string UIName { get; }

        /// <summary>
        /// Gets the fully qualified channel name of the channel.
        /// E.g. "#mychannel@PSCHAT_GAMES".
        /// </summary>
        public string ChannelName { get; }

        /// <summary>
        /// Gets a value that determines whether the channel is persistent.
        /// </summary>
        public bool Persistent { get; }

        /// <summary>
        /// Gets a value that determines whether the channel is a chat channel.
        /// </summary>
        public bool IsChatChannel { get; }

        /// <summary>
        /// Gets the password of the channel.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Gets the topic of the channel.
        /// </summary>
        public string Topic
        {
            get { return _topic; }
            set
            {
                _topic = value;
                // Only persistent channels record a topic change as a message.
                if (Persistent)
                    AddMessage(new ChatMessage("Topic for " + UIName + " is: " + _topic));
            }
        }

        /// <summary>
        /// Gets the messages in the channel.
        /// </summary>
        public List<ChatMessage> Messages
		{
			get { return messages; }
		}
        private List<ChatMessage> messages = new List<ChatMessage>();

        public IUserCollection<ChannelUser> Users
        {
            get { return users; }
        }
        private string _topic;
        private readonly Connection connection;

		void Instance_SettingsSaved(object sender, EventArgs e)
        {
            notifyOnUserListChange = false;
        }

        /// <summary>
        /// Starts true. The settings handler is the only thing that changes it, and it only sets
        /// false.
        /// </summary>
        bool notifyOnUserListChange = true;

        /// <summary>
        /// This event is for when a user has been added to the channel.
        /// </summary>
        public event EventHandler<ChannelUserEventArgs> UserAdded;

        /// <summary>
        /// Event that is raised when a user has left the channel.
        /// </summary>
        public event EventHandler<UserNameEventArgs> UserLeft;

        /// <summary>
        /// Event that is raised when a user has been kicked from the channel.
        /// </summary>
        public event EventHandler<UserNameEventArgs> UserKicked;


        /// <summary>
        /// Event that is raised when a user has quit the lobby.
        /// </summary>
        public event EventHandler<UserLeftLobbyEventArgs> UserQuitLobby;

        /// <summary>
        /// Event that is raised when a user has updated their game clients index.
        /// </summary>
        public event EventHandler<ChannelUserEventArgs> UserGameIndexUpdated;

        /// <summary>
        /// Event that is raised when a user in the channel changes their name.
        /// </summary>
        public event EventHandler<UserNameChangedEventArgs> UserNameChanged;

        /// <summary>
        /// Event that is raised when a user list is received upon joining.
        /// </summary>
        public event EventHandler UserListReceived;

        /// <summary>
        /// Event that is raised when the user list is cleared.
        /// </summary>
        public event EventHandler UserListCleared;

        /// <summary>
        /// Event that is raised when a message is received.
        /// </summary>
        public event EventHandler<SocketMessageEventArgs> MessageAdded;

        /// <summary>
        /// Event that is raised when a lobby message is received.
        /// </summary>
        public event EventHandler<LobbyChatEventArgs> LobbyMessageAdded;

        /// <summary>
        /// 房间列表
        /// </summary>
        public event EventHandler<LobbyChatEventArgs> GameRoomNosReceivedEvent;

        /// <summary>
        /// Event that is raised when the channel modes are changed.
        /// </summary>
        public event EventHandler<ChannelModeEventArgs> ChannelModesChanged;

        /// <summary>
        /// Event that is raised when a channel CTCP message is received.
        /// </summary>
        public event EventHandler<ChannelCTCPEventArgs> CTCPReceived;

        /// <summary>
        /// Event that is raised when joining the channel game errored.
        /// </summary>
        public event EventHandler<MessageEventArgs> JoinGameError;

        /// <summary>
        /// Event that is raised when the user entered the correct password while joining.
        /// </summary>
        public event EventHandler PasswordCorrectEntered;

        /// <summary>
        /// Event that is raised when the channel is invite only.
        /// </summary>
        public event EventHandler InviteOnlyErrorOnJoin;

        /// <summary>
        /// Event that is raised when the channel is full.
        /// </summary>
        public event EventHandler ChannelFull;

        /// <summary>
        /// Event that is raised when a user attempts to target change too fast.
        /// </summary>
        public event EventHandler<MessageEventArgs> TargetChangeTooFast;

		public void AddUser(ChannelUser user)
        {
            // Users are keyed by user ID. UserAdded fires after the add.
            users.Add(user.UserInfo.UserId, user);
            UserAdded?.Invoke(this, new ChannelUserEventArgs(user));
        }

        /// <summary>
        /// Called when a user joins the channel.
        /// </summary>
        /// <param name="user">The user that joined the channel.</param>
        public void OnUserJoined(ChannelUser user)
        {
            AddUser(user);
            // When our own ID joins a persistent channel, the game channel join is marked as done
            // and loading step 2 is sent.
            if (Persistent && user.UserInfo.UserId == ClientCore.ProgramConstants.UserId)
            {
                ClientCore.ProgramConstants.JoinGameChannelSuccess = true;
                WindowManager.Initialize().SendToRenderer(ChannelMsgType.LOADING_PROCESS, 2, true);
            }

            if (notifyOnUserListChange)
            {
                AddMessage(new ChatMessage(user.UserInfo.Name + " has joined " + UIName + "."));
            }
        }

        /// <summary>
        /// Called when we receive the list of users in the channel.
        /// </summary>
        /// <param name="userList">The list of users.</param>
        public void OnUserListReceived(List<ChannelUser> userList)
        {
            for (int i = 0; i < userList.Count; i++)
            {
                ChannelUser newUser = userList[i];

                // Merges into the current list instead of replacing it, and users absent from the
                // new list stay. No UserAdded is raised for users added here.
                ChannelUser existingUser = users.Find(newUser.UserInfo.UserId);
                if (existingUser == null)
                {
                    users.Add(newUser.UserInfo.UserId, newUser);
                }
                else if (IsChatChannel)
                {
                    // In chat channels, a changed admin flag is copied to the existing user, who
                    // is then reinserted so the sort follows the new flag.
                    if (existingUser.IsAdmin != newUser.IsAdmin)
                    {
                        existingUser.IsAdmin = newUser.IsAdmin;
                        users.Reinsert(newUser.UserInfo.UserId);
                    }
                }
            }

            UserListReceived?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when a user has been kicked from the channel.
        /// </summary>
        /// <param name="userId">The user that was kicked.</param>
        public void OnUserKicked(long userId)
        {
            ChannelUser user = users.Find(userId);
            // An unknown ID still raises UserKicked, so listeners hear about kicks of users not in
            // the list.
            if (user == null)
            {
                UserKicked?.Invoke(this, new UserNameEventArgs(userId));
                return;
            }

            if (users.Remove(userId))
            {
                string name = user.UserInfo.Name;
                // When the local user is the one kicked, the rest of the list is cleared too,
                // without raising UserListCleared.
                if (userId == ClientCore.ProgramConstants.UserId)
                {
                    users.Clear();
                }
                LoggerHelp.Debug("用户:" + name + ",被踢出房间" + UIName + ".");
                AddMessage(new ChatMessage("用户:" + name + ",被踢出房间" + UIName + "."));
                UserKicked?.Invoke(this, new UserNameEventArgs(userId));
            }
        }

        /// <summary>
		/// Called when a user has left the channel.
		/// </summary>
		/// <param name="userId">The user that left the channel.</param>
		public void OnUserLeft(long userId)
        {
            ChannelUser user = users.Find(userId);

			// Unknown IDs are ignored, with no message and no UserLeft.
			if (users.Remove(userId))
			{
                var name = user.UserInfo.Name;
                if(notifyOnUserListChange)
                {
                    AddMessage(new ChatMessage("用户:" + name + " 从房间" + UIName + "离开"));
                }

				UserLeft?.Invoke(this, new UserNameEventArgs(userId));
			}
		}

        /// <summary>
        /// Called when a user has quit the lobby.
        /// </summary>
        /// <param name="roomNo">The room of the user.</param>
        /// <param name="userId">The user that quit the lobby.</param>
        public void OnUserQuit(string roomNo, long userId)
        {
            ChannelUser user = users.Find(userId);

            if (users.Remove(userId))
            {
                var name = user.UserInfo.Name;
                if (notifyOnUserListChange)
                {
                    AddMessage(new ChatMessage(name + "退出了平台"));
                }
                // The event carries the room number together with the user ID.
                UserQuitLobby?.Invoke(this, new UserLeftLobbyEventArgs(roomNo, userId));
            }
        }

        /// <summary>
        /// Called when a user updates their game clients index.
        /// </summary>
        /// <param name="userId">The user that updated their game clients index.</param>
        public void UpdateGameIndexForUser(long userId)
        {
            ChannelUser user = users.Find(userId);

            if (user != null)
                UserGameIndexUpdated?.Invoke(this, new ChannelUserEventArgs(user));
        }

        /// <summary>
        /// Called when a user in the channel changes their name.
        /// </summary>
        /// <param name="oldNickName">The user's old name.</param>
        /// <param name="newNickName">The user's new name.</param>
        /// <param name="userId">The user that changed their name.</param>
        public void OnUserNameChanged(string oldNickName, string newNickName, long userId)
        {
            ChannelUser user = users.Find(userId);
            if (user != null)
            {
                // The same object is removed and added back, so a sorted collection places it
                // under its current name.
                users.Remove(userId);
                users.Add(userId, user);
                UserNameChanged?.Invoke(this, new UserNameChangedEventArgs(oldNickName, user.UserInfo));
            }
        }

        /// <summary>
        /// Called when channel modes are changed for the channel.
        /// </summary>
        /// <param name="sender">The user that set the modes.</param>
        /// <param name="modes">The modes that were changed.</param>
        public void OnChannelModesChanged(string sender, string modes)
        {
            ChannelModesChanged?.Invoke(this, new ChannelModeEventArgs(sender, modes));
        }

        /// <summary>
        /// Called when a CTCP message has been received for this channel.
        /// </summary>
        /// <param name="message">The received message.</param>
        /// <param name="senderId">The sender of the message.</param>
        public void OnCTCPReceived(string message, long senderId)
        {
            CTCPReceived?.Invoke(this, new ChannelCTCPEventArgs(message, senderId));
        }

        /// <summary>
        /// Called when attempting to join the channel yields an error.
        /// </summary>
        /// <param name="message">The reason why the channel join attempt failed.</param>
        public void OnJoinGameError(string message)
        {
            JoinGameError?.Invoke(this, new MessageEventArgs(message));
        }

        /// <summary>
        /// Called when a user has successfully submitted a password a password for the channel.
        /// </summary>
        public void OnSubSuccessWithPassword()
        {
            PasswordCorrectEntered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when a user attempts to join an invite only channel and the user is not invited.
        /// </summary>
        public void OnInviteOnlyOnJoin()
        {
            InviteOnlyErrorOnJoin?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when a user attempts to join a channel that is full.
        /// </summary>
        public void OnChannelFull()
        {
            ChannelFull?.Invoke(this, EventArgs.Empty);
        }

        public void OnTargetChangeTooFast(string message)
        {
            TargetChangeTooFast?.Invoke(this, new MessageEventArgs(message));
        }

        /// <summary>
        /// Trims the channel's message list when it has reached its limit.
        /// </summary>
        /// <param name="message">The message.</param>
        public void AddMessage(ChatMessage message)
        {
            if (messages.Count == MESSAGE_LIMIT)
                messages.RemoveAt(0);
        }

        /// <summary>
        /// Raises MessageAdded without storing the message in Messages.
        /// </summary>
        public void ChatMessageAdd(ChatMessage message) {
            MessageAdded?.Invoke(this, new SocketMessageEventArgs(message));
        }

        public void LobbyChatMessageAdd(GameLobbyChatInfo gameLobbyChatInfo) {
            LobbyMessageAdded?.Invoke(this, new LobbyChatEventArgs(gameLobbyChatInfo));
        }
        public void GameRoomsReceived(GameLobbyChatInfo gameLobbyChatInfo) {
            GameRoomNosReceivedEvent?.Invoke(this, new LobbyChatEventArgs(gameLobbyChatInfo));
        }
        /// <summary>
        /// Sends a chat message to the channel.
        /// </summary>
        /// <param name="message">The message to send.</param>
        /// <param name="webNoticeType">The type of the message.</param>
        public void SendChatMessage(string message, WebNoticeType webNoticeType)
		{
			// The notice type goes first as its integer value, followed by the text.
			connection.QueueMessage(QueuedMessageType.CHAT_MESSAGE_2,0, 
				new MessageInfo 
                {
                    channel = ChannelName,
                    commandType = OptionCommandType.PRIVATE,
                    parameters = new List<string> { ((int) webNoticeType).ToString(), message },
                    sendType =JoinSendType.CHAT_CHANNEL
                });
		}
        /// <summary>
        /// Sends a CTCP message to the channel.
        /// </summary>
        /// <param name="message">The message to send.</param>
        /// <param name="qmType">The type of the message (generic or dataimportant).</param>
        /// <param name="priority">The priority of the message (0 = default priority).</param>
        public void SendCTCPMessage(string message, QueuedMessageType qmType, int priority)
        {
            // The text is prefixed with Connection.msgStartFlag, the same way GetNoticeMsg builds
            // it.
            connection.QueueMessage(qmType,priority,
                new MessageInfo()
                {
                    channel = ChannelName,
                    commandType= OptionCommandType.NOTICE,
                    parameters = new List<string> { ChannelName, Connection.msgStartFlag+message },
                    sendType = JoinSendType.GENERAL
                });
        }
        /// <summary>
        /// Builds the same notice as SendCTCPMessage, but returns the text instead of queueing it.
        /// </summary>
        public string GetNoticeMsg(string message) {
           return connection.ConstructMsg(new MessageInfo()
                {
                    channel = ChannelName,
                    commandType = OptionCommandType.NOTICE,
                    parameters = new List<string> { ChannelName, Connection.msgStartFlag + message },
                    sendType = JoinSendType.GENERAL
            });
        }
        public void SendKickMessage(long userId,  int priority)
        {
            connection.QueueMessage(QueuedMessageType.ADMIN_MESSAGE, priority, 
                new MessageInfo()
                {
                    channel = ChannelName,
                    commandType = OptionCommandType.KICK,
                    parameters = new List<string> { ChannelName,userId.ToString() }
                });
        }
        /// <summary>
        /// Builds the same kick command as SendKickMessage, but returns the text instead of
        /// queueing it.
        /// </summary>
        public string GetKickMessage(long userId)
        {
            return connection.ConstructMsg(new MessageInfo()
            {
                channel = ChannelName,
                commandType = OptionCommandType.KICK,
                parameters = new List<string> { ChannelName, userId.ToString() }
            });
        }
        public void SendBanMessage(long hostId,  int priority)
        {
            
            // The ban mask is *!*@ followed by the numeric ID, so host 42 gives *!*@42.
            connection.QueueMessage(QueuedMessageType.ADMIN_MESSAGE,priority,
            new MessageInfo()
            {
                channel = ChannelName,
                commandType = OptionCommandType.BAN,
                parameters = new List<string> { ChannelName, "+b", String.Format("*!*@{0}",hostId) }
            });
        }

        /// <summary>
        /// Sends the "join channel" message to the server for this channel.
        /// </summary>
		public void Join()
		{
			// A null password is sent as an empty string, so the later parameters keep their
			// positions.
			string pass = Password;
			if (String.IsNullOrEmpty(Password))
				pass = "";

            int dataSequence = 0;
            // Persistent joins reset the join success flag and send a random sequence number.
            // OnUserJoined sets the flag again when our own join arrives.
            if (Persistent)
            {
                ClientCore.ProgramConstants.JoinGameChannelSuccess = false;
                dataSequence = connection.Rng.Next(1, 1000);
            }

            // Parameter order is channel, password, player name, avatar, custom field.
            connection.QueueMessage(QueuedMessageType.SYSTEM_MESSAGE, 9, dataSequence,
                 new MessageInfo()
                 {
                     channel = ChannelName,
                     commandType = OptionCommandType.JOIN,
                     parameters = new List<string> { ChannelName, pass, ClientCore.ProgramConstants.PLAYERNAME, ClientCore.ProgramConstants.Avatar, ClientCore.ProgramConstants.CustomField }
                 });
		}

        /// <summary>
        /// Sends the "leave channel" message to the server for this channel.
        /// </summary>
        public void Leave()
        {
            // Only persistent leaves reset the join flag and carry a sequence number.
            if (Persistent)
            {
                ClientCore.ProgramConstants.JoinGameChannelSuccess = false;
                int dataSequence= connection.Rng.Next(1, 1000);
                connection.QueueMessage(QueuedMessageType.SYSTEM_MESSAGE, 9, dataSequence, 
                    new MessageInfo()
                    {
                        channel = ChannelName,
                        commandType = OptionCommandType.PART,
                        parameters = new List<string> { ChannelName}
                    });
            }
            else
            {
                connection.QueueMessage(QueuedMessageType.SYSTEM_MESSAGE, 9, 
                    new MessageInfo()
                    {
                        channel = ChannelName,
                        commandType = OptionCommandType.PART,
                        parameters = new List<string> { ChannelName }
                    });
            }

            // Both paths clear the local user list right after queueing, without waiting for a
            // reply.
            ClearUsers();
        }

        /// <summary>
        /// Clears the channel user list.
        /// </summary>
        public void ClearUsers()
        {
            users.Clear();
            // Listeners are told after the list is already empty.
            UserListCleared?.Invoke(this, EventArgs.Empty);
        }
    }
}
