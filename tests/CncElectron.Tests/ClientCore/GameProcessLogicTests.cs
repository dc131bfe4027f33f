using System;
using System.IO;
using System.Threading;
using ClientCore;
using ClientCore.Game;
using ClientCore.Settings;
using Xunit;

namespace CncElectron.Tests.ClientCore
{
    [Collection("ClientCore state")]
    public class GameProcessLogicTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("clientcore-game").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private (bool started, bool exited, bool inGameWhileStarting) Run(GameStartTypeEnum startType)
        {
            bool started = false, inGameWhileStarting = false;
            using var exited = new ManualResetEventSlim();
            Action onStart = () => { started = true; inGameWhileStarting = ProgramConstants.IsInGame; };
            Action onExit = () => exited.Set();
            GameProcessLogic.GameProcessStarting += onStart;
            GameProcessLogic.GameRunasProcessExited += onExit;
            GameProcessLogic.StartGameProcess(true, startType);
            var done = exited.Wait(TimeSpan.FromSeconds(20));
            GameProcessLogic.GameProcessStarting -= onStart;
            GameProcessLogic.GameRunasProcessExited -= onExit;
            return (started, done, inGameWhileStarting);
        }

        [Fact]
        public void LauncherRunsInTheGameFolderWithItsArguments()
        {
            UserIniSettings.Initialize(Path.Combine(folder, "settings.ini"));
            UserIniSettings.Instance.GameWindowMode.Value = (int)GameWindowModeEnum.WINDOWED;
            ProgramConstants.GamePath = folder;
            var launcher = Path.Combine(folder, ClientConfiguration.Instance.GetGameExecutableName());
            File.WriteAllText(launcher, "#!/bin/sh\necho \"$@\" > args.txt\n");

            var result = Run(GameStartTypeEnum.ARES);

            Assert.Equal((true, true, true), result);
            Assert.False(ProgramConstants.IsInGame);
            Assert.Equal("-SPAWN -ARES -WIN", File.ReadAllText(Path.Combine(folder, "args.txt")).Trim());

            File.Delete(launcher);
            Assert.Equal((true, true, true), Run(GameStartTypeEnum.PLAYBACK));
            Assert.False(ProgramConstants.IsInGame);
        }
    }
}
