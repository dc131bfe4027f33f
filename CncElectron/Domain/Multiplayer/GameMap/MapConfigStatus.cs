namespace CncElectron.Domain.Multiplayer.GameMap
{
    /// <summary>
    /// 地图附带配置文件的类型，写在地图文件 [Basic] ConfigStatus
    /// </summary>
    public enum MapConfigStatus
    {
        NONE = 0,
        TS = 1,
        ARE = 2
    }
}
