/*
 * Owns the one UDP socket. A background receive loop binds each expected client ID to the endpoint
 * it first sends from, keeps GlobalReplayManager's connections in step when that endpoint changes,
 * and forwards each datagram to the matching connection's SocketManager. Sendto goes the other
 * way, picking the destination endpoint from the receiver ID in the datagram. Datagrams start with
 * two client IDs in network order: bytes 0–1 pick the tunnel, and bytes 2–3 pick the SocketManager
 * or receiver.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ClientCore;

namespace ReplayCore.Services
{
    public class SocketRouter
    {
        private bool IsUdpcRecvStart = false;
        private UdpClient UdpClient;
        public event Action UdpcRecvStart;
        public SocketRouter(int port)
        {
            UdpClient = new UdpClient(port);
            try
            {
                // A failure of this control call is ignored, so construction still succeeds where
                // it is not supported.
                UdpClient.Client.IOControl(
                    (IOControlCode)(-1744830452),
                    new byte[] { 0, 0, 0, 0 },
                    null);
            }
            catch (Exception)
            {
            }
        }

        public EndPoint LocalEndPoint()
        {
            return UdpClient.Client.LocalEndPoint;
        }
        
        public void Listening()
        {
            Task.Run(() =>
            {
                // Guards against a second loop on the same socket when Listening is called again.
                if (!IsUdpcRecvStart)
                {
                    IsUdpcRecvStart = true;

                    byte[] buf = new byte[1024];
                    EndPoint groupEP = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        // Raised on the receive task before the first datagram arrives.
                        UdpcRecvStart?.Invoke();
                        
                        // Clean clears this flag and closes the socket, so the loop ends at its
                        // next check.
                        while (IsUdpcRecvStart)
                        {
                            int len;
                            try
                            {
                                len = UdpClient.Client.ReceiveFrom(buf, ref groupEP);
                            }
                            catch (SocketException ex)
                            {
                                // One failed datagram (too long, or a reset from a peer) does not
                                // end the loop; Clean ends it by clearing IsUdpcRecvStart.
                                LoggerHelp.Error($"udp error:{ex}");
                                continue;
                            }
                            // Two or three bytes pass this check but fail in OnReceive, whose
                            // catch logs them.
                            if (len < sizeof(short))
                            {
                                Console.WriteLine($"SocketRouter received short packet: length: {len}");
                                continue;
                            }
                            byte[] net_buf = buf.Take(len).ToArray();
                            short sourceClientID = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(net_buf, 0));
                            if (GlobalReplayManager.Initialize().RequestTable.TryGetValue(sourceClientID, out var tunnel))
                            {
                                var sender = (IPEndPoint)groupEP;
                                // The first datagram from a client binds its endpoint and creates
                                // the connection for its game.
                                if (tunnel.RemoteEP == null)
                                {
                                    tunnel.RemoteEP = new IPEndPoint(sender.Address, sender.Port);
                                    // AddConnectionService throws when the game's data is not
                                    // loaded; that reaches the outer catch and ends the loop, so
                                    // RefreshData must run before clients send.
                                    GlobalReplayManager.Initialize().AddConnectionService(tunnel.RemoteEP,tunnel.GameId);
                                }
                                else if(!sender.Equals(tunnel.RemoteEP))
                                {
                                    // Sender moved: the old connection is dropped before one is
                                    // made for the new endpoint.
                                    GlobalReplayManager.Initialize().RemoveConnectionService(tunnel.RemoteEP);
                                    tunnel.RemoteEP = sender;
                                    GlobalReplayManager.Initialize().AddConnectionService(tunnel.RemoteEP, tunnel.GameId);
                                }
                                OnReceive(net_buf,sender);
                            }
                            else
                            {
                                Console.WriteLine($"SocketRouter failed find sender client id: {sourceClientID}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHelp.Error($"udp error:{ex}");
                    }
                }
            });
        }

        public void OnReceive(byte[] net_buf, IPEndPoint ipaddr)
        {
            try
            {
                // Bytes 2–3 name the client inside the connection; bytes 0–1 already chose the
                // tunnel.
                short sourceClientID = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(net_buf, 2));
                if(GlobalReplayManager.Initialize().connection_service.TryGet(ipaddr, out var connection))
                {
                    if(connection.TryGetSocketManager(sourceClientID, out var socket_manager))
                    {
                        socket_manager.OnReceive(net_buf);
                    }
                    else
                    {
                        Console.WriteLine($"ConnectionService failed find SocketManager, client id: {sourceClientID}");
                    }
                }
                else
                {
                    Console.WriteLine($"ConnectionService failed find SingleService, ip: {ipaddr}");
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine($"router ex:{ex}");
            }
        }

        public void Sendto(byte[] net_buf)
        {
            short receiverClientID = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(net_buf, 2));
            if (GlobalReplayManager.Initialize().RequestTable.TryGetValue(receiverClientID, out var tunnel))
            {
                // Only a tunnel that has already received from its client has a RemoteEP to send
                // to.
                UdpClient.Client.SendTo(net_buf, 0, net_buf.Length, SocketFlags.None, tunnel.RemoteEP);
            }
            else
            {
                Console.WriteLine($"SocketRouter failed find receiver client id: {receiverClientID}");
            }
        }

        public void Clean()
        {
            // Cleared before closing so the receive loop exits rather than retrying after the
            // close errors.
            IsUdpcRecvStart = false;
            UdpClient.Close();
            UdpClient.Dispose();
        }
    }
}
