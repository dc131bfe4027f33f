/*
 * Carries one read-only estimate of seconds remaining, fixed at construction.
 */
using System;

namespace CncElectron.Domain.Component
{
    /// <summary>
    /// 按实测速度估算的剩余秒数
    /// </summary>
    public class DownloadActualProgressEvent : EventArgs
    {
        public DownloadActualProgressEvent(int timeLeft)
        {
            TimeLeft = timeLeft;
        }

        public int TimeLeft { get; }
    }
}
