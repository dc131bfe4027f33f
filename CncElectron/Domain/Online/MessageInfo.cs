/*
 * Describes an outgoing message by command type, prefix, parameters, fallback text and target
 * channel. QueuedMessage carries it as Command. sendType defaults to SendFormParameter.
 */
using System.Collections.Generic;
using ClientCore;

namespace CncElectron.Domain.Online
{
    public class MessageInfo
    {
        public OptionCommandType commandType { get; set; }

        public string prefix { get; set; }

        public List<string> parameters { get; set; }

        public string defaultMsg { get; set; }
       
        public JoinSendType sendType { get; set; } = JoinSendType.SendFormParameter;
        /// <summary>
        /// 需要发送的频道
        /// </summary>
        public string channel { get; set; }
    }
}
