/*
 * Handles MagicType.Global traffic. RA2Encapsulate frames a message behind a 10-byte header, and
 * RA2Decapsulate removes that header. On each received waiting message, VirtualOnReceive sends one
 * answer per recorded player back to the sender, carrying that player's name and the received
 * progress.
 */
using System;
using System.Linq;
using System.Net;

namespace ReplayCore.Services
{
    /// <summary>
    /// The MagicType.Global side: answers the game's loading/waiting message for every recorded
    /// player. Global header: [uint32 RA2Hash][int16 network-order magic][int32 packet id].
    /// </summary>
    public class GlobalMotivator : Motivator
    {
        private DataSource data_source;
        public GlobalMotivator(PacketIDGenerator packetid_generator) : base(packetid_generator)
        {
        }

        public override void RegistToPacketRouter(PacketRouter packet_router)
        {
            this.packet_router = packet_router;
            packet_router.AddMotivator(this);
        }

        public override void RequestForData(DataSource data_source)
        {
            this.data_source = data_source;
        }

        public override byte[] RA2Encapsulate(in byte[] event_msg, in int id, in PacketType type)
        {
            // The header is 4 hash bytes, 2 magic bytes and 4 id bytes, so a 6-byte message gives
            // a 16-byte packet.
            byte[] packet = new byte[10 + event_msg.Length];
            Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)MagicType.Global)), 0, packet, 4, 2);
            // The id is written in machine byte order, unlike the magic, which is converted to
            // network order.
            Array.Copy(BitConverter.GetBytes(id), 0, packet, 6, 4);
            Array.Copy(event_msg, 0, packet, 10, event_msg.Length);
            // The hash is written last because RA2Hash is given the packet only after the magic,
            // id and message are in place.
            Array.Copy(BitConverter.GetBytes(RA2Hash(packet, 4)), 0, packet, 0, 4);
            return packet;
        }

        public override byte[] RA2Decapsulate(in byte[] packet)
        {
            // A packet shorter than 10 bytes yields an empty array.
            return packet.Skip(10).ToArray();
        }

        protected override void VirtualOnReceive(in byte[] event_buf, in short from, in short to)
        {
            var message = new GlobalWaitingMessage(event_buf);
            // data_source is set only by RequestForData, which must run before any receive.
            foreach (var info in data_source.spawn_ini.GetPlayerInfos())
            {
                var answer = new GlobalWaitingMessage(info.Name, message.Progress);
                // Each answer appears to come from that player's client id and goes to the
                // original sender, with a fresh id drawn per player.
                Sendto(answer.ToArray(), info.ClientID, from, packetid_generator.NextGlobalSendID(info.ClientID), PacketType.DATA_NOACK);
            }
        }
    }
}
