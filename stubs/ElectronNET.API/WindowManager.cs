// Stand-in for ElectronNET's WindowManager: the host's windows, kept in memory.
using System.Collections.Generic;
using System.Threading.Tasks;
using ElectronNET.API.Entities;

namespace ElectronNET.API
{
    /// <summary>
    /// Creates windows with ids from 1 and lists those not destroyed.
    /// </summary>
    public sealed class WindowManager
    {
        private readonly List<BrowserWindow> windows = new List<BrowserWindow>();
        private int lastId;

        internal WindowManager()
        {
        }

        public IReadOnlyCollection<BrowserWindow> BrowserWindows
        {
            get
            {
                lock (windows)
                {
                    return windows.ToArray();
                }
            }
        }

        /// <summary>
        /// The window is ready to show once its page connects to the bridge, or after a few seconds without one.
        /// </summary>
        public Task<BrowserWindow> CreateWindowAsync(BrowserWindowOptions options, string loadUrl)
        {
            BrowserWindow window;
            lock (windows)
            {
                window = new BrowserWindow(++lastId, options, loadUrl);
                windows.Add(window);
            }
            Task.Delay(5000).ContinueWith(task => window.ReadyToShow());
            return Task.FromResult(window);
        }

        internal void Remove(BrowserWindow window)
        {
            lock (windows)
            {
                windows.Remove(window);
            }
        }
    }
}
