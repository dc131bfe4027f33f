/*
 * Checks that post-game files left in a client's GameData and GameConfigData folders are uploaded
 * at login and their folders deleted, even when the first upload try fails.
 */
using System.IO;
using CncElectron.Tests.Fixture;
using Xunit;

namespace CncElectron.Tests.Downloads
{
    [Collection("platform")]
    public class GameDataUploadTests
    {
        private readonly PlatformFixture platform;

        public GameDataUploadTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        [Fact]
        public void DataLeftInTheDataFoldersIsUploadedAfterAFailedTryAndRemoved()
        {
            Client client = platform.StartClient();
            string match = Directory.CreateDirectory(Path.Combine(client.Folder, "GameData", "9001")).FullName;
            string config = Directory.CreateDirectory(Path.Combine(client.Folder, "GameConfigData", "9001")).FullName;
            File.WriteAllText(Path.Combine(match, "player.dmp"), "players");
            File.WriteAllText(Path.Combine(match, "stats.dmp"), "stats");
            File.WriteAllText(Path.Combine(config, "playerc.dmp"), "players");
            File.WriteAllText(Path.Combine(config, "9001.zip"), "config");

            // Opening stats.dmp with FileShare.None keeps it locked through login, so the first
            // upload must fail; the lock is released when the using block ends, before the wait
            // for the retry.
            using (new FileStream(Path.Combine(match, "stats.dmp"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                client.Login(1401, "Dora");
                Client.WaitUntil(() => client.Log().Contains("upload-dmp error"), 30, "the first, failed upload");
            }
            // Both folders being gone within 60 seconds is taken as the retried upload having
            // succeeded for the match data and the config data.
            Client.WaitUntil(() => !Directory.Exists(match) && !Directory.Exists(config), 60, "both uploads");
        }
    }
}
