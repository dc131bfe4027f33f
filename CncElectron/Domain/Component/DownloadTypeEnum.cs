namespace CncElectron.Domain.Component
{
    /// <summary>
    /// DownLoadUtil 的下载种类：地图压缩包、回放压缩包、回放源数据
    /// </summary>
    public enum DownloadTypeEnum
    {
        Map,
        Replay,
        GameBin
    }
}
