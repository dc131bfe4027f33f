/*
 * Keeps the idents of ignored users. IsIgnored treats a null or empty ident as not ignored and
 * matches idents exactly, case included.
 */
using System.Collections.Generic;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// 本地保存的其他用户数据：被屏蔽的用户
    /// </summary>
    public class NetUserData
    {
        /// <summary>
        /// 被屏蔽用户的ident
        /// </summary>
        public List<string> IgnoreList { get; } = new List<string>();

        public bool IsIgnored(string ident)
        {
            return !string.IsNullOrEmpty(ident) && IgnoreList.Contains(ident);
        }
    }
}
