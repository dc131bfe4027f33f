// Stand-in for Electron's autoUpdater: there is no installer here, so the running version is the newest.
using System;
using System.Reflection;
using System.Threading.Tasks;
using ElectronNET.API.Entities;

namespace ElectronNET.API
{
    /// <summary>
    /// Answers every check with the app's own version and prints the download and install it is asked for.
    /// </summary>
    public sealed class AutoUpdater
    {
        internal AutoUpdater()
        {
        }

        public bool AutoDownload { get; set; } = true;

        public event Action OnCheckingForUpdate;

        public event Action<UpdateInfo> OnUpdateNotAvailable;

#pragma warning disable CS0067 // a check never finds an update, so there is nothing to download or fail
        public event Action<string> OnError;

        public event Action<UpdateInfo> OnUpdateAvailable;

        public event Action<ProgressInfo> OnDownloadProgress;

        public event Action<UpdateInfo> OnUpdateDownloaded;
#pragma warning restore CS0067

        /// <summary>
        /// Unlike ElectronNET's autoUpdater, which queries its update feed, nothing is fetched: the
        /// running version is always returned, and only the checking and not-available events are
        /// raised.
        /// </summary>
        public Task<UpdateCheckResult> CheckForUpdatesAsync()
        {
            string version = Assembly.GetEntryAssembly().GetName().Version.ToString(3);
            var info = new UpdateInfo
            {
                Version = version,
                ReleaseNotes = new[] { new ReleaseNoteInfo { Note = "Version " + version + " is installed and is the newest." } }
            };
            Console.WriteLine("electron: autoUpdater checks for updates, " + version + " is the newest");
            OnCheckingForUpdate?.Invoke();
            OnUpdateNotAvailable?.Invoke(info);
            return Task.FromResult(new UpdateCheckResult { UpdateInfo = info });
        }

        public Task<string> DownloadUpdateAsync()
        {
            Console.WriteLine("electron: autoUpdater downloads the update");
            return Task.FromResult(string.Empty);
        }

        public void QuitAndInstall()
        {
            Console.WriteLine("electron: autoUpdater quits and installs");
        }
    }
}
