/*
 * Records which operating system the client runs on.
 */
using System;

namespace ClientCore
{
    /// <summary>
    /// 客户端运行的操作系统
    /// </summary>
    public static class MainClientConstants
    {
        public static OSVersion OSId { get; private set; }

        public static void Initialize()
        {
            // Until Initialize runs, OSId is Unknown, the default 0; WebBrowser is never assigned
            // here, and systems other than these three stay Unknown.
            OSId = OperatingSystem.IsWindows() ? OSVersion.Windows
                : OperatingSystem.IsLinux() ? OSVersion.Linux
                : OperatingSystem.IsMacOS() ? OSVersion.MacOS : OSVersion.Unknown;
        }
    }
}
