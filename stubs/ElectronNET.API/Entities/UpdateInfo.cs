// Stand-in for ElectronNET's update entities: UpdateInfo, ReleaseNoteInfo, UpdateCheckResult and ProgressInfo.
namespace ElectronNET.API.Entities
{
    /// <summary>
    /// A version the updater knows of, with its release notes.
    /// </summary>
    public class UpdateInfo
    {
        public string Version { get; set; }

        public ReleaseNoteInfo[] ReleaseNotes { get; set; }
    }

    /// <summary>
    /// The note of one release.
    /// </summary>
    public class ReleaseNoteInfo
    {
        public string Note { get; set; }
    }

    /// <summary>
    /// The answer of an update check.
    /// </summary>
    public class UpdateCheckResult
    {
        public UpdateInfo UpdateInfo { get; set; }
    }

    /// <summary>
    /// Progress of an update download.
    /// </summary>
    public class ProgressInfo
    {
        public string Percent { get; set; }

        public string BytesPerSecond { get; set; }
    }
}
