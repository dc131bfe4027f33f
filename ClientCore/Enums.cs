/*
 * Shared enums and constants for messages between the main process and the pages, and for rooms,
 * matching, updates and game launch, plus one extension that turns any enum into an int. Most of
 * these values travel as numbers, so a member's position fixes its value.
 */
using System;

namespace ClientCore
{
    /// <summary>
    /// 主进程与页面之间的消息类型（JSON 中为序号，读取时也接受名称）
    /// </summary>
    public enum ChannelMsgType
    {
        /// <summary>
        /// Values count from 0 in declaration order (None = 0, LaunchLobby = 1, ...) and the pages
        /// use the numbers, so new members belong at the end; inserting one shifts every later
        /// value.
        /// </summary>
        None,
        LaunchLobby,
        ShowLobby,
        SizeLobby,
        CloseLobby,
        OperateWindow,
        WindowAction,
        WindowMaxStatus,
        OpenDefaultBrowser,
        ModifyUserInfo,
        LOADING_PROCESS,
        CreatRoom,
        JoinGame,
        QuickJoinGame,
        quickjoin_status,
        join_result,
        push_room,
        SavePlayer,
        UpdatePlayerList,
        UpdateGameOption,
        RoomChangeMap,
        SendChat,
        lobby_chat_message,
        LeaveRoom,
        StartGame,
        READY_CHECK,
        matching_result,
        DownloadFile,
        SendDownloadInfo,
        FindGamePath,
        GameReplay,
        CheckOrUpdate,
        UpdateInfo,
        UpdateNetworkInfo,
        ActiveStatusChange,
        DataTransmission,
        SendWebNotice
    }

    /// <summary>
    /// 页面提示类型；聊天消息类型也以此值发送
    /// </summary>
    public enum WebNoticeType
    {
        /// <summary>
        /// Numbering starts at 1, so SUCC is 2, ERROR 3, error 4, warning 5, ToastWarn 6 and
        /// NOT_READY 7; ERROR and error are distinct values.
        /// </summary>
        SUCCESS = 1,
        SUCC,
        ERROR,
        error,
        warning,
        ToastWarn,
        NOT_READY
    }

    /// <summary>
    /// 提示码：页面按此决定提示后的操作（打开设置、进行赛前准备）
    /// </summary>
    public static class ingoreType
    {
        public const int SETTING = 304;
        public const int PLAYGAME = 305;
        public const int PLAYGAMELOBBY = 306;
    }

    public enum RoomStatus
    {
        Open,
        Locked,
        Dissolution
    }

    /// <summary>
    /// 匹配类型：页面传来的编号原样交给平台（平台规则的 gameType）
    /// </summary>
    public enum MatchIngType
    {
        None,
        OneVsOne
    }

    public enum MatchIngOperateEnum
    {
        START,
        CANCEL,
        ACCEPT,
        DENIED
    }

    public enum MatchIngEvent
    {
        CreateMatch,
        Confirm,
        Success,
        TimeOut,
        OtherLeave,
        Kicked
    }

    /// <summary>
    /// 房间内的玩家变更：None 为普通的位置变更，其余为房主对 AI 或玩家的操作
    /// </summary>
    public enum HostOperation
    {
        None,
        AddAi,
        ChangeAi,
        RemoveAi,
        Kick
    }

    /// <summary>
    /// 游戏版本（TS、Ares，ALL 为全部）与加入房间的方式
    /// </summary>
    public enum PlayGameType
    {
        /// <summary>
        /// ALL is -1 and TS and AresPlay are 0 and 1; the join modes continue from there, so
        /// CreatGame is 2 and Test is 6, and game versions and join modes share one number range.
        /// </summary>
        ALL = -1,
        TS = 0,
        AresPlay = 1,
        CreatGame,
        Custom,
        Ladder,
        Matching,
        Test
    }

    public enum QueuedMessageType
    {
        SYSTEM_MESSAGE,
        ADMIN_MESSAGE,
        CHAT_MESSAGE_2
    }

    public enum OptionCommandType
    {
        JOIN,
        Join,
        PART,
        KICK,
        BAN,
        NOTICE,
        PRIVATE
    }

    public enum JoinSendType
    {
        SendFormParameter,
        GENERAL,
        CHAT_CHANNEL,
        QJoin,
        SilenceJoin
    }

    /// <summary>
    /// 平台返回的更新方式；DIRECT_UPDATE 即完整包更新，由宿主的更新器下载
    /// </summary>
    public enum UpdateTypeEnum
    {
        FullUpdate = 1,
        IncrementalUpdate = 2,
        FixedUpdate = 3,
        ForceUpdate = 4,
        /// <summary>
        /// An alias with the same value 1 as FullUpdate, so both names parse to the same value and
        /// compare equal.
        /// </summary>
        DIRECT_UPDATE = FullUpdate
    }

    public enum WindowStatus
    {
        Show,
        Hide,
        Min,
        Recover
    }

    /// <summary>
    /// 游戏窗口模式：WINDOWED 以 -WIN 启动游戏
    /// </summary>
    public enum GameWindowModeEnum
    {
        WIDESCREEN,
        FULLSCREEN,
        /// <summary>
        /// WINDOWED is 2, the number UserIniSettings.GameWindowMode holds and GameProcessLogic
        /// compares against; WIDESCREEN, the default there, is 0.
        /// </summary>
        WINDOWED
    }

    /// <summary>
    /// 游戏选项值的类型：平台给出的编号原样保留
    /// </summary>
    public enum ConifgValueType
    {
        /// <summary>
        /// Only 0 has a name; any other number cast to this type keeps its value, since C# enums
        /// accept values outside their named members.
        /// </summary>
        None
    }

    public enum CollectType
    {
        SUCCESS_RA2 = 1,
        FAILED_RA2,
        SUCCESS_ARES,
        FAILED_ARES,
        LOCALSETTED
    }

    public enum GameStartTypeEnum
    {
        RULES,
        ARES,
        PLAYBACK
    }

    /// <summary>
    /// 加入房间失败的原因，名称即返回给页面的文字
    /// </summary>
    public enum JoinErrorEnum
    {
        /// <summary>
        /// Values run from 0 to 10 in declaration order; renaming a member changes the text a page
        /// receives, not only the code.
        /// </summary>
        房间不存在或已解散,
        you_recently_tried_to_join_a_game,
        you_are_already_joining_a_game,
        joining_a_game_while_in_game,
        locked_game,
        player_count_exceeds_limit,
        incompatible,
        join_error_wrong_password,
        JOIN_IN_GAME_ROOM,
        CHANNEL_DENIED_INGAME,
        JOIN_GAME_ERROR
    }

    public enum QuickJoinStatus
    {
        /// <summary>
        /// Starts at 1, so SearchByPwdFailure is 2 and 0 has no name.
        /// </summary>
        Failure = 1,
        SearchByPwdFailure
    }

    public enum IpcChannel
    {
        ToMainSyncMessage,
        WebSyncFromElectron,
        WebSyncHeartbeat
    }

    public enum OSVersion
    {
        Unknown,
        Windows,
        Linux,
        MacOS,
        WebBrowser
    }

    public static class EnumExtensions
    {
        public static int ToInt(this Enum value)
        {
            // Convert.ToInt32 reads the boxed enum's underlying number, e.g. PlayGameType.ALL
            // gives -1; an enum whose underlying value lies outside the int range would throw
            // OverflowException.
            return Convert.ToInt32(value);
        }
    }
}
