/*
 * Handles a chat command with a text argument, passing everything after the name and one separator
 * character to the action.
 */
using System;

namespace CncElectron.Domain.Multiplayer.GameLobby.CommandHandlers
{
    internal class StringCommandHandler : CommandHandlerBase
    {
        public StringCommandHandler(string commandName, Action<long, string> commandHandler) 
            : base(commandName)
        {
            this.commandHandler = commandHandler;
        }

        private Action<long, string> commandHandler;

        public override bool Handle(long sender, string message)
        {
            // The name plus exactly one character gives an empty argument, and the character after
            // the name is skipped without being checked.
            if (message.Length < CommandName.Length + 1)
                return false;

            if (message.StartsWith(CommandName))
            {
                string strParam = message.Substring(CommandName.Length + 1);
                commandHandler(sender, strParam);
                return true;
            }

            return false;
        }
    }
}
