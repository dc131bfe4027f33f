namespace CncElectron.Domain.Online
{
    /// <summary>
    /// A user's representation inside a PSChat channel. 
    /// </summary>
    public class ChannelUser 
    {
        public ChannelUser(UserInfo userInfo)
        {
            this.UserInfo = userInfo;
        }

        /// <summary>
        /// Gets the user represented by this channel user.
        /// </summary>
        public UserInfo UserInfo { get; private set; }

        /// <summary>
        /// Gets or sets a value that defines whether or not the user 
        /// is an operator.
        /// </summary>
        public bool IsAdmin { get; set; }
        /// <summary>
        /// Admins sort before non-admins. Within each group users are ordered by culture-sensitive
        /// name comparison. A negative result puts u1 first.
        /// </summary>
        public static int ChannelUserComparison(ChannelUser u1, ChannelUser u2)
        {
            if (u1.IsAdmin)
            {
                if (u2.IsAdmin)
                {
                    return u1.UserInfo.Name.CompareTo(u2.UserInfo.Name);
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (u2.IsAdmin)
                {
                    return 1;
                }
                else
                {
                    return u1.UserInfo.Name.CompareTo(u2.UserInfo.Name);
                }
            }
        }
    }
}
