/*
 * Process-wide hub for the replay service. Init opens the UDP socket router, RefreshData loads
 * game data and AddRequestTable registers expected client IDs. The router's receive loop then
 * calls AddConnectionService and RemoveConnectionService as clients appear or move. SocketRouter
 * reaches this object only through Initialize, so the instance returned there must be the one
 * these calls were made on.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ReplayCore.Services
{
    public class GlobalReplayManager
    {
        private SocketRouter socket_router;
        private DataService data_service;
        public ConnectionService connection_service;
        private static GlobalReplayManager instance;
        public Dictionary<short, Tunnel> RequestTable = new Dictionary<short, Tunnel>();
        public event Action ServiceStarted;
        public static GlobalReplayManager Initialize()
        {
            if(instance==null)
            {
                instance = new GlobalReplayManager();
            }
            return instance;
        }
        public GlobalReplayManager()
        {
            
        }
        public void Init(int udpPort = 58689)
        {
            socket_router = new SocketRouter(udpPort);
            // Subscribed before Listening so the start notification, raised on the receive task,
            // reaches ServiceStarted.
            socket_router.UdpcRecvStart += Socket_router_UdpcRecvStart;
            // Created before Listening because the receive loop looks connections up here.
            connection_service = new ConnectionService();
            socket_router.Listening();
        }

        private void Socket_router_UdpcRecvStart()
        {
            ServiceStarted?.Invoke();
        }

        public void RefreshData(string recordFilePath, string iniFilePath)
        {
            data_service = new DataService(recordFilePath, iniFilePath);
        }

        public void AddRequestTable(short port)
        {
            // Dictionary.Add throws on a duplicate ID; every tunnel starts unbound with Replay1.
            RequestTable.Add(port,new Tunnel()
            {
                GameId = GameIDEnum.Replay1
            });
        }

        public void AddConnectionService(IPEndPoint ipaddr,GameIDEnum gameID)
        {
            // RefreshData must run first; until then data_service is null and this throws.
            if(data_service.TryGet(gameID,out var data_source))
            {
                connection_service.Add(ipaddr, new ConnectionService.SingleService(gameID, data_source, socket_router));
            }
            else
            {
                throw new Exception($"failed to get game data: id: {gameID}");
            }
        }

        public void RemoveConnectionService(IPEndPoint ipaddr)
        {
            connection_service.Remove(ipaddr);
        }

        public void Clean()
        {
            socket_router.UdpcRecvStart -= Socket_router_UdpcRecvStart;
            socket_router.Clean();
            data_service?.RemoveAll();
            RequestTable.Clear();
        }
    }
}
