/*
 * Settable data for completion handlers; BigFileDownLoadUtil never sets DownloadType or Date, so
 * there they keep defaults.
 */
using System;

namespace CncElectron.Domain.Component
{
    /// <summary>
    /// 下载完成：保存的文件、所在目录（不带结尾分隔符）与发起时的参数
    /// </summary>
    public class DownloadFileCompletedEvent : EventArgs
    {
        public string SaveFilePath { get; set; }

        public string SaveDirectoryPath { get; set; }

        public DownloadTypeEnum DownloadType { get; set; }

        public string Date { get; set; }

        public bool IsMain { get; set; }
    }
}
