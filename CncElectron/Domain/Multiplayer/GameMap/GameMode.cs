/*
 * Holds one game mode name and the maps that list it; MapLoader fills Maps, so a map naming
 * several modes appears in several of these lists.
 */
using System.Collections.Generic;

namespace CncElectron.Domain.Multiplayer.GameMap
{
    /// <summary>
    /// 一个游戏模式及支持它的地图
    /// </summary>
    public class GameMode
    {
        public GameMode(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<Map> Maps { get; } = new List<Map>();
    }
}
