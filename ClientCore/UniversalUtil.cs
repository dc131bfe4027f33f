/*
 * Static helpers for the game client: two case-insensitive file-name sets, Unix timestamps,
 * HTML-to-text, RSA decryption, archive passwords and killing processes. The four GameRelatedFiles
 * entries from ClientConfiguration are read once, when the static fields are first initialized, so
 * later configuration changes do not reach the set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ClientCore.FileUtils;

namespace ClientCore
{
    /// <summary>
    /// 通用工具：时间、文本、解密、压缩包密码、进程与游戏目录文件表
    /// </summary>
    public static class UniversalUtil
    {
        /// <summary>
        /// 游戏目录中不被挪走的文件后缀（数据与配置）
        /// </summary>
        public static readonly HashSet<string> IgnoreFileSuffix = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".ini", ".mix", ".map", ".mpr", ".yrm", ".csf", ".txt", ".log", ".dmp", ".png", ".bmp", ".pcx", ".shp", ".wav", ".bik", ".zip", ".bin", ".xdp"
        };

        /// <summary>
        /// 游戏目录中属于游戏本身的文件：游戏、启动器与客户端定义中的文件
        /// </summary>
        public static readonly HashSet<string> GameRelatedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "gamemd.exe", "game.exe", "ra2.exe", "ra2md.exe", "blowfish.dll", "binkw32.dll", "mss32.dll", "patchw32.dll", "ddraw.dll", "Ares.dll", "Ares2.dll", "Syringe.exe",
            ClientConfiguration.Instance.GetGameExecutableName(), ClientConfiguration.Instance.ExtensionsDll,
            ClientConfiguration.Instance.Spawner2XDP, ClientConfiguration.Instance.SpawnerXDP
        };

        /// <summary>
        /// 当前 UTC 时间（Unix 秒）
        /// </summary>
        public static long GetUtcTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// 当前 UTC 时间（Unix 毫秒）
        /// </summary>
        public static long GetUtcTimeMs()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// 去掉 HTML 标签并还原实体，得到纯文本
        /// </summary>
        public static string Html2Text(string html)
        {
            // A null input becomes empty. Tags are stripped before entities are decoded, so
            // "<b>a&amp;b</b>" gives "a&b", but "&lt;i&gt;" comes back as a literal "<i>".
            return WebUtility.HtmlDecode(Regex.Replace(html ?? string.Empty, "<[^>]*>", string.Empty));
        }

        /// <summary>
        /// RSA 解密：privateKey 为 PKCS#8 私钥 DER 的 Base64（openssl pkcs8 -topk8 -nocrypt -outform DER | base64 -w0），
        /// cipherText 为 PKCS#1 v1.5 填充密文的 Base64（openssl pkeyutl -encrypt | base64 -w0），
        /// 返回 UTF-8 明文；密钥或密文无效时返回空字符串
        /// </summary>
        public static string RSADecrypt(string privateKey, string cipherText)
        {
            try
            {
                using (var rsa = RSA.Create())
                {
                    // Invalid Base64 or an unreadable key throws here and lands in the catch
                    // below. The bytes-read count is discarded.
                    rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(privateKey), out _);
                    // The padding has to match the one used to encrypt. A mismatch or a wrong key
                    // makes Decrypt throw rather than return garbage.
                    return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(cipherText), RSAEncryptionPadding.Pkcs1));
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"RSADecrypt error:{ex.Message}");
                // Callers cannot tell this failure apart from a plaintext that was itself empty.
                return string.Empty;
            }
        }

        /// <summary>
        /// 地图与回放压缩包的密码：id（地图 SHA1 或游戏 id）的 SHA1 十六进制文本
        /// </summary>
        public static string GetMapPassword(string id)
        {
            // Hashing makes the password depend only on the id, so the same map or game id always
            // yields the same password.
            return Utilities.CalculateSha1ForString(id);
        }

        /// <summary>
        /// 结束指定名称（不带扩展名）的全部进程
        /// </summary>
        public static void KillGameInstanceByName(List<string> names)
        {
            foreach (var name in names)
            {
                // GetProcessesByName matches names without the ".exe" extension. It can return
                // several processes per name, and each one is killed.
                foreach (var process in Process.GetProcessesByName(name))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        // A failure on one process is only logged, and the loop goes on. Kill does
                        // not wait for exit, so processes may still be ending when this method
                        // returns.
                        LoggerHelp.Warn($"KillGameInstanceByName {name} error:{ex.Message}");
                    }
                }
            }
        }
    }
}
