/*
 * While online, checks the running processes every 15 seconds for names in a small list and, on a
 * match, asks UniversalUtil to end the game process. One shared instance comes from Initialize.
 * Each InitializeService call starts a background loop and becomes the current loop; an older loop
 * ends when its own token is cancelled or when a newer call replaces currentToken.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ClientCore;

namespace CncElectron.Domain.Multiplayer.GameNet
{
    /// <summary>
    /// 在线期间定时检查内存修改器进程，发现时结束游戏进程，防止联机对战作弊
    /// </summary>
    public class NetGameCheck
    {
        private const int REFRESH_INTERVAL = 15000;

        private static readonly string[] CheatProcessNames = { "cheatengine" };

        /// <summary>
        /// Created lazily by Initialize and never replaced afterwards.
        /// </summary>
        private static NetGameCheck instance;

        /// <summary>
        /// Token of the most recently started loop; older loops compare against it to stop
        /// themselves.
        /// </summary>
        private CancellationToken currentToken;

        public static NetGameCheck Initialize()
        {
            if (instance == null)
            {
                instance = new NetGameCheck();
            }
            return instance;
        }

        /// <summary>
        /// 启动检查服务，直到取消；新的服务启动后旧的服务停止
        /// </summary>
        public void InitializeService(CancellationTokenSource cancellationTokenSource)
        {
            CancellationToken token = cancellationTokenSource.Token;
            currentToken = token;
            Task.Run(async () =>
            {
                // The first check runs right away; the token comparison ends this loop once a
                // newer loop has started.
                while (!token.IsCancellationRequested && token == currentToken)
                {
                    if (IsCheatProcessRunning())
                    {
                        LoggerHelp.Warn("检测到内存修改器，结束游戏进程");
                        // The game is found by its executable name without the extension, for
                        // example "game" for game.exe.
                        UniversalUtil.KillGameInstanceByName(new List<string> { Path.GetFileNameWithoutExtension(ClientConfiguration.Instance.GetGameExecutableName()) });
                    }
                    try
                    {
                        await Task.Delay(REFRESH_INTERVAL, token);
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancelling the token during the wait ends the loop at once instead of
                        // after up to 15 seconds.
                        break;
                    }
                }
            });
        }

        private static bool IsCheatProcessRunning()
        {
            foreach (Process process in Process.GetProcesses())
            {
                using (process)
                {
                    foreach (string name in CheatProcessNames)
                    {
                        // A case-insensitive substring match, so any process whose name contains a
                        // listed word counts.
                        if (process.ProcessName.Contains(name, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
