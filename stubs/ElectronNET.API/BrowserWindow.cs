// Stand-in for ElectronNET's BrowserWindow, WebContents and Session: a window's state, one stdout line per action.
using System;
using System.Threading;
using System.Threading.Tasks;
using ElectronNET.API.Entities;

namespace ElectronNET.API
{
    /// <summary>
    /// A window in memory: its options, the URL it shows, visibility, focus and maximized state.
    /// </summary>
    public sealed class BrowserWindow
    {
        private static int focusedId;
        private readonly BrowserWindowOptions options;
        private bool visible;
        private bool maximized;

        internal BrowserWindow(int id, BrowserWindowOptions options, string url)
        {
            Id = id;
            this.options = options;
            visible = options.Show;
            WebContents = new WebContents(this);
            LoadURL(url);
        }

        public int Id { get; }

        public WebContents WebContents { get; }

        /// <summary>
        /// The URL the window shows; IpcMain.Send reaches the pages open at its path.
        /// </summary>
        internal string Url { get; private set; }

        public event Action OnReadyToShow;

        public event Action OnClose;

        public event Action OnClosed;

        public event Action OnMaximize;

        public event Action OnUnmaximize;

        private int shown;

        /// <summary>
        /// Once: when its page first connects, or after the wait without one.
        /// </summary>
        internal void ReadyToShow()
        {
            if (Interlocked.Exchange(ref shown, 1) == 0)
            {
                OnReadyToShow?.Invoke();
            }
        }

        internal void Log(string action)
        {
            Console.WriteLine("electron: window " + Id + " " + action);
        }

        public Task<bool> IsVisibleAsync()
        {
            return Task.FromResult(visible);
        }

        public Task<bool> IsFocusedAsync()
        {
            return Task.FromResult(focusedId == Id);
        }

        public void Focus()
        {
            focusedId = Id;
            Log("focus");
        }

        public void SetResizable(bool resizable)
        {
            options.Resizable = resizable;
            Log("resizable " + resizable);
        }

        public void SetMinimizable(bool minimizable)
        {
            options.Minimizable = minimizable;
            Log("minimizable " + minimizable);
        }

        public void SetMinimumSize(int width, int height)
        {
            options.MinWidth = width;
            options.MinHeight = height;
            Log("minimum size " + width + "x" + height);
        }

        public void SetSize(int width, int height)
        {
            options.Width = width;
            options.Height = height;
            Log("size " + width + "x" + height);
        }

        public void LoadURL(string url)
        {
            Url = url;
            Log("loads " + url);
        }

        /// <summary>
        /// The window's page navigated itself to another path.
        /// </summary>
        internal void Follow(string url)
        {
            if (!string.Equals(new Uri(url).AbsolutePath, new Uri(Url).AbsolutePath, StringComparison.OrdinalIgnoreCase))
            {
                LoadURL(url);
            }
        }

        /// <summary>
        /// This only logs; unlike Electron, no window is moved.
        /// </summary>
        public void Center()
        {
            Log("center");
        }

        public void Show()
        {
            visible = true;
            focusedId = Id;
            Log("show");
        }

        public void Hide()
        {
            visible = false;
            Blur();
            Log("hide");
        }

        public void Minimize()
        {
            Blur();
            Log("minimize");
        }

        public void Maximize()
        {
            Log("maximize");
            if (!maximized)
            {
                maximized = true;
                OnMaximize?.Invoke();
            }
        }

        public void Restore()
        {
            visible = true;
            Log("restore");
            if (maximized)
            {
                maximized = false;
                OnUnmaximize?.Invoke();
            }
        }

        public void Destroy()
        {
            Log("destroy");
            // Electron's destroy skips the close event and emits only closed, but this stub raises
            // OnClose before OnClosed.
            OnClose?.Invoke();
            Blur();
            Electron.WindowManager.Remove(this);
            OnClosed?.Invoke();
        }

        /// <summary>
        /// The parent and always-on-top settings are only logged and not kept, unlike Electron's
        /// window, which applies them.
        /// </summary>
        public void SetParentWindow(BrowserWindow parent)
        {
            Log("parent " + (parent == null ? "none" : parent.Id.ToString()));
        }

        public void SetAlwaysOnTop(bool flag)
        {
            Log("always on top " + flag);
        }

        private void Blur()
        {
            if (focusedId == Id)
            {
                focusedId = 0;
            }
        }
    }

    /// <summary>
    /// The page part of a window.
    /// </summary>
    public sealed class WebContents
    {
        internal WebContents(BrowserWindow window)
        {
            Session = new Session(window);
        }

        public Session Session { get; }
    }

    /// <summary>
    /// The window's browser session; the pages come from the local server, so there is no cache to keep.
    /// </summary>
    public sealed class Session
    {
        private readonly BrowserWindow window;

        internal Session(BrowserWindow window)
        {
            this.window = window;
        }

        public Task ClearCacheAsync()
        {
            // This clears nothing and only logs, unlike Electron's session, which empties its HTTP
            // cache.
            window.Log("clears cache");
            return Task.CompletedTask;
        }
    }
}
