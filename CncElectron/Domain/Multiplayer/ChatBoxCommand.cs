using System;

namespace CncElectron.Domain.Multiplayer
{
    /// <summary>
    /// A class for encapsulating all command behavior on the chat box.
    /// </summary>
    public class ChatBoxCommand
    {
        /// <summary>
        /// Construct a command.
        /// </summary>
        /// <param name="command">The command name to access this command.</param>
        /// <param name="description">A short description about what this command does.</param>
        /// <param name="action">The action to execute under this command.</param>
        public ChatBoxCommand(string command, string description, bool hostOnly, Action<string> action)
        {
            // Every property has a private setter, so a command stays fixed once constructed. Only
            // what its action does varies with the string passed to it.
            Command = command;
            Description = description;
            HostOnly = hostOnly;
            Action = action;
        }

        /// <summary>
        /// The command name to access this command.
        /// </summary>
        public string Command { get; private set; }
        /// <summary>
        /// A short description about what this command does.
        /// </summary>
        public string Description { get; private set; }
        public bool HostOnly { get; private set; }
        /// <summary>
        /// The action to execute under this command.
        /// </summary>
        public Action<string> Action { get; private set; }
    }
    
}
