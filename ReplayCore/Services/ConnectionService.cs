/*
 * Keeps one relay per game, keyed by the game's endpoint, so incoming traffic can find the relay
 * of its own game. Each SingleService wires one game together at construction: a packet router,
 * one packet id generator, a global and a private motivator that register with the router and take
 * the data source, and then one SocketManager per player listed in spawn.ini. Lookups go first by
 * endpoint and then by client id.
 */
using System.Collections.Generic;
using System.Net;

namespace ReplayCore.Services
{
    /// <summary>
    /// The relays of the connected games, one per game address.
    /// </summary>
    public class ConnectionService
    {
        /// <summary>
        /// IPEndPoint compares by address and port, so two separate instances for the same address
        /// and port find the same relay.
        /// </summary>
        private readonly Dictionary<IPEndPoint, SingleService> services = new Dictionary<IPEndPoint, SingleService>();

        public void Add(IPEndPoint ipaddr, SingleService service)
        {
            // The indexer replaces a relay already stored for the same endpoint instead of
            // throwing.
            services[ipaddr] = service;
        }

        public bool TryGet(IPEndPoint ipaddr, out SingleService service)
        {
            return services.TryGetValue(ipaddr, out service);
        }

        public void Remove(IPEndPoint ipaddr)
        {
            // Removing an endpoint that is not present does nothing.
            services.Remove(ipaddr);
        }

        /// <summary>
        /// One game's relay: a packet router, the global and private motivators and a SocketManager
        /// per recorded player.
        /// </summary>
        public class SingleService
        {
            private readonly Dictionary<short, SocketManager> socket_managers = new Dictionary<short, SocketManager>();

            public SingleService(GameIDEnum gameID, DataSource data_source, SocketRouter socket_router)
            {
                var packet_router = new PacketRouter();
                var packetid_generator = new PacketIDGenerator();
                // Both motivators get the same PacketIDGenerator instance.
                Motivator[] motivators = { new GlobalMotivator(packetid_generator), new PrivateMotivator(packetid_generator) };
                foreach (var motivator in motivators)
                {
                    motivator.RegistToPacketRouter(packet_router);
                    motivator.RequestForData(data_source);
                }
                foreach (var info in data_source.spawn_ini.GetPlayerInfos())
                {
                    var socket_manager = new SocketManager(info.ClientID, packet_router, socket_router);
                    packet_router.AddSocketManager(socket_manager);
                    // Add throws on a duplicate client id, so two players with the same Port in
                    // spawn.ini stop the construction.
                    socket_managers.Add(info.ClientID, socket_manager);
                }
            }

            public bool TryGetSocketManager(short clientID, out SocketManager socket_manager)
            {
                return socket_managers.TryGetValue(clientID, out socket_manager);
            }
        }
    }
}
