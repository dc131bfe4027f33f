/*
 * Hashing helpers that return SHA1 digests as lowercase hex for a file, a string or a whole folder
 * tree, plus reading a file as Base64.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ClientCore.FileUtils
{
    /// <summary>
    /// 文件与文本的 SHA1（小写十六进制）及图片的 Base64
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// 文件不存在时返回空字符串
        /// </summary>
        public static string CalculateSha1ForFile(string path)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            using (var stream = File.OpenRead(path))
            {
                return Convert.ToHexStringLower(SHA1.HashData(stream));
            }
        }

        public static string CalculateSha1ForString(string str)
        {
            // The string is hashed as UTF-8 bytes, so equal text gives the same digest on every
            // platform.
            return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(str)));
        }

        /// <summary>
        /// 文件夹的 SHA1：按相对路径排序，对每个“相对路径:文件SHA1”拼接后的文本求 SHA1
        /// </summary>
        public static string RecursiveCheckHash(string directory)
        {
            // Paths are made relative, given forward slashes and sorted ordinally, so the digest
            // depends on neither the OS nor the enumeration order; e.g. files a.txt and sub/b.txt
            // give the text "a.txt:<hash>\nsub/b.txt:<hash>". An empty folder hashes the empty
            // string, and a missing folder makes GetFiles throw.
            var files = Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
                .Select(file => Path.GetRelativePath(directory, file).Replace('\\', '/'))
                .OrderBy(file => file, StringComparer.Ordinal)
                .Select(file => file + ":" + CalculateSha1ForFile(Path.Combine(directory, file)));
            return CalculateSha1ForString(string.Join("\n", files));
        }

        /// <summary>
        /// 图片文件内容的 Base64，文件不存在时返回空字符串
        /// </summary>
        public static string ImgToBase64String(string path)
        {
            return File.Exists(path) ? Convert.ToBase64String(File.ReadAllBytes(path)) : string.Empty;
        }
    }
}
