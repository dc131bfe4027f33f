/*
 * Handles a chat command with an integer argument by passing the sender, the number and a stored
 * inner action to the outer action.
 */
using System;

namespace CncElectron.Domain.Multiplayer.GameLobby.CommandHandlers
{
    public class IntNotificationHandler : CommandHandlerBase
    {
        public IntNotificationHandler(string commandName, Action<long, int, Action<int>> action, Action<int> innerAction) 
            : base(commandName)
        {
            this.action = action;
            this.innerAction = innerAction;
        }

        private Action<long, int, Action<int>> action;
        private Action<int> innerAction;

        public override bool Handle(long sender, string message)
        {
            if (message.Length < CommandName.Length + 1)
                return false;

            if(message.StartsWith(CommandName))
            {
                // The parse result is ignored: text that is not a number yields 0, the action
                // still runs and true is returned.
                int.TryParse(message.Substring(CommandName.Length + 1), out int arg);
                action(sender, arg, innerAction);
                return true;
            }

            return false;
        }
    }
}
