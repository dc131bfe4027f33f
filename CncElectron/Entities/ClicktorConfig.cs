namespace CncElectron.Entities
{
    /// <summary>
    /// Auto-click settings; the defaults below apply when no saved config overrides them.
    /// </summary>
    public class ClicktorConfig
    {
        /// <summary>
        /// Number of clicks fired per trigger, default 5.
        /// </summary>
        public int ClickCounts { get; set; } = 5;
        /// <summary>
        /// 是否使用连点器
        /// </summary>
        public bool LinkageMode { get; set; } = true;
        /// <summary>
        /// 热键
        /// </summary>
        public int HotKeyCode { get; set; } = 160;
        /// <summary>
        /// 点击间隔 多少毫秒
        /// </summary>
        public int ClickInterval = 10;

        /// <summary>
        /// 自动识别
        /// </summary>
        public bool AutoDetect { get; set; } = true;

        /// <summary>
        /// 自动识别间隔 多少毫秒
        /// </summary>
        public int AutoDetectInterval = 5000;
    }
}
