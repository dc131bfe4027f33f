/*
 * Loads the user's client settings into one shared instance; each property is an IniSetting
 * created through Setting, which also records how to write it back. The constructor reads every
 * key and then writes the whole file once, so missing keys appear with their defaults.
 * SaveSettings writes all settings again and can copy screen size and volumes into the game's own
 * ini. It then raises SettingsSaved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ClientCore.FileUtils;

namespace ClientCore.Settings
{
    /// <summary>
    /// 用户设置：保存在客户端目录下的设置文件（名称来自客户端定义）的 [Settings] 节，缺少的键写入默认值
    /// </summary>
    public class UserIniSettings
    {
        private const string SECTION = "Settings";

        /// <summary>
        /// 游戏自己的设置文件，SaveSettings(true) 时写入分辨率与音量
        /// </summary>
        public const string GameSettingsIniName = "RA2MD.ini";

        /// <summary>
        /// Null until Initialize has run; callers such as GameProcessLogic use ?. and then apply no
        /// settings.
        /// </summary>
        public static UserIniSettings Instance { get; private set; }

        /// <summary>
        /// 首次调用或设置文件变化时读取设置文件，否则沿用当前实例
        /// </summary>
        public static void Initialize(string iniName)
        {
            var path = Path.Combine(ProgramConstants.ClientPath, iniName);
            // Calling again with the same path keeps the existing instance and its unsaved values;
            // a different path replaces the instance with one read from the new file.
            if (Instance == null || Instance.iniPath != path)
            {
                Instance = new UserIniSettings(path);
            }
        }

        private readonly string iniPath;
        private readonly IniFile iniFile;
        /// <summary>
        /// One closure per setting, added by Setting in constructor order; WriteSettings runs them
        /// all, so each setting is written back whether it changed or not.
        /// </summary>
        private readonly List<Action> writers = new List<Action>();

        public event EventHandler SettingsSaved;

        private UserIniSettings(string iniPath)
        {
            this.iniPath = iniPath;
            iniFile = new IniFile(iniPath);
            GamePath = Setting("GamePath", string.Empty);
            UserId = Setting("UserId", string.Empty);
            PlatformVersion = Setting("PlatformVersion", string.Empty);
            PlatformHost = Setting("PlatformHost", string.Empty);
            LastUseMap = Setting("LastUseMap", string.Empty);
            ReadyCheckStatus = Setting("ReadyCheckStatus", false);
            AresReadyCheckStatus = Setting("AresReadyCheckStatus", false);
            IngameScreenWidth = Setting("IngameScreenWidth", 1024);
            IngameScreenHeight = Setting("IngameScreenHeight", 768);
            MaxScreenWidth = Setting("MaxScreenWidth", 1920);
            MaxScreenHeight = Setting("MaxScreenHeight", 1080);
            // Stored as the enum's number, 0 for WIDESCREEN; GameProcessLogic adds -WIN when the
            // value is 2.
            GameWindowMode = Setting("GameWindowMode", (int)GameWindowModeEnum.WIDESCREEN);
            SkipScoreScreen = Setting("SkipScoreScreen", false);
            // Defaults to true, so unless the file says otherwise the game is pinned to the first
            // CPU on Windows and Linux.
            SingleCpu = Setting("SingleCpu", true);
            ClicktorOpen = Setting("ClicktorOpen", false);
            ClicktorConfig = Setting("ClicktorConfig", string.Empty);
            SoundVolume = Setting("SoundVolume", 0.7);
            VoiceVolume = Setting("VoiceVolume", 0.7);
            ScoreVolume = Setting("ScoreVolume", 0.7);
            SSLConnect = Setting("SSLConnect", false);
            SSLType = Setting("SSLType", 0);
            // Writing here creates the file if it is missing and fills in absent keys; comments in
            // the file are lost because IniFile does not keep them.
            WriteSettings();
        }

        /// <summary>
        /// All settings go in [Settings]; the closure captures the setting object, so whatever its
        /// Value is at save time gets written.
        /// </summary>
        private IniSetting<T> Setting<T>(string key, T defaultValue)
        {
            var setting = new IniSetting<T>(iniFile, SECTION, key, defaultValue);
            writers.Add(() => setting.Write(iniFile));
            return setting;
        }

        public IniSetting<string> GamePath { get; }
        public IniSetting<string> UserId { get; }
        public IniSetting<string> PlatformVersion { get; }
        /// <summary>
        /// 平台地址 host:port；非空时客户端的所有平台地址都指向它
        /// </summary>
        public IniSetting<string> PlatformHost { get; }
        public IniSetting<string> LastUseMap { get; }
        public IniSetting<bool> ReadyCheckStatus { get; }
        public IniSetting<bool> AresReadyCheckStatus { get; }
        public IniSetting<int> IngameScreenWidth { get; }
        public IniSetting<int> IngameScreenHeight { get; }
        public IniSetting<int> MaxScreenWidth { get; }
        public IniSetting<int> MaxScreenHeight { get; }
        public IniSetting<int> GameWindowMode { get; }
        public IniSetting<bool> SkipScoreScreen { get; }
        public IniSetting<bool> SingleCpu { get; }
        public IniSetting<bool> ClicktorOpen { get; }
        public IniSetting<string> ClicktorConfig { get; }
        public IniSetting<double> SoundVolume { get; }
        public IniSetting<double> VoiceVolume { get; }
        public IniSetting<double> ScoreVolume { get; }
        public IniSetting<bool> SSLConnect { get; }
        public IniSetting<int> SSLType { get; }

        /// <summary>
        /// 是否关注该游戏（[Channels] 节中以游戏标识为键）
        /// </summary>
        public bool IsGameFollowed(string gameName)
        {
            // Reads the in-memory [Channels] section: "1", "true" or "yes" count as followed,
            // while a missing key or any other text counts as not followed.
            return iniFile.GetBooleanValue("Channels", gameName, false);
        }

        private void WriteSettings()
        {
            // The lock on iniFile keeps two saves from interleaving their updates to the shared
            // map and the file write.
            lock (iniFile)
            {
                writers.ForEach(write => write());
                iniFile.WriteIniFile();
            }
        }

        /// <summary>
        /// 写入设置文件；writeGameSettings 为 true 时同时把分辨率与音量写入游戏目录的 RA2MD.ini
        /// </summary>
        public void SaveSettings(bool writeGameSettings = false)
        {
            WriteSettings();
            if (writeGameSettings && !string.IsNullOrEmpty(ProgramConstants.GamePath))
            {
                // The game's ini is loaded first, so keys other than the five set below are kept
                // when it is rewritten.
                var gameIni = new IniFile(ProgramConstants.GamePath + GameSettingsIniName);
                gameIni.SetIntValue("Video", "ScreenWidth", IngameScreenWidth.Value);
                gameIni.SetIntValue("Video", "ScreenHeight", IngameScreenHeight.Value);
                // The invariant culture keeps a decimal point, so 0.7 is written as "0.7" under
                // any system locale.
                gameIni.SetStringValue("Audio", "SoundVolume", SoundVolume.Value.ToString(CultureInfo.InvariantCulture));
                gameIni.SetStringValue("Audio", "VoiceVolume", VoiceVolume.Value.ToString(CultureInfo.InvariantCulture));
                gameIni.SetStringValue("Audio", "ScoreVolume", ScoreVolume.Value.ToString(CultureInfo.InvariantCulture));
                gameIni.WriteIniFile();
            }
            // Raised after both writes; if either write throws, the exception reaches the caller
            // and the event does not fire.
            SettingsSaved?.Invoke(this, EventArgs.Empty);
        }
    }
}
