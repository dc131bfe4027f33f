/*
 * Exposes the settings of ClientDefinitions.ini in the client's Resources folder through one
 * shared instance; every property looks its key up in the parsed file on each access and falls
 * back to an empty string.
 */
using ClientCore.FileUtils;

namespace ClientCore
{
    /// <summary>
    /// 客户端定义：读取 Resources/ClientDefinitions.ini（[Settings]、[Game]、[Hash] 三节）
    /// </summary>
    public class ClientConfiguration
    {
        public const string DefinitionsIniName = "ClientDefinitions.ini";

        /// <summary>
        /// Created when the class is first used, which is also the only time the file is read;
        /// later edits to the file are not seen.
        /// </summary>
        public static ClientConfiguration Instance { get; } = new ClientConfiguration();

        /// <summary>
        /// If the file does not exist, IniFile holds no sections and every property below returns
        /// an empty string.
        /// </summary>
        private readonly IniFile definitions = new IniFile(ProgramConstants.GetBaseResourcePath() + DefinitionsIniName);

        public string LocalGame => definitions.GetStringValue("Settings", "LocalGame", string.Empty);

        public string SettingsIniName => definitions.GetStringValue("Settings", "SettingsIniName", string.Empty);

        public string ExtensionsDll => definitions.GetStringValue("Game", "ExtensionsDll", string.Empty);

        public string Spawner2XDP => definitions.GetStringValue("Game", "Spawner2XDP", string.Empty);

        public string SpawnerXDP => definitions.GetStringValue("Game", "SpawnerXDP", string.Empty);

        public string PrivateKey => definitions.GetStringValue("Hash", "PrivateKey", string.Empty);

        public string GameClientHash => definitions.GetStringValue("Hash", "GameClientHash", string.Empty);

        public string PlatformHash => definitions.GetStringValue("Hash", "PlatformHash", string.Empty);

        /// <summary>
        /// 游戏启动器的文件名
        /// </summary>
        public string GetGameExecutableName()
        {
            return definitions.GetStringValue("Game", "Executable", string.Empty);
        }
    }
}
