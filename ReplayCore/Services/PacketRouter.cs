/*
 * Routes by packet content. Incoming packets go to the motivator matching their magic, and
 * outgoing ones go to the SocketManager registered for the sending client ID.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ReplayCore.Services
{
    public class PacketRouter
    {
        private Dictionary<short, SocketManager> SocketManagerDict = new Dictionary<short, SocketManager>();
        private Dictionary<MagicType, Motivator> MotivatorDict = new Dictionary<MagicType, Motivator>();
        public PacketRouter()
        {
            
        }

        public void AddMotivator(in GlobalMotivator motivator)
        {
            // One motivator per kind; registering a second of the same kind throws from
            // Dictionary.Add.
            MotivatorDict.Add(MagicType.Global, motivator);
        }

        public void AddMotivator(in PrivateMotivator motivator)
        {
            MotivatorDict.Add(MagicType.Private, motivator);
        }
        
        public void AddSocketManager(in SocketManager socket_manager)
        {
            SocketManagerDict.Add(socket_manager.clientID,socket_manager);
        }

        public void OnReceive(in byte[] packet, in short from, in short to)
        {
            // Bytes 4–5 in network order; packets with an unregistered magic are dropped silently,
            // and packets shorter than 6 bytes throw here.
            short magic = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(packet, 4));
            if(MotivatorDict.TryGetValue((MagicType)magic,out var motivator))
            {
                motivator.OnReceive(packet, from, to);
            }
        }

        public void Sendto(in byte[] packet, in short from, in short to)
        {
            // Keyed by the sending client, not the receiver; with no manager for from, nothing is
            // sent.
            if(SocketManagerDict.TryGetValue(from,out var sm))
            {
                sm.Sendto(packet, to);
            }
        }
    }
}
