namespace CncElectron.Domain.Multiplayer.GameLobby.CommandHandlers
{
    /// <summary>
    /// A handler for a chat command.
    /// </summary>
    public abstract class CommandHandlerBase
    {
        /// <summary>
        /// Subclasses pass the exact command text; every Handle override compares the incoming
        /// message against it.
        /// </summary>
        public CommandHandlerBase(string commandName)
        {
            CommandName = commandName;
        }

        /// <summary>
        /// The command the handler reacts to.
        /// </summary>
        public string CommandName { get; private set; }

        /// <summary>
        /// Occurs when the handler is executed.
        /// </summary>
        public abstract bool Handle(long senderId, string message);
    }
}
