using System;
using ClientCore;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// 一个队列消息。
    /// </summary>
    public class QueuedMessage
    {
        /// <summary>
        /// 消息延迟毫秒数
        /// </summary>
        public int Delay { get; set; } = -1;
        /// <summary>
        /// 消息开始时间
        /// </summary>
        public DateTime SendAt { get; set; } = DateTime.Now;

        public QueuedMessage() { }

        /// <summary>
        /// 从字符串创建队列消息。
        /// </summary>
        /// <param name="command">此消息中包含的字符串。</param>
        public QueuedMessage(string command)
        {
        }

        /// <summary>
        /// 从字符串创建队列消息。
        /// </summary>
        /// <param name="command">此消息中包含的字符串。</param>
        /// <param name="type">此消息中包含的协议消息类型。</param>
        /// <param name="priority">消息及其发送时间的排队优先级。</param>
        public QueuedMessage(MessageInfo command, QueuedMessageType type, int priority)
        {
            Command = command;
            MessageType = type;
            Priority = priority;
            // -1 means no delay, and SendAt is the construction time.
            Delay = -1;
            SendAt = DateTime.Now;
        }
        /// <summary>
        /// 从字符串创建队列消息。
        /// </summary>
        /// <param name="command">此消息中包含的字符串。</param>
        /// <param name="type">此消息中包含的协议消息类型。</param>
        /// <param name="priority">消息及其发送时间的排队优先级。</param>
        /// <param name="delay">发送此消息之前的延迟。</param>
        public QueuedMessage(MessageInfo command, QueuedMessageType type, int priority, int delay)
        {
            Command = command;
            MessageType = type;
            // Delay is in milliseconds from construction. A delay of 500 sets SendAt half a second
            // after now.
            Priority = priority;
            Delay = delay;
            SendAt = DateTime.Now.AddMilliseconds(Delay);
        }

        /// <summary>
        /// ID标识
        /// </summary>
        public int ID { get; set; }

        
        /// <summary>
        /// 命令
        /// </summary>
        public MessageInfo Command { get; set; }

        /// <summary>
        /// 获取此消息包含的协议消息的类型。
        /// 确定此消息与其他消息的不可1取消状态
        /// 消息入队相同的类型。
        /// </summary>
        public QueuedMessageType MessageType { get; set; }

        /// <summary>
        /// 获取队列中消息的优先级。
        /// </summary>
        public int Priority { get; set; }
    }
}
