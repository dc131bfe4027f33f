/*
 * Base for packet handlers. OnReceive strips the wire wrapping via RA2Decapsulate and passes the
 * event to VirtualOnReceive. Sendto wraps an event via RA2Encapsulate and hands it to
 * VirtualSendto, which by default forwards it through packet_router. The base never sets
 * packet_router, so a subclass must set it before anything is sent, as PrivateMotivator does in
 * RegistToPacketRouter.
 */
using System;

namespace ReplayCore.Services
{
    public abstract class Motivator
    {
        protected PacketRouter packet_router;
        protected PacketIDGenerator packetid_generator;

        public abstract void RequestForData(DataSource data_source);
        public abstract void RegistToPacketRouter(PacketRouter packet_router);
        public abstract byte[] RA2Encapsulate(in byte[] event_msg, in int id, in PacketType type);
        public abstract byte[] RA2Decapsulate(in byte[] packet);

        public Motivator(PacketIDGenerator packetid_generator)
        {
            this.packetid_generator = packetid_generator;
        }

        private static uint RA2HashStep(in uint hash, in uint val)
        {
            // Rotates hash left by one bit (2*hash drops the top bit, hash>>31 puts it back at the
            // bottom), then adds val, wrapping in unchecked uint arithmetic.
            return val + (hash >> 31) + 2 * hash;
        }

        public static uint RA2Hash(in byte[] buf, in int index =0 )
        {
            uint crc = 0;
            if (index >= buf.Length)
                return crc;

            // Zero-pads the tail to whole 4-byte words: 6 bytes after index give ((6-1)/4+1)*4 =
            // 8.
            byte[] bytes = new byte[((buf.Length - index - 1) / 4 + 1) * 4];
            Array.Copy(buf, index, bytes, 0, buf.Length - index);
            for (int j = 0; j < bytes.Length; j += 4)
            {
                // Word byte order follows BitConverter, i.e. the host's endianness.
                uint val = BitConverter.ToUInt32(bytes, j);
                crc = RA2HashStep(crc, val);
            }
            return crc;
        }

        public void OnReceive(in byte[] packet, in short from, in short to)
        {
            byte[] event_buf = RA2Decapsulate(packet);
            VirtualOnReceive(event_buf, from, to);
        }

        public void Sendto(in byte[] event_buf, in short from, in short to, in int id, in PacketType type)
        {
            byte[] packet = RA2Encapsulate(event_buf, id, type);
            VirtualSendto(packet, from, to);
        }

        protected virtual void VirtualOnReceive(in byte[] event_buf, in short from, in short to)
        {
            Console.WriteLine($"Motivator: on receive from virtual port: from: {from} to: {to}");
        }

        protected virtual void VirtualSendto(in byte[] packet, in short from, in short to)
        {
            packet_router.Sendto(packet, from, to);
        }
    }
}
