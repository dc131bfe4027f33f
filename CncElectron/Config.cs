/*
 * Holds the server endpoints, a shared secret and a few fixed values for the client, kept as one
 * process-wide instance. The constructor picks plain or TLS schemes from the user settings and the
 * platform, fills the URLs only for the "prod" environment, and can then move every URL onto a
 * host:port taken from settings. ChangeEnv reloads the constants and settings before it rebuilds
 * the instance, because the constructor reads both.
 */
using System;
using ClientCore;
using ClientCore.Settings;

namespace CncElectron
{
    public class Config
    {
        private static Config Instance;

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards; after
        /// ChangeEnv it returns the rebuilt one.
        /// </summary>
        public static Config Initialize() 
        {
            if (Instance == null)
            {
                Instance = new Config();
                return Instance;
            } 

            return Instance;
        }
        
        /// <summary>
        /// Code that still holds an older reference keeps its old URLs; only later Initialize calls
        /// see the new instance.
        /// </summary>
        public void ChangeEnv(string env)
        {
            Program.Env = env;
            
            // Constants and settings are reloaded before the new Config is built, since its
            // constructor reads UserIniSettings.Instance and MainClientConstants.OSId.
            MainClientConstants.Initialize();
            UserIniSettings.Initialize(ClientConfiguration.Instance.SettingsIniName);

            // Clearing first means a constructor that throws leaves no stale instance behind, so
            // the next Initialize builds a fresh one.
            Instance = null;
            Instance = new Config();
        }

        private string RequestProtocol = "http://";
        
        private string RequestWsProtocol = "ws://";

        public string platform { get; set; } = "redwar";

        public string robotIcon { get; set; } = "https://img.playhub.example/redwar/icon/robot-avatar.png";

        /// <summary>
        /// One day, so 86400 seconds.
        /// </summary>
        public int expireSecond { get; set; } = Convert.ToInt32(TimeSpan.FromDays(1).TotalSeconds);

        public Config()
        {
            if (UserIniSettings.Instance.SSLConnect.Value || MainClientConstants.OSId == OSVersion.WebBrowser)
            {
                RequestProtocol = "https://";
                RequestWsProtocol = "wss://";
            }

            // Runs after the TLS check, so an SSLType of 0 forces http and ws even when SSLConnect
            // is set or the OS is a web browser.
            if (UserIniSettings.Instance.SSLType.Value == 0)
            {
                RequestProtocol = "http://";
                RequestWsProtocol = "ws://";
            }

            // For any other environment the URLs and the secret stay null, and UseHost then leaves
            // them null.
            if (Program.Env == "prod")
            {
                gatewayAdress = RequestProtocol + "api.playhub.example/";
                api = RequestProtocol + "community-game.tradehub.example/";
                mapUrl = RequestProtocol + "img.playhub.example/redwar/map/prod/";
                secret = "YOUR_SECRET";
                wsUrl = RequestWsProtocol + "prod-stomp-ws.playhub.example/ws/websocket";
                tunnelUrl = RequestProtocol + "api.playhub.example/tunnelcenter/";
                gameUrl = RequestProtocol + "i.playhub.example/game/yr20211001.zip";
                gameDataUrl = RequestProtocol + "replay-center.playhub.example/";
            }

            // 设置了平台地址（host:port）时，所有地址改用该主机，路径不变
            string host = UserIniSettings.Instance.PlatformHost.Value;
            if (!string.IsNullOrEmpty(host))
            {
                gatewayAdress = UseHost(gatewayAdress, host);
                api = UseHost(api, host);
                mapUrl = UseHost(mapUrl, host);
                wsUrl = UseHost(wsUrl, host);
                tunnelUrl = UseHost(tunnelUrl, host);
                gameUrl = UseHost(gameUrl, host);
                gameDataUrl = UseHost(gameDataUrl, host);
            }
            
            // Logs only the chosen scheme and the OS id, not the gateway address.
            ClientCore.LoggerHelp.Debug($"gatewayAdress:{RequestProtocol},{MainClientConstants.OSId}");
        }

        private static string UseHost(string url, string host)
        {
            return url == null ? null : System.Text.RegularExpressions.Regex.Replace(url, "^([a-z]+://)[^/]+", "${1}" + host);
        }

        public string gatewayAdress { get; set; }

        public string api { get; set; }

        public string mapUrl { get; set; }

        public string secret { get; set; }

        public string wsUrl { get; set; }

        public string tunnelUrl { get; set; }

        public string gameUrl { get; set; }

        public string gameDataUrl { get; set; }
    }
}
