/*
 * Static wrappers that forward messages at four levels to a single NLog logger.
 */
using NLog;

namespace ClientCore
{
    /// <summary>
    /// 日志帮助类：写入 NLog，目标由客户端的 nlog.config 决定
    /// </summary>
    public static class LoggerHelp
    {
        /// <summary>
        /// Every message goes out under the logger name "ClientCore", so NLog rules that filter by
        /// that name apply to all of them.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("ClientCore");

        public static void Debug(string message)
        {
            logger.Debug(message);
        }

        public static void Info(string message)
        {
            logger.Info(message);
        }

        public static void Warn(string message)
        {
            logger.Warn(message);
        }

        public static void Error(string message)
        {
            logger.Error(message);
        }
    }
}
