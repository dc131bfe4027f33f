/*
 * Mutable progress data; BigFileDownLoadUtil reuses one instance per download and updates it
 * before each event.
 */
using System;

namespace CncElectron.Domain.Component
{
    /// <summary>
    /// 下载进度
    /// </summary>
    public class DownloadProgressEvent : EventArgs
    {
        public long TotalBytesToReceive { get; set; }

        public long BytesReceived { get; set; }

        public int ProgressPercentage { get; set; }

        public string Sign { get; set; }

        public bool IsMain { get; set; }
    }
}
