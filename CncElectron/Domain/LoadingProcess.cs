/*
 * Runs the startup load on a background task. Initialize clears isAlreadyLoaded and starts
 * LoadMaps. LoadMaps replaces any earlier MapLoader, runs a game check without the readiness
 * requirement and starts map loading. When MapLoadingComplete fires, Finish initializes the data
 * and replay components and rebuilds the network lobby from fresh game, connection and tunnel
 * objects. It then sets isAlreadyLoaded and sends progress value 3 to the renderer.
 */
using CncElectron.Domain.Component;
using CncElectron.Domain.Multiplayer;
using CncElectron.Domain.Multiplayer.GameLobby;
using CncElectron.Domain.Multiplayer.GameMap;
using CncElectron.Domain.Multiplayer.GameNet;

using CncElectron.Domain.Online;
using ClientCore;

using System;
using System.Threading.Tasks;

namespace CncElectron.Domain
{

    public class LoadingProcess
    {
        private static LoadingProcess _instance;
        Task mapLoadTask;
		public MapLoader mapLoader;
        public NetLobby netLobby;

		public static bool isAlreadyLoaded = false;
        public static LoadingProcess Instance()
        {
            if(_instance ==null)
            {
                _instance = new LoadingProcess();
            }
            return _instance;
        }



        public void Initialize()
        {
			isAlreadyLoaded = false;
            LoggerHelp.Debug($"Initialize LoadingProcess status:{isAlreadyLoaded}");
            mapLoadTask = new Task(LoadMaps);
            mapLoadTask.Start();
        }
		private void LoadMaps() {
			if (mapLoader != null) {
				// The old loader is unsubscribed before it is disposed, so it can no longer
				// trigger Finish a second time.
				mapLoader.MapLoadingComplete -= LoadEnd;
				mapLoader.Dispose();
			}
            // Arguments: delay the repair notice, skip the readiness check, non-Ares mode, and use
            // the main-window notice style.
            GameVerIficate.Initialize().PerformCheck(true, false, false, true);
            // 游戏地图
            mapLoader = new MapLoader();
            mapLoader.MapLoadingComplete += LoadEnd;
			mapLoader.LoadMaps();
		}

        private void LoadEnd(object sender,EventArgs e){
            LoggerHelp.Debug($"结束加载");
            Finish();
        }
        private void Finish() {
            GameDataComponent.Initialize();
            GameReplayComponent.Initialize();
            if(netLobby != null) 
            {
                netLobby.Dispose();
                netLobby = null;
            }
            GameCollection Games = new GameCollection();
            Games.Initialize();

            NetUserData netUserData = new NetUserData();

            ConnectManager Connections = new ConnectManager(Games);
            TunnelHandler tunnelHandler = new TunnelHandler(Connections);

            var lobby = new NetGameLobby("MultiplayerGameLobby", mapLoader.GameModes, Connections, tunnelHandler, Games, netUserData, mapLoader);
            netLobby = new NetLobby(Connections, lobby, tunnelHandler, Games, netUserData);
            // The flag is set before netLobby.Initialize runs.
            isAlreadyLoaded = true;
             netLobby.Initialize();
            WindowManager.Initialize().SendToRenderer(ChannelMsgType.LOADING_PROCESS, 3, true);

        }
    }
}
