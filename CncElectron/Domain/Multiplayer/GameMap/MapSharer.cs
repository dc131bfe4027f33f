/*
 * Packs the given files into one password-protected zip file, creating the target folder first.
 */
using Ionic.Zip;
using System.Collections.Generic;
using System.IO;

namespace CncElectron.Domain.Multiplayer.GameMap
{
    /// <summary>
    /// 把地图与配置文件打成带密码的压缩包
    /// </summary>
    public static class MapSharer
    {
        public static void CreateZipFile(List<string> files, string zipFilePath, string password)
        {
            // The full path is taken first, so a bare file name still yields the current folder
            // instead of an empty directory name.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(zipFilePath)));
            using (ZipFile zip = new ZipFile())
            {
                // The password is set before any file is added, so that each added entry is
                // encrypted with it.
                zip.Password = password;
                foreach (string file in files)
                {
                    // The empty archive folder puts every file at the root of the zip, so two
                    // files with the same name in different folders would collide.
                    zip.AddFile(file, "");
                }
                zip.Save(zipFilePath);
            }
        }
    }
}
