/*
 * Handles a chat command with no argument by passing the sender and a stored inner action to the
 * outer action.
 */
using System;

namespace CncElectron.Domain.Multiplayer.GameLobby.CommandHandlers
{
    public class NotificationHandler : CommandHandlerBase
    {
        public NotificationHandler(string commandName, Action<long, Action> action, Action innerAction)
            : base(commandName)
        {
            this.action = action;
            this.innerAction = innerAction;
        }

        private Action<long, Action> action;
        private Action innerAction;

        public override bool Handle(long sender, string message)
        {
            // Matches only the whole message, exactly and case-sensitively.
            if (message == CommandName)
            {
                action(sender, innerAction);
                return true;
            }

            return false;
        }
    }
}
