/*
 * Parses what follows the command name and one separator character as an integer, passing the
 * sender and the number to the stored action.
 */
using System;

namespace CncElectron.Domain.Multiplayer.GameLobby.CommandHandlers
{
    /// <summary>
    /// A handler for a chat command that takes an integer parameter.
    /// </summary>
    public class IntCommandHandler : CommandHandlerBase
    {
        public IntCommandHandler(string commandName, Action<long, int> handler) 
            : base(commandName)
        {
            this.handler = handler;
        }

        private Action<long, int> handler;

        public override bool Handle(long senderId, string message)
        {
            // The character right after the name is skipped unchecked: with name x, both x 5 and
            // xy5 pass 5.
            if (message.Length < CommandName.Length + 1)
                return false;

            if (message.StartsWith(CommandName))
            {
                bool success = int.TryParse(message.Substring(CommandName.Length + 1),
                    out int intParam);

                // Text that does not parse returns false and the action is not called.
                if (success)
                {
                    handler(senderId, intParam);
                    return true;
                }
            }

            return false;
        }
    }
}
