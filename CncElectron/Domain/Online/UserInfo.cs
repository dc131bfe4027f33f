/*
 * Holds one user's identity and channel membership, can be filled through three constructors, and
 * can be copied through Clone.
 */
using System;
using System.Collections.Generic;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// Contains information about an user of the game that is associated with
    /// a particular channel or set of channels.
    /// </summary>
    public class UserInfo : BaseUserInfo, ICloneable
    {
        public UserInfo()
        {
        }

        public UserInfo(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Only this constructor sets the ids and the custom field; the other two leave UserId and
        /// HostUserId at 0.
        /// </summary>
        public UserInfo(string name, string ident, long hostId, string avatar,
            long userId, string customField)
        {
            Name = name;
            Ident = ident;
            HostUserId = hostId;
            Avatar = avatar;
            UserId = userId;
            CustomField = customField;
        }

        public int GameID { get; set; } = -1;

        public List<string> Channels = new List<string>();

        public long UserId { get; set; }
        public long HostUserId { get; set; }
        public string CustomField { get; set; }

        public object Clone()
        {
            // The copy is shallow: the clone shares the same Channels list, so adding a channel to
            // either object changes both.
            return this.MemberwiseClone();
        }

        public bool IsFriend { get; set; }
        public bool IsIgnored { get; set; }
    }
}
