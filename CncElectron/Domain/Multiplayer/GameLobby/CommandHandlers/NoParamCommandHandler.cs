/*
 * Handles a chat command with no argument, calling the action with the sender only.
 */
using System;

namespace CncElectron.Domain.Multiplayer.GameLobby.CommandHandlers
{
    /// <summary>
    /// A handler for a chat command that doesn't take extra parameters.
    /// </summary>
    public class NoParamCommandHandler : CommandHandlerBase
    {
        public NoParamCommandHandler(string commandName, Action<long> commandHandler)
            : base(commandName)
        {
            this.commandHandler = commandHandler;
        }

        private Action<long> commandHandler;

        public override bool Handle(long sender, string message)
        {
            // Only an exact, case-sensitive match counts; the name followed by anything else
            // returns false.
            if (message == CommandName)
            {
                commandHandler(sender);
                return true;
            }

            return false;
        }
    }
}
