/*
 * Defines the JSON shapes passed between the client and its web side, mapped to wire names through
 * Newtonsoft attributes, plus one internal struct for startup flags. Inheritance flattens shared
 * fields into a single JSON object: JoinGameInfo and MatchIngOperateInfo carry every OptionInfo
 * window field, GameRoomInfo carries the RoomMapInfo map fields, and both login shapes share the
 * LoginInfoBase account fields. Incoming channel messages keep their payload as a parsed JObject,
 * while outgoing ones carry it as a string, so that payload must be serialized before the outer
 * message. The download and update types mix public fields with properties, and Newtonsoft writes
 * both.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CncElectron
{
    /// <summary>
    /// 打开窗口选项 
    /// </summary>
    public class OptionInfo
    {
        /// <summary>
        /// Carries the window value as free text; nothing in this type limits what it may hold.
        /// </summary>
        [JsonProperty(PropertyName = "window")] 
        public string Window { get; set; }
        
        /// <summary>
        /// 窗口打开大小
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public string Size { get; set; }
        /// <summary>
        /// 窗口高度
        /// </summary>
        [JsonProperty(PropertyName = "height")]
        public int Height { get; set; }
        /// <summary>
        /// 窗口宽度
        /// </summary>
        [JsonProperty(PropertyName = "width")]  
        public int Width { get; set; }
        /// <summary>
        /// 最小化窗口高度
        /// </summary>
        [JsonProperty("miniHeight")]
        public int MiniHeight { get; set; }
        /// <summary>
        /// 最小化窗口宽度
        /// </summary>
        [JsonProperty(PropertyName = "miniWidth")]
        public int MiniWidth { get; set; }
        /// <summary>
        /// 是否是居中大小
        /// </summary>
        [JsonProperty(PropertyName = "isCenter")]
        public bool IsCenter { get; set; }
        /// <summary>
        /// 链接地址
        /// </summary>
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }
        /// <summary>
        /// 窗口置顶
        /// </summary>
        [JsonProperty("alwaysOnTop")]
        public bool AlwaysOnTop { get; set; }
    }

    /// <summary>
    /// 通道消息
    /// </summary>
    public class ChannelMsg
    {
        /// <summary>
        /// 消息类型
        /// </summary>
        [JsonProperty(PropertyName = "msgType")]
        public ClientCore.ChannelMsgType MsgType { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        [JsonProperty(PropertyName = "jsonInfo")]
        public JObject JsonInfo { get; set; }
    }
    
    /// <summary>
    /// Serializes as one flat object that holds the OptionInfo window fields next to the room
    /// fields. The room number is an int here, while GameRoomInfo carries roomNo as a string, so
    /// values passed between the two need converting.
    /// </summary>
    public class JoinGameInfo:OptionInfo
    {
        /// <summary>
        /// 房间id
        /// </summary>
        [JsonProperty(PropertyName = "gameRoomNo")]
        public int GameRoomNo { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
        /// <summary>
        /// 房间版本
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }
        /// <summary>
        /// 地图校验码
        /// </summary>
        [JsonProperty("mapSha1")]
        public string Mapsha1 { get; set; }
    }
    
    /// <summary>
    /// Differs from LoginSuccessInfo only in headers: here it is a single string, there a map from
    /// name to value, so the same JSON key is read in two shapes.
    /// </summary>
    public class LoginInfo : LoginInfoBase
    {
        /// <summary>
        /// Kept as raw text; this type does not parse any structure inside it.
        /// </summary>
        [JsonProperty("headers")]
        public string Headers { get; set; }
    }
    
    /// <summary>
    /// Account fields shared by both login shapes; the subclasses add only headers.
    /// </summary>
    public class LoginInfoBase
    {
        [JsonProperty(PropertyName = "nickName")]
        public string NickName { get; set; }
        /// <summary>
        /// 账户账号
        /// </summary>
        [JsonProperty(PropertyName = "userName")]
        public string UserName { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        [JsonProperty(PropertyName = "avatar")]
        public string Avatar { get; set; }
        /// <summary>
        /// 账户id
        /// </summary>
        [JsonProperty(PropertyName = "userId")]
        public long UserId { get; set; }
        /// <summary>
        /// 账户令牌
        /// </summary>
        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }
        /// <summary>
        /// 是否是主播
        /// </summary>
        [JsonProperty("isAnchor")]
        public bool IsAnchor { get; set; }

        /// <summary>
        /// A free-form string passed through unchanged; its format is not fixed here.
        /// </summary>
        [JsonProperty("customField")]
        public string CustomField { get; set; }
    }
    
    /// <summary>
    /// Headers bind to a dictionary, so a JSON object with string values is expected under that
    /// key, not the plain string that LoginInfo takes.
    /// </summary>
    public class LoginSuccessInfo : LoginInfoBase
    {
        /// <summary>
        /// Each entry maps a header name to its value; a missing key leaves the dictionary null.
        /// </summary>
        [JsonProperty("headers")]
        public Dictionary<string,string> Headers { get; set; }
    }
    
    /// <summary>
    /// Adds hostOperation to the fields that PlayerInfo already serializes, all in the same JSON
    /// object.
    /// </summary>
    public class SavePlayerInfo: CncElectron.Domain.Multiplayer.PlayerInfo
    {
        /// <summary>
        /// 主持人操作
        /// </summary>
        [JsonProperty(PropertyName = "hostOperation")]
        public ClientCore.HostOperation HostOperation { get; set; }
    }

    /// <summary>
    /// NoticeType is a plain int rather than an enum, so any integer passes through unchecked; only
    /// the values listed in its comment are named.
    /// </summary>
    public class SendChatMessage
    {
        /// <summary>
        /// 消息
        /// </summary>
        [JsonProperty("msg")]
        public string Message { get; set; }
        /// <summary>
        /// 通知类型
        /// Chat = 0,聊天
        ///ChatTeam = 1,组队通知
        ///ChatSystem = 2,系统通知
        /// </summary>
        [JsonProperty("noticeType")]
        public int NoticeType { get; set; }
    }
    
    /// <summary>
    /// Map change payload that repeats mapName, mapSha1, imageUrl and label under the same wire
    /// names as RoomMapInfo, so the two share JSON keys but not a type.
    /// </summary>
    public class RoomChangeMap
    {
        /// <summary>
        /// map名称
        /// </summary>
        [JsonProperty("mapName")]
        public string MapName { get; set; }
        /// <summary>
        /// map内容校验
        /// </summary>
        [JsonProperty("mapSha1")]
        public string MapSha1 { get; set; }
        /// <summary>
        /// 模式
        /// </summary>
        [JsonProperty("mapGameMode")]
        public string MapGameMode { get; set; }
        /// <summary>
        /// 地图图片地址
        /// </summary>
        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }
        /// <summary>
        /// 3v3 1v1等
        /// </summary>
        [JsonProperty("label")]
        public string Label { get; set; }
    }
    
    /// <summary>
    /// Its own keys are written in lowercase (operatetype, gametype, ladder) rather than the
    /// camelCase used elsewhere, and they sit beside the OptionInfo window fields in one object.
    /// </summary>
    public class MatchIngOperateInfo:OptionInfo
    {
        /// <summary>
        /// 匹配操作类型：开始匹配，结束匹配
        /// </summary>
        [JsonProperty("operatetype")]
        public ClientCore.MatchIngOperateEnum OperateType { get; set; }
        /// <summary>
        /// 匹配类型：游戏类型，房主模式
        /// </summary>
        [JsonProperty("gametype")]
        public ClientCore.MatchIngType GameType { get; set; }
        /// <summary>
        /// 是否是排位
        /// </summary>
        [JsonProperty("ladder")]
        public bool Ladder { get; set; }
    }
    
    
    /// <summary>
    /// 是否启动游戏
    /// </summary>
    public class StartGame
    {
        /// <summary>
        /// 状态 true:启动游戏 false:取消游戏
        /// </summary>
        [JsonProperty("status")]
        public bool Status { get; set; } = true;
    }

    /// <summary>
    /// 是否启动查找对战
    /// </summary>
    public class StartFind
    {
        /// <summary>
        /// 状态 true:启动游戏 false:取消游戏
        /// </summary>
        [JsonProperty("status")]
        public bool Status { get; set; } = true;
    }
    
    /// <summary>
    /// Identifies a replay by its file name only.
    /// </summary>
    public class GameReplayInfo
    {
        /// <summary>
        /// 文件名字
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Room state together with its map: the RoomMapInfo fields appear at the same level as the
    /// room fields. Mode starts as an empty string rather than null, so a new object writes "" for
    /// mode, while Players and GameOption stay null unless they are set or present in the JSON.
    /// </summary>
    public class GameRoomInfo : RoomMapInfo 
    {
        /// <summary>
        /// 房间id
        /// </summary>
        [JsonProperty(PropertyName = "roomNo")]
        public string RoomNo { get; set; }
        
        /// <summary>
        /// 房间内计数
        /// </summary>
        [JsonProperty("roomNum")]
        public int RoomNum { get; set; }
        /// <summary>
        /// 房间名称
        /// </summary>
        [JsonProperty(PropertyName = "roomName")]
        public string RoomName { get; set; }
        /// <summary>
        /// 游戏版本
        /// </summary>
        [JsonProperty(PropertyName = "gameVersion")]
        public int GameVersion { get; set; }
        /// <summary>
        /// 金币大小
        /// </summary>
        [JsonProperty(PropertyName = "money")]
        public string Money { get; set; }
        /// <summary>
        /// 房间模式
        /// </summary>
        [JsonProperty(PropertyName = "mode")]
        public string Mode { get; set; } = "";
        
        /// <summary>
        /// 是否是工具箱
        /// </summary>
        [JsonProperty(PropertyName = "isToolbox")]
        public bool IsToolbox{ get; set; }
        /// <summary>
        /// 总用户人数
        /// </summary>
        [JsonProperty(PropertyName = "userNum")]
        public int UserNum{ get; set; }
        /// <summary>
        /// 房间密码
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string Password{ get; set; }
        /// <summary>
        /// 房间状态
        /// </summary>
        [JsonProperty(PropertyName = "roomStatus")]
        public ClientCore.RoomStatus RoomStatus{ get; set; }

        /// <summary>
        /// 是否有密码
        /// </summary>
        [JsonProperty(PropertyName = "isHavePas")]
        public bool IsHavePas { get; set; }
        /// <summary>
        /// 最大人数
        /// </summary>
        [JsonProperty(PropertyName = "maxPlayers")]
        public int MaxPlayers { get; set; }
        /// <summary>
        /// 房间倒计时演时间
        /// </summary>
        [JsonProperty("countdownTime")]
        public int CountdownTime { get; set; }
        /// <summary>
        /// 状态变化剩余时间
        /// </summary>
        [JsonProperty("lockTime")]
        public int LockTime { get; set; }
        /// <summary>
        /// 频道名称 LocBase/
        /// </summary>
        [JsonProperty("channelName")]
        public string ChannelName { get; set; }
        /// <summary>
        /// 房间活动状态时间
        /// </summary>
        [JsonProperty("activeTime")]
        public int ActiveTime { get; set; }
        /// <summary>
        /// 是否是排位
        /// </summary>
        [JsonProperty("isLadder")]
        public bool IsLadder { get; set; }
        /// <summary>
        /// 玩家列表
        /// </summary>
        [JsonProperty(PropertyName = "players")]
        public List<CncElectron.Domain.Multiplayer.PlayerInfo> Players { get; set; }
        /// <summary>
        /// 设置选项列表
        /// </summary>
        [JsonProperty(PropertyName = "gameOption")]
        public List<CncElectron.Entities.GameOptionInfo> GameOption { get; set; }
    }

    /// <summary>
    /// Carries only the player list, with the same element type as GameRoomInfo.Players, for
    /// messages that change the players without sending the rest of the room.
    /// </summary>
    public class RoomPlayers
    {
        /// <summary>
        /// 玩家列表
        /// </summary>
        [JsonProperty(PropertyName = "players")]
        public List<CncElectron.Domain.Multiplayer.PlayerInfo> Players { get; set; }
    }
    
    /// <summary>
    /// MapPreviewBase64 carries the preview image as Base64 text inside the JSON, while imageUrl
    /// points to an image, and StartingLocations lists map points as NewPointInfo.
    /// </summary>
    public class RoomMapInfo
    {
        /// <summary>
        /// 地图下载地址
        /// </summary>
        [JsonProperty(PropertyName = "mapUrl")]
        public string MapUrl { get; set; }
        /// <summary>
        /// 地图图片
        /// </summary>
        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }
        /// <summary>
        /// 地图校验码
        /// </summary>
        [JsonProperty(PropertyName = "mapSha1")]
        public string MapSha1 { get; set; }
        /// <summary>
        /// 地图名称
        /// </summary>
        [JsonProperty(PropertyName = "mapName")]
        public string MapName { get; set; }
        /// <summary>
        /// 地图预览图
        /// </summary>
        [JsonProperty(PropertyName = "mapPreviewBase64")]
        public string MapPreviewBase64 { get; set; }
        /// <summary>
        /// 地图类型
        /// </summary>
        [JsonProperty(PropertyName = "mapType")]
        public string MapType { get; set; }
        /// <summary>
        /// 地图最大玩家数 3 ,4 ,5 等
        /// </summary>
        [JsonProperty(PropertyName = "mapMaxPlayers")]
        public int MapMaxPlayers { get; set; }
        /// <summary>
        /// 3v3 1v1等
        /// </summary>
        [JsonProperty("label")]
        public string Label { get; set; }
        /// <summary>
        /// 地图坐标
        /// </summary>
        [JsonProperty("startingLocations")]
        public List<NewPointInfo> StartingLocations { get; set; }
    }

    /// <summary>
    /// Outgoing counterpart of ChannelMsg with the same keys, but jsonInfo is a string, so the
    /// inner payload is written as an escaped JSON string rather than a nested object.
    /// </summary>
    public class SendChannelMsg
    {
        /// <summary>
        /// 消息类型
        /// </summary>
        [JsonProperty(PropertyName = "msgType")]
        public ClientCore.ChannelMsgType MsgType { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        [JsonProperty(PropertyName = "jsonInfo")]
        public string JsonInfo { get; set; }
    }
    
    /// <summary>
    /// 与web消息提示信息
    /// </summary>
    public class WebNotice
    {
        /// <summary>
        /// 消息
        /// </summary>
        [JsonProperty(PropertyName = "msg")]
        public string Msg { get; set; }
        /// <summary>
        /// 消息类型
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public ClientCore.WebNoticeType Type { get; set; }
        /// <summary>
        /// 是否是自动的类型
        /// </summary>
        [JsonProperty(PropertyName="isAuto")]
        public bool IsAuto { get; set; }
        
        /// <summary>
        /// Numeric code sent alongside the notice type; its values are not defined here, and a new
        /// object sends 0.
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }
    }

    /// <summary>
    /// 坐标转换信息
    /// </summary>
    public class NewPointInfo
    {
        /// <summary>
        /// Doubles, so fractional coordinates survive the round trip unchanged.
        /// </summary>
        [JsonProperty("x")]
        public double X { get; set; }
        [JsonProperty("y")]
        public double Y { get; set; }
    }

    /// <summary>
    /// 接收下载信息
    /// </summary>
    public class ReceiveDownLoadInfo
    {
        /// <summary>
        /// 标识
        /// </summary>
        [JsonProperty(PropertyName = "sign")]
        public string Sign { get; set; }
        /// <summary>
        /// 保存文件夹名称
        /// </summary>
        [JsonProperty(PropertyName = "saveDir")]
        public string SaveDir { get; set; }
        /// <summary>
        /// 下载链接
        /// </summary>
        [JsonProperty(PropertyName = "downLoadPath")]
        public string DownLoadPath { get; set; }
        /// <summary>
        /// 大版本号
        /// </summary>
        [JsonProperty("date")]
        public string Date { get; set; }
        /// <summary>
        /// 是否取消
        /// </summary>
        [JsonProperty("isCancel")]
        public bool IsCancel { get; set; }
        /// <summary>
        /// 是否是下载主程序
        /// </summary>
        [JsonProperty("isMain")]
        public bool IsMain { get; set; }
    }

    /// <summary>
    /// web端接收下载进度信息
    /// </summary>
    public class ToWebDownLoadInfo
    {
        /// <summary>
        /// 标识，如果为-web-ra2下载 ，插件的则为plgins
        /// </summary>
        [JsonProperty(PropertyName = "sign")] public string Sign { get; set; }

        /// <summary>
        /// 保存路径
        /// </summary>
        [JsonProperty("savePath")]
        public string SavePath { get; set; }

        /// <summary>
        /// 速度
        /// </summary>
        [JsonProperty("speed")]
        public string Speed { get; set; }
        /// <summary>
        /// 剩余时间
        /// </summary>
        [JsonProperty("timeLeft")]
        public string TimeLeft { get; set; }
        
        /// <summary>
        /// 总数
        /// </summary>
        [JsonProperty(PropertyName = "total")]
        public int Total;

        /// <summary>
        /// 当前下载数量
        /// </summary>
        [JsonProperty(PropertyName = "nowReceiveNum")]
        public int NowReceiveNum;
        
        /// <summary>
        /// 当前下载进度
        /// </summary>
        [JsonProperty(PropertyName = "nowPercentage")]
        public string NowPercentage;
        
        /// <summary>
        /// 下载速度
        /// </summary>
        [JsonProperty(PropertyName = "downLoadSpeed")]
        public string DownLoadSpeed;
    }

    /// <summary>
    /// 更新信息
    /// </summary>
    public class ToWebUpdateInfo
    {
        /// <summary>
        /// 大版本号
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public string Version;

        /// <summary>
        /// 更新日志
        /// </summary>
        [JsonProperty(PropertyName = "note")]
        public string Note;

        /// <summary>
        /// Status is a bare int whose values are not defined here; a new object sends 0.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public int Status;
    }
    
    /// <summary>
    /// Startup flags held by the process and never part of the JSON; the get-only properties fix
    /// every value at construction, and default(StartupParams) gives false flags and a null list.
    /// </summary>
    internal struct StartupParams
    {
        public bool NoAudio { get; }

        /// <summary>
        /// 是否并发登录
        /// </summary>
        public bool MultipleInstanceMode { get; }
        
        /// <summary>
        /// The constructor stores the caller's list reference, so later changes to that list show
        /// through this property.
        /// </summary>
        public System.Collections.Generic.List<string> UnknownStartupParams { get; }

        public StartupParams(bool noAudio, bool multipleInstanceMode,
            System.Collections.Generic.List<string> unknownParams) {
            NoAudio = noAudio;
            MultipleInstanceMode = multipleInstanceMode;
            UnknownStartupParams = unknownParams;
        }
    }
}
