/*
 * Wraps the game server's HTTP routes as static methods that the rest of the client calls
 * directly. Each method joins a base address from Config.Initialize() to a fixed route, packs its
 * arguments into an anonymous object, a pre-serialized JSON string or a list of UploadFile parts,
 * and passes them to a new RestHttpHelper typed with the expected ApiResponse payload. Most routes
 * sit under gatewayAdress, but the time-series upload uses api and the tunnel calls use tunnelUrl.
 * Several requests take fields from ProgramConstants instead of parameters, so those values must
 * be set before the call. Only UploadGameData and UploadGameConfig catch exceptions; every other
 * method returns or throws whatever the helper does.
 */
using CncElectron.Entities;
using CncElectron.Entities.Response;
using ClientCore;
using ClientCore.Http;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace CncElectron.Domain.Component
{
    /// <summary>
    /// Stateless holder of static request methods; a fresh RestHttpHelper is built for every call,
    /// so nothing is shared between requests except what Config and ProgramConstants hold.
    /// </summary>
    public class GameApiComponent
    {
        #region 游戏数据上传
        /// <summary>
        /// Sends the two match files as one multipart request; the null argument means no extra
        /// form fields go with the files, only the parts named in each UploadFile.
        /// </summary>
        private static ApiResponse<UploadResultDTO> UploadFileToserver(List<UploadFile> fils)
        {
            // No try/catch here, so a failure inside PostFile reaches UploadGameData, which logs
            // it.
            var response = new RestHttpHelper<ApiResponse<UploadResultDTO>>().PostFile(Config.Initialize().gatewayAdress + "battlecenter/redwar/match/v1/upload-dmp", fils, null, false);
            return response;
        }

        /// <summary>
        /// Entry point used by GameDataComponent's background uploader for match statistics; the
        /// caller counts the upload as done only when Success is set and Data.Status is true,
        /// otherwise it re-queues the directory.
        /// </summary>
        public static ApiResponse<UploadResultDTO> UploadGameData(string gameDataPath, string playerDataPath)
        {
            try
            {
                // The order of the parts does not matter to the code here; the server tells them
                // apart by the Parameter names "datafile" and "matchFile".
                var fils = new List<UploadFile>();
                var gameDataFile = new UploadFile
                {
                    Parameter = "datafile",
                    FilePath = gameDataPath
                };
                fils.Add(gameDataFile);
                var playerDataFile = new UploadFile
                {
                    Parameter = "matchFile",
                    FilePath = playerDataPath
                };
                fils.Add(playerDataFile);
                var result = UploadFileToserver(fils);
                // The whole response is logged as JSON so a failed upload can be checked against
                // what the server returned.
                LoggerHelp.Debug("上传返回：" + JsonConvert.SerializeObject(result));
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading the files or from the request, ends up
                // here and is logged with its stack trace.
                LoggerHelp.Error($"上传返回异常：{ex}");
            }
            // Returned only after an exception, so callers always get an object back rather than
            // null; whether it reads as a failure depends on ApiResponse's defaults.
            return new ApiResponse<UploadResultDTO>();
        }
        #endregion

        #region 时序数据上传
        /// <summary>
        /// Uses the api base address rather than gatewayAdress, and a route without the
        /// battlecenter prefix; userId and gameId travel as form fields beside the single file.
        /// </summary>
        public static ApiResponse<object> UploadTimeSeriesDataToserver(UploadFile fil, long userId, string gameId)
        {
            var response = new RestHttpHelper<ApiResponse<object>>().PostFile(Config.Initialize().api + "redwar/v1/upload-time-dmp", new List<UploadFile> { fil }, new
            {
                userId,
                gameId
            }, false);
            return response;
        }
        #endregion

        #region 自动匹配
        /// <summary>
        /// Player name and avatar are read from ProgramConstants at call time, so they must already
        /// hold the signed-in player's values; type and ladder are passed through unchanged.
        /// </summary>
        public static ApiResponse<object> StartMatching(int type, bool ladder)
        {
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/matching/v1/start-match", new
            {
                type,
                playerName = ProgramConstants.PLAYERNAME,
                avatar = ProgramConstants.Avatar,
                ladder
            }, false);
            return response;
        }

        /// <summary>
        /// Sends an empty anonymous object, so the request carries no query values; the server has
        /// to know the player from the session the helper sends.
        /// </summary>
        public static ApiResponse<object> CancelMatching()
        {
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/matching/v1/cancel-match", new { }, false);
            return response;
        }

        /// <summary>
        /// 接受创建的匹配
        /// </summary>
        /// <param name="isConfirm"></param>
        /// <returns></returns>
        public static ApiResponse<object> ConfirmCreatedMatching(bool isConfirm)
        {
            // The match id is not a parameter but ProgramConstants.CreatedMatchingId, so it must
            // be set before this call; the bool becomes 1 or 0 through Convert.ToInt32, e.g. true
            // sends isConfirm=1.
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/matching/v1/confirm-match", new { matchId = ProgramConstants.CreatedMatchingId, isConfirm = Convert.ToInt32(isConfirm) }, false);
            return response;
        }

        /// <summary>
        /// 获取游戏规则
        /// </summary>
        /// <param name="pars"></param>
        /// <returns></returns>
        public static ApiResponse<GameRuleDTO> GetGameRule(object pars)
        {
            // pars is handed to the helper as it is, so its public members become the request's
            // query values.
            var response = new RestHttpHelper<ApiResponse<GameRuleDTO>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/matching/v1/game-rule", pars, false);
            return response;
        }
        #endregion

        #region 地图相关
        /// <summary>
        /// Names of the request headers that GetMapList copies from the incoming request; all six
        /// are distinct, so GetAddHeader never adds a key twice.
        /// </summary>
        private static readonly List<string> NEED_ADD_HEADE = new List<string>() { "device_id", "device", "platform", "language", "access_token", "app_version_code" };
        /// <summary>
        /// 获取地图列表
        /// </summary>
        /// <returns></returns>
        public static ApiResponse<MapListDTO> GetMapList(int pageNum, int pageSize, int category, string model, string key, string label, string sort, bool asc, int playerNum, int hot, int newest, int isPrivate, IHeaderDictionary headers)
        {
            // The only call here that passes true as the helper's flag and an extra header set;
            // the twelve filter and paging values go as query fields with their own names.
            var response = new RestHttpHelper<ApiResponse<MapListDTO>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/map/v1/list", new { pageNum, pageSize, category, model, key, label, sort, asc, playerNum, hot, newest, isPrivate }, true, GetAddHeader(headers));
            return response;
        }

        /// <summary>
        /// Builds the extra header set from an ASP.NET Core header collection, keeping only the
        /// listed names that have a value.
        /// </summary>
        private static Dictionary<string, string> GetAddHeader(IHeaderDictionary headers)
        {
            var addHeaders = new Dictionary<string, string>();
            foreach (var headerName in NEED_ADD_HEADE)
            {
                // Indexing IHeaderDictionary with a missing name gives an empty StringValues
                // rather than throwing, and that converts to null for the check below.
                var value = headers[headerName];
                if (!string.IsNullOrEmpty(value))
                {
                    // ToString on StringValues joins several values with commas, so a header sent
                    // twice is forwarded as one comma-separated value.
                    addHeaders.Add(headerName, value.ToString());
                }
            }
            return addHeaders;
        }

        /// <summary>
        /// 获取地图信息
        /// </summary>
        /// <param name="mapSha1"></param>
        /// <returns></returns>
        public static ApiResponse<UseMapInfo> GetMapBySha1(string mapSha1)
        {
            // Looks up one map by its SHA-1 string; the result is typed as UseMapInfo rather than
            // an entry of MapListDTO.
            var response = new RestHttpHelper<ApiResponse<UseMapInfo>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/map/v1/get-map", new { mapSha1 }, false);
            return response;
        }

        /// <summary>
        /// 上报地图
        /// </summary>
        /// <param name="mapId"></param>
        /// <param name="reasonId"></param>
        /// <returns></returns>
        public static ApiResponse<object> ReportMapInfo(long mapId, int reasonId)
        {
            // Both ids are sent as query values on a GET request.
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/map/v1/report-map", new { mapId, reasonId }, false);
            return response;
        }

        /// <summary>
        /// 上传地图
        /// </summary>
        /// <param name="mapIniFiles"></param>
        /// <param name="name"></param>
        /// <param name="authorName"></param>
        /// <param name="version"></param>
        /// <param name="description"></param>
        /// <param name="mapId"></param>
        /// <param name="configStatus"></param>
        /// <param name="isPrivate"></param>
        /// <param name="gameVersion"></param>
        /// <returns></returns>
        public static ApiResponse<object> UploadMap(List<UploadFile> mapIniFiles, string name, string authorName, string version, string description, long mapId, int configStatus, int isPrivate, int gameVersion, string preset)
        {

            // Sends the map files together with all metadata as form fields in one multipart
            // request; preset is passed on as a string.
            var response = new RestHttpHelper<ApiResponse<object>>().PostFile(Config.Initialize().gatewayAdress + "battlecenter/redwar/map/v1/upload-map", mapIniFiles, new { name, authorName, version, description, mapId, configStatus, isPrivate, gameVersion, preset }, false);
            return response;
        }

        /// <summary>
        /// 作者获取地图
        /// </summary>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <param name="status"></param>
        /// <param name="isPrivate"></param>
        /// <returns></returns>
        public static ApiResponse<object> AuthorGetMap(int page, int limit, int status, int isPrivate)
        {
            // The result is typed as object, so the caller must convert the data itself.
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/map/v1/map-author-center", new { page, limit, status, isPrivate }, false);
            return response;
        }
        /// <summary>
        /// 申请为作者
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="qq"></param>
        /// <returns></returns>
        public static ApiResponse<object> ApplyToAuthor(string reason, string qq)
        {
            // The player name again comes from ProgramConstants.PLAYERNAME, not from a parameter.
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/user/v1/apply-author", new { reason, playerName = ProgramConstants.PLAYERNAME, qq }, false);
            return response;
        }
        /// <summary>
        /// 获取预设
        /// </summary>
        /// <param name="mapSha1"></param>
        /// <returns></returns>
        public static ApiResponse<List<GameOptionInfo>> GetMapPreset(string mapSha1)
        {
            // Returns the map's presets already deserialized as a list of GameOptionInfo.
            var response = new RestHttpHelper<ApiResponse<List<GameOptionInfo>>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/map/v1/preset", new { mapSha1 }, false);
            return response;
        }
        #endregion

        #region 游戏房间
        /// <summary>
        /// 获取房间配置
        /// </summary>
        /// <returns></returns>
        public static ApiResponse<GameRoomConfigDTO> GetGameRoomConfig()
        {
            // Sends no query values; the room settings come back typed as GameRoomConfigDTO.
            var response = new RestHttpHelper<ApiResponse<GameRoomConfigDTO>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/room-config", new { }, false);
            return response;
        }

        /// <summary>
        /// 保存房间
        /// </summary>
        /// <param name="gameRoomInfo"></param>
        /// <returns></returns>
        public static ApiResponse<object> SaveGameRoomInfo(GameRoomInfo gameRoomInfo)
        {
            // The room object is turned into a JSON string with Newtonsoft first and that string
            // is what the helper posts, the same way JoinRoom and ChangeInfoWithNotice send their
            // bodies.
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/save-room", JsonConvert.SerializeObject(gameRoomInfo), false);
            return response;
        }

        /// <summary>
        /// Async wrapper that moves the blocking request onto a thread-pool thread with Task.Run,
        /// so a UI thread can await it; it calls the v2 can-push route, unlike GetCanPushRoomNos.
        /// </summary>
        public static async Task<ApiResponse<object>> CheckCanPushRoom(string roomNo)
        {
            var response = await Task.Run(() =>
            {
                return new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v2/can-push", new { roomNo }, false);
            });
            return response;
        }

        /// <summary>
        /// 游戏房间信息
        /// </summary>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public static ApiResponse<string> GetGameRoomInfoList(int page, int limit)
        {
            // Room list data arrives as a string, so the caller must parse it; the v2 variant
            // below also sends version and pas.
            var response = new RestHttpHelper<ApiResponse<string>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/get-gameroom", new { page, limit }, false);
            return response;
        }

        public static ApiResponse<string> GetGameRoomInfoListV2(int page, int limit, int version, int pas)
        {
            var response = new RestHttpHelper<ApiResponse<string>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v2/get-gameroom", new { page, limit, version, pas }, false);
            return response;
        }
        /// <summary>
        /// 获取游戏详细数据
        /// </summary>
        /// <param name="roomNo"></param>
        /// <param name="playGameType"></param>
        /// <returns></returns>
        public static ApiResponse<string> GetGameRoomDetail(string roomNo, PlayGameType playGameType = PlayGameType.AresPlay)
        {
            // The enum is cast to int so the server gets a number; with the default, AresPlay's
            // numeric value is sent.
            var response = new RestHttpHelper<ApiResponse<string>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/room-detail", new { roomNo, playGameType = (int)playGameType }, false);
            return response;
        }

        /// <summary>
        /// 请求加入检测
        /// </summary>
        /// <param name="roomNo"></param>
        /// <returns></returns>
        public static ApiResponse<object> GetJoinStatus(string roomNo)
        {
            // Only the room number is sent; the result is typed as object.
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/join-status", new { roomNo }, false);
            return response;
        }

        /// <summary>
        /// 加入房间
        /// </summary>
        /// <param name="roomNo"></param>
        /// <param name="noticeMsg"></param>
        /// <param name="name"></param>
        /// <param name="avatar"></param>
        /// <param name="userId"></param>
        /// <param name="isAi"></param>
        /// <param name="aiLevel"></param>
        /// <param name="password"></param>
        /// <param name="isQuickJoin"></param>
        /// <param name="customField"></param>
        /// <returns></returns>
        public static ApiResponse<object> JoinRoom(string roomNo, string noticeMsg, string name, string avatar, long userId, bool isAi, int aiLevel, string password, bool isQuickJoin, string customField, int teamId = -1)
        {
            // Collected into JoinRoomDTO so the whole set is posted as one JSON body; teamId keeps
            // -1 unless the caller supplies one.
            var joinInfo = new JoinRoomDTO()
            {
                RoomNo = roomNo,
                NoticeMsg = noticeMsg,
                Name = name,
                Avatar = avatar,
                UserId = userId,
                IsAi = isAi,
                AiLevel = aiLevel,
                Password = password,
                IsQuickJoin = isQuickJoin,
                CustomField = customField,
                TeamId = teamId
            };
            // Uses the same pre-serialized JSON body as SaveGameRoomInfo.
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/join-room", JsonConvert.SerializeObject(joinInfo), false);
            return response;
        }

        /// <summary>
        /// 更改玩家信息
        /// </summary>
        /// <param name="roomNo"></param>
        /// <param name="colorId"></param>
        /// <param name="startingLocation"></param>
        /// <param name="readyStatus"></param>
        /// <param name="teamId"></param>
        /// <param name="sideId"></param>
        /// <returns></returns>
        public static ApiResponse<object> GetChangeInfoStatus(string roomNo, int colorId = -1, int startingLocation = -1, int readyStatus = -1, int teamId = -1, int sideId = -1)
        {
            // Every optional field defaults to -1 and all six are always sent, so the caller
            // cannot leave a field out of the query.
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/change-playerinfo", new { roomNo, colorId, startingLocation, readyStatus, teamId, sideId }, false);
            return response;
        }

        /// <summary>
        /// 更改玩家信息
        /// </summary>
        /// <param name="roomNo"></param>
        /// <param name="colorId"></param>
        /// <param name="startingLocation"></param>
        /// <param name="readyStatus"></param>
        /// <param name="teamId"></param>
        /// <param name="sideId"></param>
        /// <returns></returns>
        public static ApiResponse<object> ChangeInfoWithNotice(PlayGameType playGameType,string roomNo, string noticeMsg, int colorId = -2, int startingLocation = -2, int readyStatus = -1, int teamId = -2, int sideId = -2, bool isAi = false, long aiId = 0, int aiLevel = -2)
        {
            // The defaults here differ from GetChangeInfoStatus: -2 for colour, start, team, side
            // and AI level but -1 for readyStatus, so callers must use the values each route
            // expects. aiId goes into UserId.
            var info = new ChangePlayerInfoDTO()
            {
                RoomNo = roomNo,
                NoticeMsg = noticeMsg,
                ColorId = colorId,
                StartingLocation = startingLocation,
                ReadyStatus = readyStatus,
                TeamId = teamId,
                SideId = sideId,
                IsAi = isAi,
                UserId = aiId,
                AiLevel = aiLevel,
                PlayGameType = (int)playGameType
            };
            // Posts to the v2 change-playerinfo route with a JSON body, whereas
            // GetChangeInfoStatus uses GET on the v1 route.
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v2/change-playerinfo", JsonConvert.SerializeObject(info), false);
            return response;
        }
        /// <summary>
        /// 设置房间玩家上限数
        /// </summary>
        /// <param name="roomNo"></param>
        /// <param name="maxPlayers"></param>
        /// <returns></returns>
        public static ApiResponse<object> SetRoomMaxPlayers(string roomNo, int maxPlayers)
        {
            // The parameter is sent under the field name max, not maxPlayers.
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/set-maxplayers", new { roomNo, max = maxPlayers }, false);
            return response;
        }

        /// <summary>
        /// 保存延时信息
        /// </summary>
        /// <param name="pingMs"></param>
        /// <param name="packetLoss"></param>
        /// <param name="gameId"></param>
        /// <param name="pingTime"></param>
        /// <param name="playersCount"></param>
        /// <returns></returns>
        public static ApiResponse<object> SaveNetworkDelay(int pingMs, int packetLoss, string gameId, long pingTime, int playersCount)
        {
            // Goes to the match route rather than the room route, with all five values as body
            // fields.
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/match/v1/net-delay", new { pingMs, packetLoss, gameId, pingTime, playersCount }, false);
            return response;
        }

        public static ApiResponse<List<string>> GetCanPushRoomNos(int version, int pas)
        {
            // v1 can-push with version and pas returns a list of room numbers, unlike
            // CheckCanPushRoom which asks about one room.
            var response = new RestHttpHelper<ApiResponse<List<string>>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/can-push", new { version = version, pas }, false);
            return response;
        }

        public static ApiResponse<List<string>> GetQuickJoinRoomNos(int page, int version)
        {
            // Paged by page and filtered by client version.
            var response = new RestHttpHelper<ApiResponse<List<string>>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/quick-join", new { page, version }, false);
            return response;
        }

        public static ApiResponse<List<string>> GetQuickJoinRoomNosByMapSha1(int page, string mapSha1)
        {
            // The v2 quick-join route filters by map SHA-1 instead of version.
            var response = new RestHttpHelper<ApiResponse<List<string>>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v2/quick-join", new { page, mapSha1 }, false);
            return response;
        }

        /// <summary>
        /// 主机请求开始游戏
        /// </summary>
        /// <param name="roomNo"></param>
        /// <returns></returns>
        public static ApiResponse<object> StartGame(string roomNo)
        {
            // Sent as GET with only the room number.
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/start-play", new { roomNo }, false);
            return response;
        }

        public static ApiResponse<object> RoomAccountValid(string roomNo, string mapSha1, int roomStatus)
        {
            // Sends room number, map SHA-1 and room status together as body fields.
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/account-valid", new { roomNo, mapSha1, roomStatus }, false);
            return response;
        }

        /// <summary>
        /// 踢出玩家
        /// </summary>
        /// <param name="kickUserId"></param>
        /// <param name="roomNo"></param>
        /// <param name="noticeMsg"></param>
        /// <returns></returns>
        public static ApiResponse<object> KickPlayer(long kickUserId, string roomNo, string noticeMsg)
        {
            // noticeMsg is sent along with the kicked user's id so the server can pass the message
            // on.
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/kick-player", new { roomNo, kickUserId, noticeMsg }, false);
            return response;
        }

        /// <summary>
        /// 离开房间
        /// </summary>
        /// <param name="roomNo"></param>
        /// <returns></returns>
        public static ApiResponse<object> LeaveRoom(string roomNo)
        {
            // Only the room number is sent; no notice text goes with a leave.
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/leave-room", new { roomNo }, false);
            return response;
        }

        /// <summary>
        /// 大厅聊天
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="inRoom"></param>
        /// <returns></returns>
        public static ApiResponse<object> SendChat(string channelName, string msg, int noticeType = 1, bool inRoom = true)
        {
            // atMe is always false and the sender is always ProgramConstants.PLAYERNAME;
            // noticeType defaults to 1 and inRoom to true unless the caller overrides them.
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/send-chat", new { inRoom, channelName, msg, atMe = false, sender = ProgramConstants.PLAYERNAME, noticeType }, false);
            return response;
        }
        #endregion

        #region 游戏回放

        /// <summary>
        /// 上传游戏配置
        /// </summary>
        /// <param name="gameConfigPath"></param>
        /// <param name="playerDataPath"></param>
        /// <returns></returns>
        public static ApiResponse<object> UploadGameConfig(string gameConfigPath, string playerDataPath)
        {
            // Built the same way as UploadGameData but with part names "configFile" and
            // "playerFile"; GameDataComponent counts it as done on Success alone.
            try
            {
                var fils = new List<UploadFile>();
                var gameConfigFile = new UploadFile
                {
                    Parameter = "configFile",
                    FilePath = gameConfigPath
                };
                fils.Add(gameConfigFile);
                var playerDataFile = new UploadFile
                {
                    Parameter = "playerFile",
                    FilePath = playerDataPath
                };
                fils.Add(playerDataFile);
                // Posts with no extra form fields, like UploadFileToserver.
                var response = new RestHttpHelper<ApiResponse<object>>().PostFile(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/upload-game-config", fils, null, false);
                return response;
            }
            catch (Exception ex)
            {
                // Logged and swallowed; the caller gets a new ApiResponse instead.
                LoggerHelp.Error($"上传返回异常：{ex}");
            }
            return new ApiResponse<object>();
        }
        #endregion

        #region 回放管塔中心

        public static ApiResponse<TunnelServerInfoDTO> GetReplayServerInfo(List<long> uids, string gameId, bool isAres = false)
        {
            // Uses gatewayAdress but the battlereplay path prefix, not battlecenter.
            var response = new RestHttpHelper<ApiResponse<TunnelServerInfoDTO>>().Post(Config.Initialize().gatewayAdress + "battlereplay/replay/center/replay-assign", new { uids, gameId = gameId, isAres = isAres }, false);
            return response;
        }

        public static ApiResponse<object> ReplayStart(string gameId)
        {
            // Same base and prefix as GetReplayServerInfo; only gameId is sent.
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlereplay/replay/center/load-data", new { gameId = gameId }, false);
            return response;
        }

        public static ApiResponse<object> ReplayCheck(string gameId)
        {
            // Unlike the two calls above, this one is under the battlecenter room route.
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/room/v1/replay-check", new { gameId = gameId }, false);
            return response;
        }

        #endregion

        #region 对战管塔中心


        public static ApiResponse<TunnelServerInfoDTO> GetTunnelServerInfo(string roomId, List<long> uids, string gameId, bool isAres = false)
        {
            // Goes to tunnelUrl rather than gatewayAdress; the anchor flag is read from
            // ProgramConstants and sent as 1 or 0.
            var response = new RestHttpHelper<ApiResponse<TunnelServerInfoDTO>>().Post(Config.Initialize().tunnelUrl + "tunnel/center/game/start", new { roomId, uids, gameId, isAres, isAnchor = Convert.ToInt32(ProgramConstants.IsAnchor) }, false);
            return response;
        }

        /// <summary>
        /// 用户登陆链接管塔
        /// </summary>
        /// <param name="roomId"></param>
        /// <param name="isHost"></param>
        /// <returns></returns>
        public static ApiResponse<List<long>> RegistUserInfo(string roomId,bool isHost)
        {
            // The server answers with a list of longs; roomId and isHost are the only body fields.
            var response = new RestHttpHelper<ApiResponse<List<long>>>().Post(Config.Initialize().tunnelUrl + "tunnel/center/room/regist", new { roomId, isHost }, false);
            return response;
        }

        public static ApiResponse<object> ExitTunnel(string roomId, bool isHost)
        {
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().tunnelUrl + "tunnel/center/room/exit", new { roomId, isHost }, false);
            // Same body as RegistUserInfo, sent to the exit route.
            return response;
        }

        #endregion

        #region 数据收集

        public static ApiResponse<object> PlatformCollect(CollectType type, string deviceId, string gameId = "")
        {
            // The enum is cast to int before sending; deviceId and gameId go as query values.
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "battlecenter/collect/v1/platform-collect", new { type = (int)type, deviceId, gameId }, false);
            return response;
        }

        #endregion

        #region 版本验证

        /// <summary>
        /// 版本验证
        /// </summary>
        /// <returns></returns>
        public static ApiResponse<object> VersionValidate()
        {
            // Posts a null body, so no fields go with the request.
            var response = new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/version/v1/validate", null, false);
            return response;
        }

        /// <summary>
        /// 版本验证
        /// </summary>
        /// <returns></returns>
        public static async Task<ApiResponse<object>> VersionValidateAsync()
        {
            // Same request as VersionValidate, run on a thread-pool thread through Task.Run so it
            // can be awaited.
            var response = await Task.Run(() =>
            {
                return new RestHttpHelper<ApiResponse<object>>().Post(Config.Initialize().gatewayAdress + "battlecenter/redwar/version/v1/validate", null, false);
            });
            return response;
        }

        public static ApiResponse<UpdateValidateDTO> VersionValidateV2(string version)
        {
            // GET on the v2 route with the client version as a query value, typed as
            // UpdateValidateDTO.
            var response = new RestHttpHelper<ApiResponse<UpdateValidateDTO>>().Get(Config.Initialize().gatewayAdress + "battlecenter/redwar/version/v2/validate", new { version }, false);
            return response;
        }
        #endregion

        #region 服务状态
        public static HttpStatusCode ServerStatus()
        {
            // This Get overload takes only a URL and returns an HttpStatusCode, which is passed
            // straight back; it hits the gateway's health route.
            var response = new RestHttpHelper<ApiResponse<object>>().Get(Config.Initialize().gatewayAdress + "health");
            return response;
        }
        #endregion
    }
}
