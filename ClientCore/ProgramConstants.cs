/*
 * Process-wide static state shared by the rest of the client: the signed-in user, request headers,
 * room, matching and game flags. It also holds path helpers built by string concatenation from the
 * client folder and the game folder. The fields are plain mutable statics with no locking around
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ClientCore
{
    /// <summary>
    /// 运行时状态与客户端路径；路径以分隔符结尾，调用方直接拼接文件名
    /// </summary>
    public static class ProgramConstants
    {
        private static readonly char Sep = Path.DirectorySeparatorChar;

        public const int GAME_VERSION = 1;

        public static string PLAYERNAME = "";
        public static long UserId;
        public static string Avatar = "";
        public static string Token = "";
        /// <summary>
        /// Null means no extra headers; RestHttpHelper adds these to every request it sends.
        /// </summary>
        public static Dictionary<string, string> Headers;
        public static bool IsAnchor;
        public static string CustomField = "";
        public static string DeveiceId = "";

        public static bool BridgeSuccess;
        public static bool JoinGameChannelSuccess;
        /// <summary>
        /// GameProcessLogic sets this to true before launching the game and back to false when the
        /// process exits or fails to start.
        /// </summary>
        public static bool IsInGame;
        public static bool IsKickGame;
        public static bool QuickJoinJame;
        public static bool QuickJoinJameHavePas;
        public static bool RetryQuickJoinLimit;
        public static int FilterVersion;
        public static bool FilterHavePas;
        public static long JoinGameOutTime;
        public static MatchIngType LastMatchIngType;
        public static bool LastLadderStatus;
        public static string CreatedMatchingId;
        public static bool ReplayStatus;
        public static int WebsocketStatus;

        private static string gamePath = "";

        /// <summary>
        /// 游戏目录；赋值时补上结尾分隔符
        /// </summary>
        public static string GamePath
        {
            get => gamePath;
            // "D:\Game" becomes "D:\Game\" on Windows, while "/opt/game/" and "D:\Game\" are kept
            // as they are; null and empty are stored unchanged, so the path helpers then give
            // paths relative to the working directory.
            set => gamePath = string.IsNullOrEmpty(value) || value.EndsWith('/') || value.EndsWith('\\') ? value : value + Sep;
        }

        /// <summary>
        /// The folder the client itself runs from; every client path below is built from it, once,
        /// when the type is initialized.
        /// </summary>
        public static readonly string ClientPath = AppContext.BaseDirectory;
        /// <summary>
        /// 回放数据文件夹（回放开始前会被清空）
        /// </summary>
        public static readonly string ClientUserFilesPath = ClientPath + "UserFiles" + Sep;
        public static readonly string UserGameDataFilesPath = ClientPath + "GameData" + Sep;
        public static readonly string GameConfigDataFilesPath = ClientPath + "GameConfigData" + Sep;
        public const string GameFileCopy = "GameFileCopy";
        public const string AutoUpdateTool = "AutoUpdateTool.exe";
        public const string RepairTool = "RepairTool.exe";

        public static string GameGameFileCopy() => GamePath + GameFileCopy + Sep;

        public static string GameMapDownloadPath() => GamePath + "Maps" + Sep + "Custom" + Sep;

        /// <summary>
        /// 回放压缩包直接解压在游戏目录
        /// </summary>
        public static string GameReplayDownloadPath() => GamePath;

        /// <summary>
        /// Also the folder ClientConfiguration reads ClientDefinitions.ini from.
        /// </summary>
        public static string GetBaseResourcePath() => ClientPath + "Resources" + Sep;

        public static string GetGameFileResourcePath() => GetBaseResourcePath() + "GameFiles.zip";

        public static string GetGameAresFileResourcePath() => GetBaseResourcePath() + "AresFiles.zip";

        public static string GetGameToolPath() => GetBaseResourcePath() + "GameTool.zip";

        public static string GetUpdateToolZipPath() => GetBaseResourcePath() + "UpdateTool.zip";

        public static string GetGameOptionPath() => GetBaseResourcePath() + "GameOptions.ini";

        public static string GetWwwrootPath() => ClientPath + "wwwroot" + Sep;
    }
}
