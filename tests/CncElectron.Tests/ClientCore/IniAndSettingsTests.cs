using System;
using System.IO;
using ClientCore;
using ClientCore.FileUtils;
using ClientCore.Settings;
using Xunit;

namespace CncElectron.Tests.ClientCore
{
    [Collection("ClientCore state")]
    public class IniAndSettingsTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("clientcore").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void IniFileReadsChangesAndWritesBack()
        {
            var source = Path.Combine(folder, "map.ini");
            File.WriteAllText(source, "; comment\n[Basic]\nName = Test Map\nPlayers=4\n\n[Tunnel]\nIp=1.2.3.4\nbroken line\n");
            var ini = new IniFile(source);
            Assert.Equal("Test Map", ini.GetStringValue("basic", "NAME", "none"));
            Assert.Equal(4, ini.GetIntValue("Basic", "Players", 0));
            Assert.Equal("none", ini.GetStringValue("Basic", "Missing", "none"));
            Assert.True(ini.GetBooleanValue("Basic", "Missing", true));

            ini.SetIntValue("Settings", "Port", 58689);
            ini.SetBooleanValue("Basic", "Official", false);
            ini.SetStringValue("Tunnel", "Ip", "127.0.0.1");
            var copy = Path.Combine(folder, "sub", "spawn.ini");
            ini.WriteIniFile(copy);

            var read = new IniFile(copy);
            Assert.Equal("Test Map", read.GetStringValue("Basic", "Name", ""));
            Assert.Equal(58689, read.GetIntValue("Settings", "Port", 0));
            Assert.False(read.GetBooleanValue("Basic", "Official", true));
            Assert.Equal("127.0.0.1", read.GetStringValue("Tunnel", "Ip", ""));
        }

        [Fact]
        public void SettingsStartWithDefaultsAndKeepWhatIsSaved()
        {
            var settingsPath = Path.Combine(folder, "settings.ini");
            UserIniSettings.Initialize(settingsPath);
            var settings = UserIniSettings.Instance;
            Assert.Equal(1024, settings.IngameScreenWidth.Value);
            Assert.Equal("", settings.PlatformHost.Value);
            Assert.Contains("SoundVolume=0.7", File.ReadAllText(settingsPath));
            Assert.True(2000 > settings.MaxScreenWidth);

            var saved = 0;
            settings.SettingsSaved += (sender, e) => saved++;
            settings.IngameScreenWidth.Value = 1280;
            settings.ReadyCheckStatus.Value = true;
            settings.PlatformHost.Value = "127.0.0.1:5000";
            ProgramConstants.GamePath = folder;
            settings.SaveSettings(true);
            Assert.Equal(1, saved);
            Assert.Equal(1280, new IniFile(Path.Combine(folder, UserIniSettings.GameSettingsIniName)).GetIntValue("Video", "ScreenWidth", 0));

            UserIniSettings.Initialize(Path.Combine(folder, "other.ini"));
            UserIniSettings.Initialize(settingsPath);
            Assert.NotSame(settings, UserIniSettings.Instance);
            Assert.Equal(1280, UserIniSettings.Instance.IngameScreenWidth.Value);
            Assert.True(UserIniSettings.Instance.ReadyCheckStatus.Value);
            Assert.Equal("127.0.0.1:5000", UserIniSettings.Instance.PlatformHost.Value);
            Assert.Equal(0.7, UserIniSettings.Instance.VoiceVolume.Value);
        }
    }
}
