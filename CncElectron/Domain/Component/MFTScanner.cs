/*
 * Walks a drive's folder tree depth-first, using an explicit stack rather than recursion, and
 * lazily yields each folder's files before its subfolders are visited. A folder whose listing
 * throws is skipped together with its files and everything under it. Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CncElectron.Domain.Component
{
    /// <summary>
    /// 扫描磁盘分区下的全部文件；无权访问或无法读取的目录跳过，不进入链接目录
    /// </summary>
    public class MFTScanner : IDisposable
    {
        /// <summary>
        /// AttributesToSkip 0 also returns hidden and system files, which the default options leave
        /// out.
        /// </summary>
        private readonly EnumerationOptions fileOptions = new EnumerationOptions
        {
            IgnoreInaccessible = true,
            AttributesToSkip = 0
        };

        /// <summary>
        /// Skipping reparse points keeps linked folders out of the walk, so they are never entered.
        /// </summary>
        private readonly EnumerationOptions folderOptions = new EnumerationOptions
        {
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.ReparsePoint
        };

        public IEnumerable<string> EnumerateFiles(string drive)
        {
            var folders = new Stack<string>();
            folders.Push(drive);
            while (folders.Count > 0)
            {
                string folder = folders.Pop();
                string[] files;
                string[] subFolders;
                try
                {
                    files = Directory.GetFiles(folder, "*", fileOptions);
                    subFolders = Directory.GetDirectories(folder, "*", folderOptions);
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (string file in files)
                {
                    yield return file;
                }
                foreach (string subFolder in subFolders)
                {
                    folders.Push(subFolder);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
