using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CncElectron.Domain.Component
{
    /// <summary>
    /// 查找文件
    /// </summary>
    public class FindFileComponent
    {
        /// <summary>
        /// 开始扫描
        /// </summary>
        public static bool Start = true;
        /// <summary>
        /// 查询包含主程序文件的磁盘分区目录
        /// </summary>
        /// <returns></returns>
        public static async Task<List<String>> FindGameFilePath()
        {
            List<String> returnInfo = new List<string>();

            await Task.Run(() =>
            {
                try
                {
                    //查出当前计算机有几个盘符
                    String[] Logicals = Environment.GetLogicalDrives();
                    using (MFTScanner Scanner = new MFTScanner())
                    {
                        foreach (string drive in Logicals)
                        {
                            if (Start == false)
                                return;
                            List<String> myScanFile;
                            try
                            {
                                myScanFile = Scanner.EnumerateFiles(drive).ToList();
                            }
                            catch (Exception ex)
                            {
                                // A drive that cannot be scanned is skipped; the others still are.
                                Console.WriteLine(ex);
                                continue;
                            }
                            foreach (String findFile in myScanFile)
                            {
                                // Skips paths containing '$', "cache" or "Cache" past the first
                                // character, which covers system and cache folders.
                                if (findFile.IndexOf('$') > 0 || findFile.IndexOf("cache") > 0 || findFile.IndexOf("Cache") > 0)
                                {
                                    continue;
                                }
                                // Only the executable itself matches, in any letter case.
                                if (Path.GetFileName(findFile).Equals("gamemd.exe", StringComparison.OrdinalIgnoreCase))
                                {
                                    returnInfo.Add(findFile);return;
                                }
                            }
                            myScanFile.Clear();
                            myScanFile = null;
                        }
                        Logicals = null;
                    }
                }
                catch (Exception ex)
                {
                    // Errors outside a drive's scan are only logged; the caller gets an empty
                    // list, as it would if nothing was found.
                    Console.WriteLine(ex);
                }
            });
            return returnInfo;

        }
    }
}
