/*
 * Serves the details and match pages and two endpoints. One checks the client version before
 * asking the window manager to start or ready a game, and the other returns the lobby's
 * joined-room info; failures are logged and answered with a default response.
 */
using CncElectron.Domain;
using CncElectron.Domain.Component;
using CncElectron.Entities.Response;
using ClientCore;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace CncElectron.Controllers
{
    public class DetailsController : Controller
    {
        public IActionResult Index()
        {
            // Both views receive Program.StartTime under the "version" key.
            ViewData["version"] = Program.StartTime;
            return View();
        }

        public IActionResult Match()
        {
            ViewData["version"] = Program.StartTime;
            return View();
        }

        /// <summary>
        /// 开始比赛/已准备
        /// true 开始比赛,false 已准备
        /// </summary>
        public async Task<ApiResponse<object>> ReadyOrStartGame(bool status = true)
        {
            try
            {
                // The version is checked on every call, before any start request is sent. Error
                // code 230001 selects the update prompt and any other failure the generic retry
                // message, both shown as notices with hint code 303.
                var verCheck = GameApiComponent.VersionValidate();
                if (!verCheck.Success)
                {
                    string msg =  verCheck.ErrorCode == 230001 ? "发现平台新版本，请更新!" : "版本校验异常,请稍候再试";
                    WindowManager.Initialize().SendNotice(msg, hintCode: 303);
                    return new ApiResponse<object>() { Success = false };
                }
                return await WindowManager.Initialize().StartGame(new StartGame { Status = status });
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"ReportMapInfo error:{ex}");
            }
            // Reached only after an exception, so the response carries just its default values.
            return new ApiResponse<object>();
        }

        /// <summary>
        /// 获取比赛房间信息
        /// </summary>
        public ApiResponse<GameRoomInfo> GetMatchingRoomInfo()
        {
            try
            {
                // Returns whatever room the lobby currently holds, with Success true even when
                // that is null. An exception while reading it is logged and a default response is
                // returned.
                return new ApiResponse<GameRoomInfo>
                {
                    Data = LoadingProcess.Instance().netLobby.JoinRoomInfo,
                    Success = true
                };
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"GetMatchingRoomInfo error:{ex}");
            }
            return new ApiResponse<GameRoomInfo>();
        }
    }
}
