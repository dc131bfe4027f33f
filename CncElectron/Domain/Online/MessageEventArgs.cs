using System;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// Carries a message text to event handlers.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
