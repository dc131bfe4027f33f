// Stand-in for Electron's app module: the bridge events, the single-instance lock, version, paths and exit.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ElectronNET.API.Entities;

namespace ElectronNET.API
{
    /// <summary>
    /// The host application; its bridge is the client's own web server, connected once that server listens.
    /// </summary>
    public sealed class App
    {
        private readonly object locker = new object();
        private Action bridgeConnected;
        private bool isConnected;
        private FileStream instanceLock;

        internal App()
        {
        }

        /// <summary>
        /// Raised once the web server listens; a handler added after that is called at once.
        /// </summary>
        public event Action BridgeConnectedEvent
        {
            add
            {
                bool connected;
                lock (locker)
                {
                    bridgeConnected += value;
                    connected = isConnected;
                }
                if (connected)
                {
                    Task.Run(value);
                }
            }
            remove
            {
                lock (locker)
                {
                    bridgeConnected -= value;
                }
            }
        }

#pragma warning disable CS0067 // the bridge runs in the same process, so it never fails, times out or drops
        public event Action<object, object> BridgeConnectErrorEvent;

        public event Action<object, object> BridgeConnectTimeOutEvent;

        public event Action<object, object> BridgeDisConnectEvent;

        public event Action<object, object> BridgeErrorEvent;
#pragma warning restore CS0067

        internal void OnBridgeConnected()
        {
            Action handlers;
            lock (locker)
            {
                isConnected = true;
                handlers = bridgeConnected;
            }
            Console.WriteLine("electron: bridge connected at http://localhost:" + BridgeSettings.WebPort);
            if (handlers != null)
            {
                Task.Run(handlers);
            }
        }

        /// <summary>
        /// Holds an exclusively opened file in the temp folder; false while another process holds it.
        /// </summary>
        public Task<bool> RequestSingleInstanceLockAsync(Action<string[], string> newInstanceOpened)
        {
            string lockPath = Path.Combine(Path.GetTempPath(), Assembly.GetEntryAssembly().GetName().Name.ToLowerInvariant() + ".lock");
            lock (locker)
            {
                if (instanceLock == null)
                {
                    try
                    {
                        instanceLock = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    }
                    catch (IOException)
                    {
                    }
                }
                Console.WriteLine("electron: single instance lock " + lockPath + (instanceLock == null ? " held by another process" : " taken"));
                return Task.FromResult(instanceLock != null);
            }
        }

        public void ReleaseSingleInstanceLock()
        {
            lock (locker)
            {
                instanceLock?.Dispose();
                instanceLock = null;
            }
            Console.WriteLine("electron: single instance lock released");
        }

        /// <summary>
        /// Ends the process from another thread, so the caller (often a page's request) can finish.
        /// </summary>
        public void Exit(int exitCode = 0)
        {
            Console.WriteLine("electron: app exits with code " + exitCode);
            new Thread(() => Environment.Exit(exitCode)).Start();
        }

        public Task<string> GetVersionAsync()
        {
            return Task.FromResult(Assembly.GetEntryAssembly().GetName().Version.ToString(3));
        }

        public Task<string> GetPathAsync(PathName pathName)
        {
            return Task.FromResult(Environment.ProcessPath);
        }
    }
}
