/*
 * Starts two clients that share one lock folder. The first must open the login window, take the
 * single-instance lock, get a no-update answer from its update check and create GameData in its
 * folder. The second must find the lock held, log a start state of False without logging any start
 * parameters, and exit while the first keeps running.
 */
using System.IO;
using CncElectron.Tests.Fixture;
using Xunit;

namespace CncElectron.Tests.Shell
{
    [Collection("platform")]
    public class StartTests
    {
        private readonly PlatformFixture platform;

        public StartTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        [Fact]
        public void StartOpensLoginWindowChecksForUpdatesAndRefusesSecondCopy()
        {
            // A fresh folder, so no earlier client holds the lock.
            string lockFolder = Directory.CreateTempSubdirectory().FullName;
            Client first = platform.StartClient(lockFolder: lockFolder);
            Assert.EndsWith("/Login/index", first.WaitForOutput("electron: window 1 loads"));
            first.WaitForOutput("single instance lock");
            Client.WaitUntil(() => first.Log().Contains("不需要更新"), 30, "the update check's answer");
            Assert.True(Directory.Exists(Path.Combine(first.Folder, "GameData")));

            Client second = platform.StartClient(lockFolder: lockFolder);
            second.WaitForOutput("held by another process");
            Client.WaitUntil(() => second.HasExited, 30, "second copy exits");
            Assert.Contains("启动状态：False", second.Log());
            Assert.DoesNotContain("启动参数", second.Log());
            Assert.False(first.HasExited);
        }
    }
}
