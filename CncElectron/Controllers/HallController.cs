/*
 * Exposes the lobby actions the web front end calls: page views, game rules, readiness flags, map
 * author requests, map upload, matchmaking and room lookup. Most actions pass their arguments to
 * GameApiComponent and hand back its ApiResponse, logging exceptions and returning an empty
 * response instead of throwing. Several actions read the shared net lobby from LoadingProcess,
 * which may not exist yet, so they wait for it, skip work or fall back to defaults when it is
 * null. Room lists and room details are also copied into that lobby, and the room list filter is
 * written to ProgramConstants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CncElectron.Domain;
using CncElectron.Domain.Component;
using CncElectron.Domain.Multiplayer.GameMap;
using CncElectron.Entities;
using CncElectron.Entities.Response;
using ClientCore;
using ClientCore.FileUtils;
using ClientCore.Http;
using ClientCore.Settings;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace CncElectron.Controllers
{
    public class HallController : Controller
    {
        public IActionResult Index()
        {
            ViewData["page"] = "index";
            ViewData["version"] = Program.StartTime;
            return View();
        }

        public IActionResult Veranda()
        {
            ViewData["page"] = "veranda";
            ViewData["version"] = Program.StartTime;
            return View();
        }


        /// <summary>
        /// Asks the API for the rules of the given type and ladder flag, then lets the local lobby
        /// decide the download state of each returned map.
        /// </summary>
        public ApiResponse<GameRuleDTO> GetGameRules(int type = 1, bool ladder = false)
        {
            var checkNum = 0;
            // Polls at most three times, two seconds apart: checkNum goes 0→1→2→3 with a sleep
            // each step, so a missing lobby blocks the request for about six seconds.
            while (LoadingProcess.Instance().netLobby == null && checkNum < 3)
            {
                Thread.Sleep(TimeSpan.FromSeconds(2));
                checkNum++;

                if (checkNum > 3)
                {
                    return new();
                }
            }

            // After the wait the net lobby may still be null; the maps then keep the IsDownload
            // values they came with, as when the game files fail their check.
            var apiResponse = GameApiComponent.GetGameRule(new { type, ladder });
            // Only a successful response with data gets its maps checked; anything else is
            // returned exactly as the API sent it.
            if (apiResponse.Success && apiResponse.Data != null)
            {
                GameVerIficate gameVerIficate = GameVerIficate.Initialize();
                var gameRuleMaps = apiResponse.Data.Maps;

                // Maps are marked only when the net lobby exists and the game files pass. Otherwise
                // each IsDownload keeps the value it came with from the API.
                if (LoadingProcess.Instance().netLobby != null && gameVerIficate.CheckGameFile(ProgramConstants.GamePath))
                {
                    foreach(var item in gameRuleMaps)
                    {
                        // VerifyMapInfo gets the map SHA1 and mode plus fixed flags, and its
                        // result replaces the IsDownload value the API sent for every map in the
                        // list.
                        item.IsDownload = LoadingProcess.Instance().netLobby.gameLobby.VerifyMapInfo(item.MapSha1, item.Mode, false, true, true, 2);
                    }
                }
            }

            return apiResponse;
        }


        /// <summary>
        /// Checks the game files at ProgramConstants.GamePath and returns that result together with
        /// the two saved ready-check statuses from the user settings, as one anonymous JSON object.
        /// </summary>
        public IActionResult GetReadyInfo()
        {
            GameVerIficate gameVerIficate = GameVerIficate.Initialize();
            var gameReady = gameVerIficate.CheckGameFile(ProgramConstants.GamePath);

            var tsReadyCheckStatus = UserIniSettings.Instance.ReadyCheckStatus.Value;
            var aresReadyCheckStatus = UserIniSettings.Instance.AresReadyCheckStatus.Value;

            return Json(new
            {
                GameReady = gameReady,
                TSReadyCheckStatus = tsReadyCheckStatus,
                AresReadyCheckStatus = aresReadyCheckStatus
            });
        }


        /// <summary>
        /// Passes isAres unchanged to PlayGameTest; the caller gets no result back.
        /// </summary>
        public void GameTest(bool isAres = false)
        {
            GameVerIficate.Initialize().PlayGameTest(isAres);
        }


        //===========================地图相关=======================================
        public ApiResponse<object> AuthorGetMap(int page, int limit ,int status,int isPrivate)
        {
            // Any exception from the API call is logged and replaced by an empty response.
            try
            {
                return GameApiComponent.AuthorGetMap(page ,limit,status, isPrivate);
            }
            catch (Exception e)
            {
                LoggerHelp.Error($"AuthorGetMap error:{e}");
            }

            return new();
        }

        /// <summary>
        /// Sends the reason and qq values to the API; exceptions are handled the same way as in
        /// AuthorGetMap.
        /// </summary>
        public ApiResponse<object> ApplyToAuthor(string reason,string qq)
        {
            try
            {
                return GameApiComponent.ApplyToAuthor(reason, qq);
            }
            catch (Exception e)
            {
                LoggerHelp.Error($"ApplyToAuthor error:{e}");
            }

            return new();
        }


        /// <summary>
        /// Only extensions in this list are packed with a map; the match ignores case, so ".INI" is
        /// packed too.
        /// </summary>
        private List<string> ConfigSuffixes = new List<string> { ".csf", ".ini", ".vxl", ".wav", ".shp", ".pcx", ".lun", ".dat", ".pal", ".fnt", ".idx", ".bag", ".ubn", ".hua", ".tem", ".urb", ".sno", ".des", ".hva" };
        /// <summary>
        /// Builds the list of file parts for a map upload or edit and sends them in one API call.
        /// mapId 0 means a new map and requires map files; a non-zero mapId edits a map and may
        /// send no files at all. The steps run in order: map files, preview image, INI update of
        /// the map, then a password-protected zip of the config files and the map.
        /// </summary>
        [HttpPost]
        public ApiResponse<object> UploadMap([FromBody]UploadMapAo uploadMapAo)
        {
            var apiResponse = new ApiResponse<object>();
            // Declared outside the try so the finally block can delete the temporary zip after a
            // success, an early return or an exception.
            string mapConfigPath = "";
            try
            {
                var maps = uploadMapAo.maps;
                var mapId = uploadMapAo.mapId;
                var desc = uploadMapAo.desc;
                var name = uploadMapAo.name;
                var authorName = uploadMapAo.authorName;
                var version = uploadMapAo.version;
                var models = uploadMapAo.models;
                var isAres = uploadMapAo.isAres;
                var mapConfiges = uploadMapAo.mapConfiges;
                var imageFilePath = uploadMapAo.imageFilePath;

                var uploadFiles = new List<UploadFile>();
                // Only a new map (mapId 0) must bring files; edits skip this check.
                if (mapId == 0)
                {
                    if (maps == null || maps.Count == 0)
                    {
                        apiResponse.ErrorMsg = "地图文件不能为空!";
                        return apiResponse;
                    }
                }

                var mapFilePath = "";//第一个图  传给后端，计划取图通过SHA1判断
                // A description is required whenever map files are sent, including edits that
                // replace files.
                if (maps != null && maps.Count > 0)
                {
                    if (string.IsNullOrEmpty(desc))
                    {
                        apiResponse.ErrorMsg = "描述信息不能为空!";
                        return apiResponse;
                    }
                    // The first entry ending in ".map" is taken as the map.
                    mapFilePath = maps.Find(a => a.EndsWith(".map"));

                    // Matching uses a case-sensitive EndsWith(".map"), so a file ending in ".MAP"
                    // is not found and the upload stops here.
                    if (mapFilePath == null)
                    {
                        apiResponse.ErrorMsg = $"请上传.map后缀的地图!";
                        return apiResponse;
                    }
                    // Every selected file, not only the .map one, is sent under the mapFiles
                    // parameter.
                    foreach (var item in maps)
                    {
                        var uploadFile = new UploadFile()
                        {
                            Parameter = "mapFiles",
                            FilePath = item
                        };
                        uploadFiles.Add(uploadFile);
                    }

                }

                // Rejects a map file paired with an empty but non-null model list, and a non-empty
                // model list with no map file.
                if (!string.IsNullOrEmpty(mapFilePath) && (models != null && models.Count <= 0) || 
                    ((models != null && models.Count > 0) && string.IsNullOrEmpty(mapFilePath)))
                {
                    apiResponse.ErrorMsg = $"模式与地图文件不能为空!";
                    return apiResponse;
                }
                //2.获取地图缩略图  优先级(上传>地图附带>生成) 生成会有点消耗性能
                var mapPreviewPath = "";
                if (mapId == 0 && string.IsNullOrEmpty(imageFilePath))//编辑不需要缩略图
                {
                    // The preview is looked for next to the map with a .png extension, e.g. a.map
                    // gives a.png in the same folder. It is extracted from the map INI only when
                    // that file is missing.
                    mapPreviewPath = Path.ChangeExtension(mapFilePath, ".png");
                    if (!System.IO.File.Exists(mapPreviewPath))
                    {
                       MapPreviewExtractor.ExtractMapPreview(new IniFile(mapFilePath), mapPreviewPath);
                    }
                }
                else if (!string.IsNullOrEmpty(imageFilePath))
                {
                    var fileInfo = new FileInfo(imageFilePath);
                    // The limit is 1024 * 1024 * 5 = 5,242,880 bytes. FileInfo.Length throws for a
                    // missing file, which ends in the generic upload error from the catch.
                    if (fileInfo.Length > 1024 * 1024 * 5)
                    {
                        apiResponse.ErrorMsg = "请上传小于5m的缩略图!";
                        return apiResponse;
                    }
                    mapPreviewPath = imageFilePath;
                }

                // On an edit without a new image this stays empty and no imageFile part is sent.
                if (!string.IsNullOrEmpty(mapPreviewPath))
                {
                    var uploadFile = new UploadFile()
                    {
                        Parameter = "imageFile",
                        FilePath = mapPreviewPath
                    };
                    uploadFiles.Add(uploadFile);
                }

                //3.1 地图如果有配置文件 需要一起上传
                var configStatus = MapConfigStatus.NONE;
                var mapFilehaveFiles = new List<string>();
                if (mapConfiges != null && mapConfiges.Count > 0)
                {
                    foreach(var file in mapConfiges)
                    {
                        var fileInfo = new FileInfo(file);

                        // A file is kept only when it exists and its lowercased extension is in
                        // ConfigSuffixes; all others are dropped without an error.
                        if (fileInfo.Exists && ConfigSuffixes.Contains(Path.GetExtension(file).ToLowerInvariant()))
                        {
                            mapFilehaveFiles.Add(file);
                        }
                    }
                }
                // This overwrites the NONE set above, so configStatus is always ARE or TS. The zip
                // block below runs whenever there is a map file, whose SHA1 gives the password.
                configStatus = isAres ? MapConfigStatus.ARE : MapConfigStatus.TS;

                //map打包
                if (!string.IsNullOrEmpty(mapFilePath) && models != null && models.Count > 0)
                {
                    // The map file on disk is rewritten with the config status and the
                    // comma-joined modes, e.g. models 1 and 3 give GameMode=1,3. This happens
                    // before the map is hashed and zipped below.
                    IniFile mapIni = new IniFile(mapFilePath);
                    mapIni.SetIntValue("Basic", "ConfigStatus", (int)configStatus);
                    mapIni.SetStringValue("Basic", "GameMode", string.Join(",", models.ToArray()));
                    mapIni.WriteIniFile();

                    if (configStatus != MapConfigStatus.NONE)
                    {
                        // The edited map is added to the config files so the zip carries both.
                        mapFilehaveFiles.Add(mapFilePath);
                    }
                } 

                if (configStatus != MapConfigStatus.NONE && !string.IsNullOrEmpty(mapFilePath))
                {
                        // The zip goes into the map download folder and is named after the value
                        // of UniversalUtil.GetUtcTime(). Its password is derived from the SHA1 of
                        // the map file as it is after the INI write above.
                        mapConfigPath = ProgramConstants.GameMapDownloadPath() + UniversalUtil.GetUtcTime().ToString() + ".zip";
                        //创建ZIP
                        MapSharer.CreateZipFile(mapFilehaveFiles, mapConfigPath, UniversalUtil.GetMapPassword(Utilities.CalculateSha1ForFile(mapFilePath)));

                    // A zip that is missing after CreateZipFile counts as a failed compression.
                    if (!System.IO.File.Exists(mapConfigPath))
                    {
                        apiResponse.ErrorMsg = "压缩文件失败!";
                        return apiResponse;
                     }
                        var configFile = new FileInfo(mapConfigPath);
                        // The limit is 1024 * 1024 * 1.5 = 1,572,864 bytes and applies to the
                        // compressed archive.
                        if (configFile.Length > 1024 * 1024 * 1.5)
                        {
                            apiResponse.ErrorMsg = "请上传总量压缩后小于1.5m的附件!";
                            return apiResponse;
                        }
                        var uploadFile = new UploadFile()
                        {
                            Parameter = "mapConfig",
                            FilePath = mapConfigPath
                        };
                        uploadFiles.Add(uploadFile);
                }

                // An edit can reach this call with an empty file list and then sends only the text
                // fields, the config status as an integer and isPrivate converted to an integer.
                var result = GameApiComponent.UploadMap(uploadFiles, name, authorName, version, desc, mapId, (int)configStatus, Convert.ToInt32(uploadMapAo.isPrivate), uploadMapAo.gameVersion,uploadMapAo.preset);

                // A failed result that already carries an error message is passed through
                // unchanged; only a failed result without a message gets the generic one.
                if (!result.Success && string.IsNullOrEmpty(result.ErrorMsg))
                {
                    apiResponse.ErrorMsg = "上传错误!";
                    return apiResponse;
                }

                return result;
            }
            catch (Exception e)
            {
                LoggerHelp.Error($"UploadMap error:{e}");
            }
            finally
            {
                if (System.IO.File.Exists(mapConfigPath))
                {
                    System.IO.File.Delete(mapConfigPath);
                }
            }

            // Reached only after an exception, because every path inside the try returns.
            apiResponse.ErrorMsg = "上传错误!";
            return apiResponse;
        }

        //===========================地图相关=======================================


        //---------------------游戏相关---------------------------------------------

        /// <summary>
        /// PerformCheck 在这个源文件里会检查文件完整性 麻烦
        /// </summary>
        /// <param name="operateInfo"></param>
        /// <returns></returns>
        public ApiResponse<object> StartMatchIng(MatchIngOperateInfo operateInfo)
        {
            var apiResponse = new ApiResponse<object>();
            // Matching starts only when both the platform version check and the local file check
            // pass; either failure returns Success false.
            var apiValidate = GameApiComponent.VersionValidate();
            if (!apiValidate.Success)
            {
                // ErrorCode 230001 selects a different notice text from all other version
                // failures, and the notice goes out through WindowManager.
                var msg = apiValidate.ErrorCode == 230001 ? "发现平台新版本，请更新!" : "版本校验异常,请稍候再试";
                WindowManager.Initialize().SendNotice(msg, WebNoticeType.ERROR, 303, true);
                apiResponse.Success = false;

                return apiResponse;
            }

            // PerformCheck gets four fixed flags, and a false result ends the request here without
            // sending a notice.
            var check = GameVerIficate.Initialize().PerformCheck(false, true, false, true);

            if(!check)
            {
                apiResponse.Success = false;
                return apiResponse;
            }

            return WindowManager.Initialize().ProcessGameMatchIng(operateInfo);
        }

        /// <summary>
        /// Fetches one page of rooms for the given version and password filter and copies those
        /// rooms into the net lobby. Without a lobby it returns the default response unchanged.
        /// </summary>
        public ApiResponse<PageRoomInfo> GetGameRoomInfoList(int page, int limit, int version,bool pas)
        {
            var apiResponse = new ApiResponse<PageRoomInfo>();

            try
            {
                if (LoadingProcess.Instance().netLobby == null)
                {
                    return apiResponse;
                }

                // The filter is stored before the ALL check, so choosing ALL still records it and
                // then returns Success with no data and no API call.
                ProgramConstants.FilterVersion = version;
                ProgramConstants.FilterHavePas = pas;
                if (version == (int)PlayGameType.ALL)
                {
                    apiResponse.Success = true;
                    return apiResponse;
                }

                var roomListResponse = GameApiComponent.GetGameRoomInfoListV2(page, limit, version, Convert.ToInt32(pas));
                if (roomListResponse.Success)
                {
                    // The lobby's room list is cleared before parsing, so a page that fails to
                    // parse leaves the lobby with no rooms from this call.
                    LoadingProcess.Instance().netLobby.ClearGameRoomInfo();

                    var roomInfos = JsonConvert.DeserializeObject<PageRoomInfo>(roomListResponse.Data);
                    if (roomInfos != null)
                    {
                        if (roomInfos.List.Count > 0)
                        {
                            // Rooms are added on a background task, so the response can return
                            // before the lobby holds them. Rooms without a ChannelName are
                            // skipped.
                            Task.Run(() =>
                            {
                                foreach (GameRoomInfo item in roomInfos.List)
                                {
                                    if (item.ChannelName != null)
                                    {
                                        LoadingProcess.Instance().netLobby.AddHostedNetGameInfo(item);
                                    }
                                }
                            });
                            // Data is set only for a non-empty page; an empty page still returns
                            // Success with Data unset.
                            apiResponse.Data = roomInfos;
                        }
                    }
                }
                else
                {
                    apiResponse.ErrorMsg = "获取失败,请稍后再试!";
                }

                apiResponse.Success = roomListResponse.Success;
                apiResponse.StatusCode = roomListResponse.StatusCode;
                // For a 401 status the error code becomes 401; otherwise the API's own error code
                // is kept.
                apiResponse.ErrorCode = (roomListResponse.StatusCode == HttpStatusCode.Unauthorized) ? (int)roomListResponse.StatusCode : roomListResponse.ErrorCode;
            }
            catch (Exception e)
            {
                apiResponse.Success = false;
                apiResponse.ErrorMsg = "获取失败";
                LoggerHelp.Error($"GetGameRoomInfoList error:{e}");
            }
            return apiResponse;
        }

        /// <summary>
        /// Looks up one room by its number, always as a TS room, and adds the parsed room to the
        /// net lobby.
        /// </summary>
        public ApiResponse<GameRoomInfo> GetRoomDetail(string roomNo)
        {
            var apiResponse = new ApiResponse<GameRoomInfo>();

            try
            {
                var roomDetailResponse = GameApiComponent.GetGameRoomDetail(roomNo, PlayGameType.TS);
                if (roomDetailResponse.Success && roomDetailResponse.Data != null)
                {
                    var data = JsonConvert.DeserializeObject<GameRoomInfo>(roomDetailResponse.Data);
                    apiResponse.Data = data;
                    apiResponse.Success = roomDetailResponse.Success;
                    LoadingProcess.Instance().netLobby.AddHostedNetGameInfo(data);
                }
                else
                {
                    apiResponse.ErrorMsg = "当前房间号不存在";
                    apiResponse.Success = false;
                }

                apiResponse.StatusCode = roomDetailResponse.StatusCode;
                // Uses the same 401 rule as GetGameRoomInfoList.
                apiResponse.ErrorCode = (roomDetailResponse.StatusCode == HttpStatusCode.Unauthorized) ? (int)roomDetailResponse.StatusCode : roomDetailResponse.ErrorCode;
            }
            catch (Exception e)
            {
                apiResponse.Success = false;
                apiResponse.ErrorMsg = "当前房间号不存在";
                LoggerHelp.Error($"GetGameRoomInfoList error:{e}");
            }
            return apiResponse;
        }

        public async Task<ApiResponse<object>> JoinGame(JoinGameInfo joinGameInfo)
        {
            return await WindowManager.Initialize().JoinGame(joinGameInfo);
        }

        /// <summary>
        /// Joins the API's map record for a SHA1 with the requested mode, the game version and the
        /// local download state. When the API returns no record, the empty response goes back and
        /// the result of the local check is dropped.
        /// </summary>
        public ApiResponse<UseMapInfo> GetMap(string mapSha1,string model,int gameVersion)
        {
            var apiResponse = new ApiResponse<UseMapInfo>();

            // The local check runs before the API call; before the net lobby exists the map counts
            // as not downloaded.
            var isDownload = LoadingProcess.Instance().netLobby?.gameLobby.VerifyMapInfo(mapSha1, model, false, true, true, 2) ?? false;
            var response =  GameApiComponent.GetMapBySha1(mapSha1);

            if (response != null && response.Data != null)
            {
                response.Data.LastModel = model;
                response.Data.GameVersion = gameVersion;
                response.Data.IsDownload = isDownload;

                return response;
            }

            return apiResponse;
        }

        public ApiResponse<object> CancelQuickJoin()
        {
            // Only clears the quick-join flag in ProgramConstants, and the call always reports
            // success.
            ProgramConstants.QuickJoinJame = false;
            return new ApiResponse<object> { Success = true };
        }
        //---------------------游戏相关---------------------------------------------
    }
}
