using System;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// Carries the user that changed a channel's modes and the mode string.
    /// </summary>
    public class ChannelModeEventArgs : EventArgs
    {
        public ChannelModeEventArgs(string userName, string modeString)
        {
            UserName = userName;
            ModeString = modeString;
        }

        public string UserName { get; private set; }

        public string ModeString { get; private set; }
    }
}
