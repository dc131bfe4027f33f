/*
 * Replays recorded traffic for Private-magic packets. Each received event names a frame, and the
 * recorded packets for that frame are fetched from the DataSource. Each packet is re-sent once per
 * spawned player, rewrapped with that player's next ID. RequestForData and RegistToPacketRouter
 * must both run before traffic arrives.
 */
using System;
using System.Linq;
using System.Net;

namespace ReplayCore.Services
{
    public class PrivateMotivator : Motivator
    {
        private DataSource data_source;
        public PrivateMotivator(PacketIDGenerator packetid_generator) : base(packetid_generator)
        {
        }

        public override byte[] RA2Encapsulate(in byte[] event_msg, in int id, in PacketType type)
        {
            var head = new PrivateCommHeader(id, type);
            byte[] headbuf = head.ByteString();
            // Layout: 4-byte hash at 0, 14-byte header at 4, event from 18.
            byte[] packet = new byte[4 + headbuf.Length + event_msg.Length];
            Array.Copy(headbuf, 0, packet, 4, headbuf.Length);
            Array.Copy(event_msg, 0, packet, 4 + headbuf.Length, event_msg.Length);
            // The hash covers everything after itself, so it is written last, once the rest is
            // filled.
            Array.Copy(BitConverter.GetBytes(RA2Hash(packet, 4)), 0, packet, 0, 4);
            return packet;
        }

        public override byte[] RA2Decapsulate(in byte[] packet)
        {
            uint crc = BitConverter.ToUInt32(packet, 0);
            uint oldcrc = RA2Hash(packet, 4);
            // A mismatch is only logged; the packet is still unwrapped and used.
            if (crc != oldcrc)
            {
                // Offset 21 is 18 plus the frame field's offset 3 in the event.
                int FrameIndex = BitConverter.ToInt32(packet, 21);
                Console.WriteLine($"PrivateMotivator received packet crc mismatch at frame: {FrameIndex}");
            }
            return packet.Skip(18).ToArray();
        }

        public override void RequestForData(DataSource data_source)
        {
            this.data_source = data_source;
        }

        public override void RegistToPacketRouter(PacketRouter packet_router)
        {
            this.packet_router = packet_router;
            packet_router.AddMotivator(this);
        }

        private struct PrivateCommHeader
        {
            public MagicType PrivateMagicNumber;
            public PacketType Type; 
            public byte _unknown_byte;
            public int PacketID;
            public byte[] _padding;

            public PrivateCommHeader(int id, PacketType type)
            {
                PrivateMagicNumber = MagicType.Private;
                Type = type;
                _unknown_byte = 0;
                PacketID = id;
                _padding = new byte[6];
            }

            public byte[] ByteString()
            {
                byte[] export = new byte[14];
                // Magic goes big-endian; PacketID below stays in host order via BitConverter.
                Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)PrivateMagicNumber)), 0, export, 0, 2);
                // Takes the first byte of the short's BitConverter form, which is the low byte on
                // little-endian hosts.
                Array.Copy(BitConverter.GetBytes((short)(byte)Type), 0, export, 2, 1);
                Array.Copy(BitConverter.GetBytes((short)_unknown_byte), 0, export, 3, 1);
                Array.Copy(BitConverter.GetBytes(PacketID), 0, export, 4, 4);
                Array.Copy(_padding, 0, export, 8, 6);
                return export;
            }
        }

        protected override void VirtualOnReceive(in byte[] event_buf, in short from, in short to)
        {
            try
            {
                int frame_index = BitConverter.ToInt32(event_buf, 3);
                short command_count = BitConverter.ToInt16(event_buf, 11);

                if (data_source.packet_generator.TryGetPackets(frame_index, out var packet_array))
                {
                    foreach (var packet in packet_array)
                    {
                        // Recorded packets sit 8 bytes further in than this class's own layout:
                        // type at 14 instead of 6, event from 26 instead of 18.
                        PacketType type = (PacketType)packet[14];
                        var packet_scene = packet.Skip(26).ToArray();
                        // Each player sends every recorded packet back to the requester, from,
                        // with that player's next ID for this type.
                        var info_array = data_source.spawn_ini.GetPlayerInfos();
                        foreach (var info in info_array)
                        {
                            var id = packetid_generator.NextPrivateSendID(info.ClientID, type);
                            // From is the player's client ID, so PacketRouter sends through that
                            // player's SocketManager.
                            Sendto(packet_scene, info.ClientID,from, id, type);
                            
                        }

                    }
                }
                else
                {
                    Console.WriteLine($"failed to retrive packets at frame: {frame_index}");
                }
            }
            catch(Exception ex)
            {
                // Any failure, such as a short event buffer or no data source, is logged and the
                // event is dropped.
                Console.WriteLine($"PrivateMotivator error :{ex}");
            }
        }

        protected override void VirtualSendto(in byte[] packet, in short from, in short to)
        {
            packet_router.Sendto(packet, from, to);
        }
    }
}
