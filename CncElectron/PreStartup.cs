/*
 * Prepares the client before start-up. CheckPermissions exits the process when the client folder
 * is not writable. Initialize loads constants and user settings, creates the data folders, derives
 * a device id and reads the game path. Settings are loaded before GamePath is read, so the order
 * of these steps matters.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using ClientCore;
using ClientCore.FileUtils;
using ClientCore.Settings;
using CncElectron.Domain.Multiplayer.GameNet;

namespace CncElectron
{
    /// <summary>
    /// 客户端启动前的准备：目录权限检查，读取定义与设置，创建数据目录，设备标识与游戏目录
    /// </summary>
    internal static class PreStartup
    {
        /// <summary>
        /// 客户端目录必须可写（设置、资源解压、游戏数据），否则提示后退出
        /// </summary>
        public static void CheckPermissions()
        {
            try
            {
                // A throwaway file is written and then deleted. If either step fails, the folder
                // and the error are printed and the process exits with code 1.
                string testFile = ProgramConstants.ClientPath + "permission.tmp";
                File.WriteAllText(testFile, string.Empty);
                File.Delete(testFile);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"客户端目录 {ProgramConstants.ClientPath} 没有写入权限，请以管理员身份运行或将客户端移到可写的目录：{ex.Message}");
                Environment.Exit(1);
            }
        }

        public static void Initialize(StartupParams parameters)
        {
            LoggerHelp.Info($"启动参数 NoAudio:{parameters.NoAudio} MultipleInstanceMode:{parameters.MultipleInstanceMode} 其他:{string.Join(" ", parameters.UnknownStartupParams)}");
            MainClientConstants.Initialize();
            // UserIniSettings takes its file name from ClientConfiguration, and reading GamePath
            // below needs these settings loaded.
            UserIniSettings.Initialize(ClientConfiguration.Instance.SettingsIniName);

            // CreateDirectory does nothing for folders that already exist.
            Directory.CreateDirectory(ProgramConstants.ClientUserFilesPath);
            Directory.CreateDirectory(ProgramConstants.UserGameDataFilesPath);
            Directory.CreateDirectory(ProgramConstants.GameConfigDataFilesPath);

            // The first non-loopback interface with a non-empty address is used. With none, the id
            // rests on the machine name alone, and it stays the same across runs while both inputs
            // stay unchanged.
            string macAddress = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(a => a.Length > 0) ?? string.Empty;
            ProgramConstants.DeveiceId = Utilities.CalculateSha1ForString(Environment.MachineName + macAddress);

            // Backslashes in the stored path become forward slashes.
            ProgramConstants.GamePath = UserIniSettings.Instance.GamePath.Value.Replace('\\', '/');

            NetPlayerCountTask.InitializeService();
        }
    }
}
