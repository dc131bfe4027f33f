/*
 * Chat message record with private setters. Every constructor chains into the four-argument one.
 * When the time is omitted it is filled with DateTime.Now in local time. SenderId is set only by
 * the five-argument constructor and is 0 otherwise.
 */
using System;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// A chat message.
    /// </summary>
    public class ChatMessage 
    {
        public ChatMessage(string senderName, int typeCode, DateTime dateTime, string message)
        {
            SenderName = senderName;
            TypeCode = typeCode;
            DateTime = dateTime;
            Message = message;
        }

        public ChatMessage(string senderName, int typeCode, string message)
            : this(senderName, typeCode, System.DateTime.Now, message)
        {
        }

        public ChatMessage(string senderName, long senderId, int typeCode, DateTime dateTime, string message)
            : this(senderName, typeCode, dateTime, message)
        {
            SenderId = senderId;
        }

        public ChatMessage(int typeCode, string message)
            : this(null, typeCode, System.DateTime.Now, message)
        {
        }

        /// <summary>
        /// For example, new ChatMessage("text") produces a null sender, type code 0 and the current
        /// local time.
        /// </summary>
        public ChatMessage(string message)
            : this(0, message)
        {
        }

        public string SenderName { get; private set; }

        public string SenderIdent { get; private set; }

        public int TypeCode { get; private set; }

        public DateTime DateTime { get; private set; }

        public string Message { get; private set; }

        public bool SenderIsAdmin { get; private set; }

        public long SenderId { get; private set; }
    }
}
