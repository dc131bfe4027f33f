// Stand-in for GeneralUpdate's event arguments: the progress, statistics, completion and failure of an update.
using System;
using GeneralUpdate.ClientCore.Models;

namespace GeneralUpdate.ClientCore.Update
{
    /// <summary>
    /// The part of the current package received so far, from 0 to 1.
    /// </summary>
    public class MutiDownloadProgressChangedEventArgs : EventArgs
    {
        internal MutiDownloadProgressChangedEventArgs(double progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }

        public double ProgressPercentage { get; }
    }

    /// <summary>
    /// The speed of the current package's download and the time left, as a time of day.
    /// </summary>
    public class MutiDownloadStatisticsEventArgs : EventArgs
    {
        internal MutiDownloadStatisticsEventArgs(VersionInfo version, string speed, DateTime remaining)
        {
            Version = version;
            Speed = speed;
            Remaining = remaining;
        }

        public VersionInfo Version { get; }

        public string Speed { get; }

        public DateTime Remaining { get; }
    }

    /// <summary>
    /// One package is downloaded.
    /// </summary>
    public class MutiDownloadCompletedEventArgs : EventArgs
    {
        internal MutiDownloadCompletedEventArgs(VersionInfo version)
        {
            Version = version;
        }

        public VersionInfo Version { get; }
    }

    /// <summary>
    /// Every package is downloaded and unpacked.
    /// </summary>
    public class MutiAllDownloadCompletedEventArgs : EventArgs
    {
        internal MutiAllDownloadCompletedEventArgs(bool isAllDownloadCompleted)
        {
            IsAllDownloadCompleted = isAllDownloadCompleted;
        }

        public bool IsAllDownloadCompleted { get; }
    }

    /// <summary>
    /// A package could not be downloaded.
    /// </summary>
    public class MutiDownloadErrorEventArgs : EventArgs
    {
        internal MutiDownloadErrorEventArgs(VersionInfo version, Exception exception)
        {
            Version = version;
            Exception = exception;
        }

        public VersionInfo Version { get; }

        public Exception Exception { get; }
    }

    /// <summary>
    /// The update failed otherwise.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        internal ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
