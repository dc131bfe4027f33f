// Stand-in for GeneralUpdate's ClientStrategy: installs the downloaded packages and starts the update tool.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GeneralUpdate.ClientCore.Models;

namespace GeneralUpdate.ClientCore.Strategys
{
    /// <summary>
    /// Unpacks each package into InstallPath and starts the update tool AppName found there with the parameters.
    /// </summary>
    public class ClientStrategy
    {
        internal void Unpack(string package, ClientParameter parameter)
        {
            try
            {
                ZipFile.ExtractToDirectory(package, InstallPath(parameter), true);
            }
            finally
            {
                File.Delete(package);
            }
        }

        /// <summary>
        /// The tool (runnable as an .exe is on Windows) gets each parameter as one Name=value argument, InstallPath as
        /// this system writes it.
        /// </summary>
        internal void StartUpdateTool(ClientParameter parameter)
        {
            string installPath = InstallPath(parameter);
            string tool = Directory.GetFiles(installPath).FirstOrDefault(a => Path.GetFileNameWithoutExtension(a) == parameter.AppName);
            if (tool == null)
            {
                throw new FileNotFoundException($"update tool {parameter.AppName} not found in {installPath}");
            }
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(tool, File.GetUnixFileMode(tool) | UnixFileMode.UserExecute);
            }
            var startInfo = new ProcessStartInfo(tool) { WorkingDirectory = installPath };
            foreach (var property in typeof(ClientParameter).GetProperties())
            {
                startInfo.ArgumentList.Add(property.Name + "=" + (property.Name == nameof(ClientParameter.InstallPath) ? installPath : property.GetValue(parameter)));
            }
            Process.Start(startInfo);
        }

        /// <summary>
        /// The caller writes InstallPath with backslashes; elsewhere than on Windows they are turned back into '/'.
        /// </summary>
        private static string InstallPath(ClientParameter parameter)
        {
            return Path.DirectorySeparatorChar == '\\' ? parameter.InstallPath : parameter.InstallPath.Replace('\\', '/');
        }
    }
}
