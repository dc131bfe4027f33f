/*
 * Backs the login page: reads basic machine information through WMI, switches the environment,
 * records a successful login and starts a repair tool. The login action passes the session to
 * WindowManager first and then stores the user id in the user settings file. Each of these steps
 * is guarded, so a failure is logged rather than thrown. The repair action first extracts the tool
 * from the game tools archive when it is missing, then starts it.
 */
using CncElectron.Domain;
using CncElectron.Entities;
using CncElectron.Entities.Response;
using ClientCore;
using ClientCore.Settings;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;

namespace CncElectron.Controllers
{
    public class LoginController : Controller
    {
        public IActionResult Index()
        {
            ViewData["version"] = Program.StartTime;
            return View();
        }
        /// <summary>
        /// Fields are filled in the order CPU, memory, OS. An exception stops at that point, and
        /// the partly filled object is still returned.
        /// </summary>
        public ComputerInfoDTO GetOS()
        {
            var response = new ComputerInfoDTO() { };
            try
            {
                //CPU
                using ManagementClass cpu = new ManagementClass("Win32_Processor");
                using ManagementObjectCollection moc = cpu.GetInstances();
                // Each processor overwrites Cpu, so on a machine with several processors the name
                // of the last one is kept.
                foreach (ManagementObject mo in moc)
                {
                    response.Cpu = mo["Name"].ToString();
                }
                //内存
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher();      //用于查询一些如系统信息的管理对象  
                searcher.Query = new SelectQuery("Win32_PhysicalMemory", "", new string[] { "Capacity" });//设置查询条件  
                using ManagementObjectCollection collection = searcher.Get();                   //获取内存容量  
                using ManagementObjectCollection.ManagementObjectEnumerator em = collection.GetEnumerator();

                long capacity = 0;
                // Capacity is added up in bytes over all memory modules; modules with a null value
                // are skipped.
                while (em.MoveNext())
                {
                    ManagementBaseObject baseObj = em.Current;
                    if (baseObj.Properties["Capacity"].Value != null)
                    {
                        capacity += long.Parse(baseObj.Properties["Capacity"].Value.ToString());
                    }
                }
                // Integer division cuts the total down to whole gigabytes, e.g. 17179869184 bytes
                // gives 16GB, and a total of 1.5 GB would show as 1GB.
                response.Memory = (capacity / 1024 / 1024 / 1024).ToString() + "GB";

                //操作系统类型
                response.Os = RuntimeInformation.OSDescription;
            }
            catch(Exception e)
            {
                LoggerHelp.Error($"GetOS error:{e}");
            }

            return response;
        }


        public void CheangeEnv(string env)
        {
            Config.Initialize().ChangeEnv(env);
        }


        /// <summary>
        /// Headers arrives as a JSON string and is parsed into a dictionary. A parse failure goes
        /// to the outer catch, and Success keeps its initial value.
        /// </summary>
        [HttpPost]
        public ApiResponse<object> LoginSuccess([FromBody]LoginInfo loginSuccessInfo)
        {
            var apiResponse = new ApiResponse<object>();


            try
            {
                if (loginSuccessInfo != null)
                {
                    var newLogin = new LoginSuccessInfo()
                    {
                        NickName = loginSuccessInfo.NickName,
                        Avatar = loginSuccessInfo.Avatar,
                        UserId = loginSuccessInfo.UserId,
                        Token = loginSuccessInfo.Token,
                        Headers = JsonConvert.DeserializeObject<Dictionary<string, string>>(loginSuccessInfo.Headers),
                        IsAnchor = loginSuccessInfo.IsAnchor,
                        CustomField = loginSuccessInfo.CustomField
                    };

                    apiResponse.Success = WindowManager.Initialize().LoginSuccess(newLogin);

                    // Saving the user id has its own try, so a settings failure is only logged and
                    // does not change the Success value already set from WindowManager.
                    try
                    {
                        UserIniSettings.Initialize(ClientConfiguration.Instance.SettingsIniName);
                        UserIniSettings.Instance.UserId.Value = loginSuccessInfo.UserId.ToString();
                        UserIniSettings.Instance.SaveSettings(false);
                    }
                    catch(Exception e)
                    {
                        LoggerHelp.Error($"LoginSuccess save userInfo error:{e}");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"LoginSuccess error:{ex}");
            }

            return apiResponse;
        }
        public void Repair()
        {
            try
            {
                //判断是否存在哥修复程序   不存在解压
                var repairToolPath = ProgramConstants.GetBaseResourcePath() + ProgramConstants.RepairTool;
                if (!System.IO.File.Exists(repairToolPath))
                {
                    // Extracts the game tools archive into the base resource folder when the
                    // repair tool is not there yet.
                    GameVerIficate.Initialize().ExtractZipFile(ProgramConstants.GetGameToolPath(), ProgramConstants.GetBaseResourcePath(), false);
                }

                Process p = new Process();
                // FileName is only the tool name. With UseShellExecute true, Process looks for the
                // executable in WorkingDirectory, which is set to the resource folder with its
                // slashes turned into backslashes.
                p.StartInfo.FileName = ProgramConstants.RepairTool;
                p.StartInfo.WorkingDirectory = ProgramConstants.GetBaseResourcePath().Replace("/", "\\");
                p.StartInfo.UseShellExecute = true;
                p.Start();
            }
            catch(Exception ex)
            {
                LoggerHelp.Error($"Error ClicktorOpen  ,msg:{ex}");
            }
        }
    }
}
