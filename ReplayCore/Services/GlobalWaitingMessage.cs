/*
 * A fixed 51-byte message, built from values or parsed back from bytes. It holds a 4-byte Type at
 * offset 0, a 43-byte zero-padded name at offset 4 and a 4-byte Progress at offset 47.
 */
using System;
using System.Text;

namespace ReplayCore.Services
{
    internal struct GlobalWaitingMessage
    {
        public int Type { get; }
        public string Name { readonly get; set; }
        public int Progress;
        public GlobalWaitingMessage(string name, int progress)
        {
            // Messages built from values always carry type 15.
            Type = 15;
            Name = name;
            Progress = progress;
        }
        public GlobalWaitingMessage(byte[] msg)
        {
            if (msg.Length != 51)
            {
                throw new Exception($"invalid GlobalWaitingMessage: length: {msg.Length}");
            }
            Type = BitConverter.ToInt32(msg, 0);
            // Trailing zero padding is trimmed, so short names round-trip.
            Name = Encoding.UTF8.GetString(msg, 4, 43).TrimEnd('\0');
            Progress = BitConverter.ToInt32(msg, 47);
        }

        /// <summary>
        /// Keeps the low byte of each UTF-16 code unit, e.g. "Ab" gives 0x41 0x62, so characters
        /// above U+00FF lose their high byte.
        /// </summary>
        private byte[] GetBytes(string name)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(name);
            byte[] result = new byte[bytes.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = bytes[i * 2];
            }
            return result;
        }
        public byte[] ToArray()
        {
            byte[] result = new byte[51];
            Array.Copy(BitConverter.GetBytes(Type), 0, result, 0, 4);
            byte[] _name = GetBytes(Name);
            // Forces the 43rd byte to zero so a long name stays terminated.
            if(_name.Length >= 43)
            {
                _name[42] = 0;
            }
            Array.Copy(_name, 0, result, 4, Math.Min(_name.Length, 43));
            Array.Copy(BitConverter.GetBytes(Progress), 0, result, 47, 4);
            return result;
        }
    }
}
