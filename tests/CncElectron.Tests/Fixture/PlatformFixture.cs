using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace CncElectron.Tests.Fixture
{
    /// <summary>
    /// The shared fixture: the platform stand-in on a free loopback port, and the clients the tests start against it
    /// (two logged-in players, Main and Second, made on first use).
    /// </summary>
    public sealed class PlatformFixture : IDisposable
    {
        public static readonly string Root = FindRoot();

        private readonly Process platform;
        private readonly List<Client> clients = new List<Client>();
        private Client main, second;

        public PlatformFixture()
        {
            PlatformPort = FreePort();
            platform = Client.Run(Path.Combine(Root, "stubs/PlatformServer/bin/Debug/net10.0/PlatformServer.dll"), PlatformPort.ToString(), Path.GetTempPath(), null, null);
            using (var http = new HttpClient())
            {
                Client.WaitUntil(() => { try { return http.GetAsync($"http://127.0.0.1:{PlatformPort}/health").Result.IsSuccessStatusCode; } catch (AggregateException) { return false; } }, 60, "platform stand-in start");
            }
        }

        public int PlatformPort { get; }

        public string PlatformUrl => $"http://127.0.0.1:{PlatformPort}/";

        /// <summary>
        /// A logged-in player in the lobby, with a laid-out game folder.
        /// </summary>
        public Client Main => main ??= LoggedIn(1001, "Alice");

        public Client Second => second ??= LoggedIn(1002, "Bob");

        private Client LoggedIn(long userId, string name)
        {
            Client client = StartClient(Client.LayOutGame(Path.Combine(Path.GetTempPath(), "cnc-game-" + Guid.NewGuid().ToString("N"))));
            client.Login(userId, name);
            return client;
        }

        /// <summary>
        /// A new client process in its own copy of the program folder, pointed at the platform stand-in.
        /// </summary>
        public Client StartClient(string gamePath = "", string lockFolder = null, string settings = "")
        {
            var client = new Client(this, gamePath, lockFolder, settings);
            lock (clients)
            {
                clients.Add(client);
            }
            return client;
        }

        public void Dispose()
        {
            foreach (Client client in clients)
            {
                client.Dispose();
            }
            Client.Kill(platform);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "CncElectron.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }

    [CollectionDefinition("platform")]
    public class PlatformCollection : ICollectionFixture<PlatformFixture>
    {
    }
}
