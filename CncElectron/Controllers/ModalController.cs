/*
 * Serves the modal dialog views and the JSON endpoints behind them: local and remote map lists,
 * game and volume settings, the last used map and map reports. Map data comes from the singleton
 * LoadingProcess map loader and from GameApiComponent remote calls. Settings are read from and
 * written to the shared UserIniSettings instance and saved to its ini file. Most endpoints catch
 * every exception, log it through LoggerHelp and return an empty or failed response instead of
 * throwing, so callers must check Success, ErrorCode or Data rather than rely on HTTP errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CncElectron.Entities;
using CncElectron.Entities.Response;
using CncElectron.Domain;
using CncElectron.Domain.Component;
using ClientCore;
using ClientCore.FileUtils;
using ClientCore.Settings;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace CncElectron.Controllers
{
    public class ModalController : Controller
    {
        /// <summary>
        /// Gives HomeGetMapList access to the current request so that its headers can be forwarded
        /// to the remote map list call.
        /// </summary>
        private readonly IHttpContextAccessor httpContextAccessor;

        public ModalController(IHttpContextAccessor accessor)
        {
            this.httpContextAccessor = accessor;
        }

        public IActionResult Index()
        {
            // Each view action passes Program.StartTime to its view as ViewData["version"]; the
            // view actions below repeat this pattern.
            ViewData["version"] = Program.StartTime;
            return View();
        }

        public IActionResult Normal()
        {
            ViewData["version"] = Program.StartTime;
            return View();
        }
        
        public IActionResult CreateRoom()
        {
            ViewData["version"] = Program.StartTime;
            return View();
        }

        public IActionResult Setting()
        {
            ViewData["version"] = Program.StartTime;
            return View();
        }

        public IActionResult StartGame()
        {
            ViewData["version"] = Program.StartTime;
            return View();
        }

        public IActionResult UpdateCheck()
        {
            ViewData["version"] = Program.StartTime;
            return View();
        }

        public IActionResult MapAdmin()
        {
            ViewData["version"] = Program.StartTime;
            return View();
        }

        /// <summary>
        /// 获取本地地图列表
        /// </summary>
        /// <param name="page">页码索引从1开始</param>
        /// <param name="limit">每页大小</param>
        /// <param name="model">模式</param>
        /// <returns></returns>
        public IActionResult GetMaps(int page, int limit,string model)
        {
            List<Domain.Multiplayer.GameMap.Map> list = new List<Domain.Multiplayer.GameMap.Map>();
            // A zero page or limit returns an empty list only when no mode is given; with a mode
            // the code goes on to the paging below.
            if (page == 0 || limit == 0)
            {
                if (string.IsNullOrEmpty(model))
                {
                    return Json(list);
                }
            }
            
            try
            {
                if (LoadingProcess.Instance().mapLoader.GameModes.Count > 0)
                {
                    List<Domain.Multiplayer.GameMap.Map> maps = new List<Domain.Multiplayer.GameMap.Map>();
                    // Only the game mode whose Name matches model exactly is searched, so an
                    // unknown or null mode leaves the list empty.
                    var gameMode = LoadingProcess.Instance().mapLoader.GameModes.Find(a => a.Name == model);
                    if (gameMode != null)
                    {
                        // Only custom maps are listed; built-in maps of the mode are left out.
                        var customkMaps = gameMode.Maps.Where(a => a.IsCustomMap).ToList();
                        if (customkMaps != null && customkMaps.Count > 0)
                        {
                            maps.AddRange(customkMaps);
                        }
                        // Page numbers start at 1: page 2 with limit 10 skips 10 maps and takes
                        // the next 10, the 11th to the 20th.
                        list = maps.Skip((page-1)*limit).Take(limit).ToList();
                        if (list.Count > 0)
                        {
                            // Flags each returned map as downloaded and fills its preview as a
                            // Base64 string read from PreviewPath, so the page carries its images
                            // inline.
                            list.ForEach(a =>
                            {
                                a.isDownload = true;
                                a.PreviewBase64 = Utilities.ImgToBase64String(a.PreviewPath);
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, and the list as it stood when the error happened is
                // returned.
                LoggerHelp.Error($"GetMaps error:{e}");
            }
            return Json(list);
        }
        
        /// <summary>
        /// Fetches one page of maps from the remote API with the given filters, then marks each
        /// entry as downloaded when its MapSha1 is found among the local maps.
        /// </summary>
        public ApiResponse<MapListDTO> HomeGetMapList(int pageNum,int pageSize,int category,string model,string key,string label,string sort,bool asc,int playerNum,int hot,int newest,int isPrivate)
        {
            var result = new ApiResponse<MapListDTO>();
            // Returns an empty response without calling the API when either paging value is zero.
            if (pageNum == 0 || pageSize == 0)
            {
                return result;
            }
           
            try
            {
                var headers = httpContextAccessor.HttpContext.Request.Headers;
                var response = GameApiComponent.GetMapList(pageNum,
                    pageSize, category,model, key, label, sort, asc, playerNum, hot, newest, isPrivate, headers);
                // Download flags are set only when the API returned data and the loader has at
                // least one game mode; otherwise the response is passed through unchanged.
                if (response.Data != null && LoadingProcess.Instance().mapLoader.GameModes.Count > 0)
                {
                    var gameMode = LoadingProcess.Instance().mapLoader.GameModes.Find(a => a.Name == model);
                    foreach (var mapInfo in response.Data.List)
                    {
                        // Checks the maps of the requested mode by SHA1 first; on a miss it falls
                        // back to FindFileGetMap, which is given only the SHA1.
                        if (gameMode != null && gameMode.Maps.Exists(a => a.SHA1.Equals(mapInfo.MapSha1)))
                        {
                            mapInfo.IsDownload = true;
                            continue;
                        }
                        Domain.Multiplayer.GameMap.Map map = LoadingProcess.Instance().mapLoader.FindFileGetMap(mapInfo.MapSha1);
                        mapInfo.IsDownload = map != null;
                    }
                }
                return response;
            }
            catch (Exception e)
            {
                // On failure the exception is logged and swallowed, and the empty result created
                // above is returned.
                LoggerHelp.Error($"HomeGetMapList error:{e}");
            }

            return result;
        }
        
        /// <summary>
        /// 设置游戏设置
        /// </summary>
        /// <returns></returns>
        public ApiResponse<object> SetGameSettings(string gamePath,string gameScreen,GameWindowModeEnum windowMode =GameWindowModeEnum.WIDESCREEN,bool clicktorOpen=false,int clickCounts=5,bool skipScoreScreen=false,bool singleCpu =true)
        {
            // Applies the resolution, game path, window mode, score-screen, clicktor and CPU
            // settings, then saves them all at once. Error codes are 1001 when both path and
            // resolution are missing, 1002 when the resolution is above the maximum, and 1003 for
            // an invalid game file. Code 1004 covers a path change inside a game room and any
            // exception.
            var result = new ApiResponse<object>();
            try
            {
                if (string.IsNullOrEmpty(gamePath) && string.IsNullOrEmpty(gameScreen)) {
                    result.ErrorMsg = "参数错误";
                    result.ErrorCode = 1001;
                    return result;
                }

                // Becomes 301 when the resolution or the game path actually changes, and is sent
                // with the success notice.
                var noticeCode = 0;
                // gameScreen is expected as width x height; "1920x1080" splits into 1920 and 1080,
                // and any other shape skips the resolution step.
                var screenarr = gameScreen?.Split("x");
                if (screenarr != null && screenarr.Length==2)
                {
                    UserIniSettings.Initialize(ClientConfiguration.Instance.SettingsIniName);
                    // Non-numeric parts make Convert.ToInt32 throw, which ends in the generic
                    // failure path with code 1004.
                    int screenWidth = Convert.ToInt32(screenarr[0]);
                    int screenHeight = Convert.ToInt32(screenarr[1]);
                    // Either dimension above the stored maximum rejects the whole request before
                    // anything is saved.
                    if (screenWidth > UserIniSettings.Instance.MaxScreenWidth ||
                        screenHeight > UserIniSettings.Instance.MaxScreenHeight)
                    {
                        result.ErrorMsg = "设置的分辨率大于最大分辨率";
                        result.ErrorCode = 1002;
                        return result;
                    }
                    int curWidth = UserIniSettings.Instance.IngameScreenWidth.Value;
                    int curHeight = UserIniSettings.Instance.IngameScreenHeight.Value;
                    if (screenWidth != curWidth || screenHeight != curHeight)
                    {
                        noticeCode = 301;
                    }
                    UserIniSettings.Instance.IngameScreenWidth.Value = screenWidth;
                    UserIniSettings.Instance.IngameScreenHeight.Value = screenHeight;
                }
                
                if (!string.IsNullOrEmpty(gamePath))
                {
                    // The path is checked by GameVerIficate before any path value is changed.
                    if (!GameVerIficate.Initialize().CheckGameFile(gamePath))
                    {
                        result.ErrorMsg = "请选择正确的文件";
                        result.ErrorCode = 1003;
                        return result;
                    }
                    
                    string newPath = gamePath;
                    string oldPath = UserIniSettings.Instance.GamePath.Value;
                    // The new path is written first and rolled back below if a game room is open,
                    // so on that error both the ini value and ProgramConstants.GamePath keep their
                    // old value.
                    UserIniSettings.Instance.GamePath.Value = newPath;
                    // ProgramConstants keeps the path with forward slashes, so a\b becomes a/b.
                    ProgramConstants.GamePath = newPath.Replace('\\', '/');
                    if (newPath != oldPath)
                    {
                        if (LoadingProcess.Instance().netLobby.isInGameRoom)
                        {
                            UserIniSettings.Instance.GamePath.Value = oldPath;
                            ProgramConstants.GamePath = oldPath.Replace('\\', '/');
                            result.ErrorMsg = "游戏房间中无法修改游戏路径";
                            result.ErrorCode = 1004;
                            return result;
                        }
                        // A changed path clears both ready-check flags and reruns
                        // LoadingProcess.Initialize against the new path.
                        UserIniSettings.Instance.ReadyCheckStatus.Value = false;
                        UserIniSettings.Instance.AresReadyCheckStatus.Value = false;
                        noticeCode = 301;
                        LoadingProcess.Instance().Initialize();
                    }
                }
                
                UserIniSettings.Instance.GameWindowMode.Value = (int) windowMode;

                if (UserIniSettings.Instance.SkipScoreScreen.Value != skipScoreScreen)
                {
                    UserIniSettings.Instance.SkipScoreScreen.Value = skipScoreScreen;
                }
                
                UserIniSettings.Instance.ClicktorOpen.Value = clicktorOpen;
                // Only the click count is stored, serialized as a ClicktorConfig JSON string,
                // which GetGameSettings reads back.
                UserIniSettings.Instance.ClicktorConfig.Value = JsonConvert.SerializeObject(new ClicktorConfig(){ClickCounts=clickCounts});
                UserIniSettings.Instance.SingleCpu.Value = singleCpu;
                // The values set above are persisted only by this single save call.
                UserIniSettings.Instance.SaveSettings(true);
                WindowManager.Initialize().SendNotice($"设置成功!", WebNoticeType.SUCCESS, noticeCode, true);
                // The platform collect call runs in the background without being awaited, so its
                // outcome does not affect the result.
                Task.Run(()=>GameApiComponent.PlatformCollect(CollectType.LOCALSETTED, ProgramConstants.DeveiceId, ""));
                result.Success = true;
                return result;
            }
            catch (Exception e)
            {
                LoggerHelp.Error($"SetGameSettings error:{e}");
            }

            // Reached only after an exception: sends an error notice to the web view and returns
            // code 1004.
            WindowManager.Initialize().SendNoticeToWeb(
                new WebNotice {Msg = "设置失败!", Type = WebNoticeType.ERROR, IsAuto = true}, null, true);
            result.ErrorMsg = "设置失败";
            result.ErrorCode = 1004;
            return result;
        }
        
        
        /// <summary>
        /// 设置音量调节
        /// </summary>
        /// <returns></returns>
        public ApiResponse<object> SetVolume(double soundVolume =0.7,double voiceVolume=0.7,double scoreVolume=0.7)
        {
            // Initializes settings from the configured ini file, sets the three volumes (0.7 each
            // when omitted) and saves them; any exception gives code 1004.
            var result = new ApiResponse<object>();
            try
            {
                UserIniSettings.Initialize(ClientConfiguration.Instance.SettingsIniName);
                UserIniSettings.Instance.SoundVolume.Value = soundVolume;
                UserIniSettings.Instance.VoiceVolume.Value = voiceVolume;
                UserIniSettings.Instance.ScoreVolume.Value = scoreVolume;
                UserIniSettings.Instance.SaveSettings(true);
                result.Success = true;
                return result;
            }
            catch (Exception e)
            {
                LoggerHelp.Error($"SetGameSettings error:{e}");
            }
            result.ErrorMsg = "设置失败";
            result.ErrorCode = 1004;
            return result;
        }
        
        /// <summary>
        /// 获取游戏设置
        /// </summary>
        /// <returns></returns>
        public IActionResult GetGameSettings()
        {
            
            try
            {
                // Initializes settings from the configured ini file before reading them.
                UserIniSettings.Initialize(ClientConfiguration.Instance.SettingsIniName);
                int width = UserIniSettings.Instance.IngameScreenWidth.Value;
                int height = UserIniSettings.Instance.IngameScreenHeight.Value;
                string path = UserIniSettings.Instance.GamePath.Value;
                GameWindowModeEnum model = (GameWindowModeEnum) UserIniSettings.Instance.GameWindowMode.Value;
                bool skipScoreScreen = UserIniSettings.Instance.SkipScoreScreen.Value;
                bool singleCpu = UserIniSettings.Instance.SingleCpu.Value;
                string clTconfig = UserIniSettings.Instance.ClicktorConfig.Value;
                
                bool hasConfig = !string.IsNullOrEmpty(clTconfig);
                // Without a stored clicktor config the count defaults to 5, which matches the
                // SetGameSettings default.
                int clickCounts = 5;
                if (hasConfig)
                {
                    clickCounts = JsonConvert.DeserializeObject<ClicktorConfig>(clTconfig).ClickCounts;
                }
                bool clTopen = UserIniSettings.Instance.ClicktorOpen.Value;
                
                // Screens are sent as width x height strings, so 1920 and 1080 give "1920x1080",
                // the same form SetGameSettings parses; GameMScreen carries the maximum.
                var result =
                    new
                    {
                        GamePath = path,
                        GameScreen = $"{width}x{height}",
                        GameMScreen = $"{UserIniSettings.Instance.MaxScreenWidth.Value}x{UserIniSettings.Instance.MaxScreenHeight.Value}",
                        WindowModel=model.ToString(),
                        skipScoreScreen,singleCpu,
                        clicktorOpen=clTopen,
                        clickCounts,
                        soundVolume=UserIniSettings.Instance.SoundVolume.Value,voiceVolume=UserIniSettings.Instance.VoiceVolume.Value,scoreVolume=UserIniSettings.Instance.ScoreVolume.Value
                    };
                return Json(result);
            }
            catch (Exception e)
            {
                LoggerHelp.Error($"GetGameSettings error:{e}");
            }
            // On any error an empty JSON object is returned, so the caller gets no fields at all.
            return Json(new {});
        }

        /// <summary>
        /// 获取最近使用地图
        /// </summary>
        public ApiResponse<UseMapInfo> GetLastUseMap()
        {
            // Returned without Data when neither a remote nor a local map is found.
            var response = new ApiResponse<UseMapInfo>();
            try
            {
                // LastUseMap holds sha1,mode,version: "abc,Battle,2" gives SHA1 abc, mode Battle
                // and version 2, while missing parts give an empty mode and version 0.
                string lastUseMap = UserIniSettings.Instance.LastUseMap.Value;
                var lastUseMapArray = lastUseMap.Split(",");
                var mapSha1 = lastUseMapArray[0];
                var model = lastUseMapArray.Length >= 2 ? lastUseMapArray[1] : "";
                var gameVersion = lastUseMapArray.Length >= 3 ? Convert.ToInt32(lastUseMapArray[2]) : 0;
                var noMap = false;
                // An empty stored value splits into one empty part, so an empty SHA1 switches to
                // the fixed fallback map in Battle mode.
                if (string.IsNullOrEmpty(mapSha1))
                {
                    noMap = true;
                    mapSha1 = "4df498dfb598588b2b1341bc623cd8732f8292a8";
                    model = "Battle";
                }
                // The remote lookup is tried first, and a hit is returned as is.
                var apiResult = ProcessLastUseMap(mapSha1, model, gameVersion);
                if (apiResult != null && apiResult.Data != null)
                {
                    return apiResult;
                }
                
                // When a stored map was not found remotely, the fallback map is tried remotely
                // once more; with noMap set, the fallback was already tried.
                if (!noMap)
                {
                    mapSha1 = "4df498dfb598588b2b1341bc623cd8732f8292a8";
                    model = "Battle";
                    apiResult = ProcessLastUseMap(mapSha1, model, gameVersion);
                    if (apiResult != null && apiResult.Data != null)
                    {
                        return apiResult;
                    }
                }
                
                // As a last resort, looks up the current SHA1 and mode among the locally loaded
                // maps and builds the info from the local map data. These are the fallback values
                // if a retry happened.
                var gameMode = LoadingProcess.Instance().mapLoader.GameModes.Find(a => a.Name == model);
                if (gameMode != null)
                {
                    var map = gameMode.Maps.Find(a => a.SHA1 == mapSha1);
                    if (map != null)
                    {
                        response.Data = new UseMapInfo()
                            {
                                Name = map.Name,
                                Author = map.Author,
                                Description = "",
                                PreviewBase64 = Utilities.ImgToBase64String(map.PreviewPath),
                                MapSha1 = map.SHA1,
                                LastModel = model,
                                Models = new List<string>(map.GameModes),
                                MaxPlayerNum = map.MaxPlayers,
                                GameVersion = gameVersion
                            };
                        response.Success = true;
                    }
                    
                }
            }
            catch (Exception e)
            {
                LoggerHelp.Error($"GetLastUseMap error:{e}");
            }
            return response;
        }
        
        /// <summary>
        /// Returns the remote map info stamped with the given mode and version, after passing the
        /// map to the lobby's VerifyMapInfo. A miss returns a response with no Data, which the
        /// caller checks.
        /// </summary>
        private ApiResponse<UseMapInfo> ProcessLastUseMap(string mapSha1, string model, int gameVersion)
        {
            var result = new ApiResponse<UseMapInfo>();
            var apiResult = GameApiComponent.GetMapBySha1(mapSha1);
            if (apiResult != null && apiResult.Data != null)
            {
                apiResult.Data.LastModel = model;
                apiResult.Data.GameVersion = gameVersion;
                LoadingProcess.Instance().netLobby.gameLobby.VerifyMapInfo(mapSha1,model,true,false);
                return apiResult;
            }

            return result;
        }
        
        /// <summary>
        /// 举报地图
        /// </summary>
        /// <returns></returns>
        public ApiResponse<object> ReportMapInfo(long mapId,int reasonId)
        {
            try
            {
                // Passes the report straight to the remote API, and an exception yields an empty
                // response instead.
                return GameApiComponent.ReportMapInfo(mapId,reasonId);
            }
            catch (Exception e)
            {
                LoggerHelp.Error($"ReportMapInfo error:{e}");
            }

            return new ApiResponse<object>();
        }
    }
}
