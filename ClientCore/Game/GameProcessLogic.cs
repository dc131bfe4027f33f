/*
 * Builds the launcher path and arguments from the game path, start type and user settings, starts
 * the game process, and tracks its end through the Exited event. Subscribers of the two static
 * events see IsInGame already true when GameProcessStarting fires. GameRunasProcessExited fires
 * once the process ends or fails to start, with IsInGame false again.
 */
using System;
using System.Diagnostics;
using System.IO;
using ClientCore.Settings;

namespace ClientCore.Game
{
    /// <summary>
    /// 启动游戏：在游戏目录中运行 ProgramConstants.GamePath + ClientConfiguration.GetGameExecutableName()。
    /// 参数：RULES 为 "-SPAWN"，ARES 为 "-SPAWN -ARES"，PLAYBACK 为 "-SPAWN -PLAYBACK"；
    /// 窗口模式设置为 WINDOWED 时再加 " -WIN"。设置了单核运行时进程只用第一个 CPU。
    /// 启动前触发 GameProcessStarting，进程退出（或无法启动）后触发 GameRunasProcessExited；
    /// 期间 ProgramConstants.IsInGame 为 true
    /// </summary>
    public static class GameProcessLogic
    {
        public static event Action GameProcessStarting;

        public static event Action GameRunasProcessExited;

        /// <summary>
        /// runAs 为 true 时在 Windows 上以管理员身份启动
        /// </summary>
        public static void StartGameProcess(bool runAs, GameStartTypeEnum startType)
        {
            var launcher = ProgramConstants.GamePath + ClientConfiguration.Instance.GetGameExecutableName();
            var arguments = startType == GameStartTypeEnum.ARES ? "-SPAWN -ARES" : startType == GameStartTypeEnum.PLAYBACK ? "-SPAWN -PLAYBACK" : "-SPAWN";
            if (UserIniSettings.Instance?.GameWindowMode.Value == (int)GameWindowModeEnum.WINDOWED)
            {
                arguments += " -WIN";
            }
            // Verb "runas" only takes effect through the shell, so UseShellExecute is on exactly
            // when runAs applies; EnableRaisingEvents is required for Exited to fire.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(launcher, arguments)
                {
                    WorkingDirectory = ProgramConstants.GamePath,
                    UseShellExecute = runAs && OperatingSystem.IsWindows(),
                    Verb = runAs && OperatingSystem.IsWindows() ? "runas" : string.Empty
                },
                EnableRaisingEvents = true
            };
            // Subscribed before Start so an early exit is not missed; the handler runs on a
            // thread-pool thread, not on the caller's thread.
            process.Exited += (sender, e) => GameExited(process);
            ProgramConstants.IsInGame = true;
            GameProcessStarting?.Invoke();
            try
            {
                // Outside Windows the user execute bit is added first; a missing launcher makes
                // this throw and takes the catch path.
                if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(launcher, File.GetUnixFileMode(launcher) | UnixFileMode.UserExecute);
                LoggerHelp.Info($"start game:{launcher} {arguments}");
                process.Start();
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"StartGameProcess error:{ex}");
                // The failure path goes through the same exit handling, so GameProcessStarting is
                // followed by exactly one GameRunasProcessExited here too.
                GameExited(process);
                return;
            }
            if (UserIniSettings.Instance?.SingleCpu.Value == true && (OperatingSystem.IsWindows() || OperatingSystem.IsLinux()))
            {
                try
                {
                    // Affinity is a bit mask, and 1 keeps only bit 0, the first logical CPU;
                    // setting it is only supported on Windows and Linux, hence the OS check.
                    process.ProcessorAffinity = 1;
                }
                catch (Exception ex)
                {
                    LoggerHelp.Warn($"set game affinity error:{ex.Message}");
                }
            }
        }

        private static void GameExited(Process process)
        {
            process.Dispose();
            ProgramConstants.IsInGame = false;
            GameRunasProcessExited?.Invoke();
        }
    }
}
