/*
 * The callbacks a Connection makes: connection state from its connect and receive loops, and one
 * call per server event in the order the frames arrive. Each event callback gets the event's
 * destination as its channel name.
 */
using System.Collections.Generic;
using CncElectron.Entities;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// The callbacks through which a Connection reports its state and each server event.
    /// </summary>
    public interface IConnectManager
    {
        /// <summary>
        /// Called after the connection is marked connected and the event subscription has been
        /// requested.
        /// </summary>
        void OnConnected();

        void OnConnectAttemptFailed();

        /// <summary>
        /// reason is the exception message, or a fixed text when the server closed the socket
        /// normally.
        /// </summary>
        void OnConnectionLost(string reason);

        void OnWelcomeMessageReceived(string message);

        void OnUserJoinedChannel(string channelName, long hostId, string nickName, string ident, string avatar, long userId, string customField);

        void OnUserLeftChannel(string channelName, long userId);

        void OnUserQuitServer(string channelName, long userId);

        void OnUserKicked(string channelName, long userId);

        void OnUserListReceived(string channelName, List<UserInfo> userList);

        void OnChatMessageReceived(string channelName, GameLobbyChatInfo chatInfo);

        /// <summary>
        /// message arrives with the leading start flag already removed.
        /// </summary>
        void OnCTCPParsed(string channelName, string message, long senderId);

        void OnJoinPasswordSuccess(string channelName);

        void OnIncorrectChannelPassword(string channelName);

        void OnJoinNumberLimit(string channelName);

        void OnChannelModesChanged(string userName, string channelName, string modeString, List<string> modeParameters);

        void OnUserMatchIng(MatchIngCallBackDTO matchIngCallBack);

        void OnGameRoomNosReceived(string channelName, GameLobbyChatInfo gameRoomInviteInfo);
    }
}
