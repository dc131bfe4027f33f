/*
 * Translates between the tunnel and the packet router for one client id. OnReceive reads the
 * sender and receiver ids from the first 4 bytes and passes the rest to the router. Sendto
 * prepends this manager's own id and the target id and hands the frame to the socket router.
 */
using System;
using System.Linq;
using System.Net;

namespace ReplayCore.Services
{
    /// <summary>
    /// One recorded player's end of the tunnel: takes off and puts back the 4-byte tunnel header
    /// ([sender id][receiver id], network order).
    /// </summary>
    public class SocketManager
    {
        public short clientID;
        private readonly PacketRouter packet_router;
        private readonly SocketRouter socket_router;

        public SocketManager(short clientID, PacketRouter packet_router, SocketRouter socket_router)
        {
            this.clientID = clientID;
            this.packet_router = packet_router;
            this.socket_router = socket_router;
        }

        public void OnReceive(byte[] netBuf)
        {
            // A buffer shorter than 4 bytes throws here.
            short from = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(netBuf, 0));
            short to = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(netBuf, 2));
            // The router gets only the payload after the 4 tunnel bytes, together with both ids.
            packet_router.OnReceive(netBuf.Skip(4).ToArray(), from, to);
        }

        public void Sendto(byte[] packet, short to)
        {
            // A 10-byte packet becomes a 14-byte frame.
            byte[] net_buf = new byte[4 + packet.Length];
            Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(clientID)), 0, net_buf, 0, 2);
            Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(to)), 0, net_buf, 2, 2);
            Array.Copy(packet, 0, net_buf, 4, packet.Length);
            socket_router.Sendto(net_buf);
        }
    }
}
