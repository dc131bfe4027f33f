/*
 * Reads one map file once, in the constructor, into read-only properties: its content hash, the
 * [Basic] fields, the game-mode list and up to eight starting points turned into preview-relative
 * positions. The preview picture path is fixed beside the map file, and MapPreviewExtractor is
 * asked to write that picture only when no file exists there. PreviewPath is set whether or not
 * extraction succeeds. ParseRectangle is shared with the extractor to read the four-number
 * rectangles used by [Map] and [Preview].
 */
using ClientCore.FileUtils;
using System;
using System.Collections.Generic;
using System.IO;

namespace CncElectron.Domain.Multiplayer.GameMap
{
    /// <summary>
    /// 一张地图：名称、作者、模式与配置状态取自 [Basic]，出生点取自 [Waypoints] 0-7，
    /// 预览图为地图旁的同名 png，没有时从地图的 [PreviewPack] 生成
    /// </summary>
    public class Map
    {
        /// <summary>
        /// 等距格子在预览图上的像素宽高
        /// </summary>
        private const int CellWidth = 48;
        private const int CellHeight = 24;

        public Map(string path, bool isCustomMap)
        {
            CompleteFilePath = Path.GetFullPath(path);
            IsCustomMap = isCustomMap;
            // The hash comes from the file bytes, so two copies of the same map in different
            // folders get the same SHA1; MapLoader looks maps up by this value.
            SHA1 = Utilities.CalculateSha1ForFile(path);
            IniFile mapIni = new IniFile(path);
            Name = mapIni.GetStringValue("Basic", "Name", Path.GetFileNameWithoutExtension(path));
            Author = mapIni.GetStringValue("Basic", "Author", "");
            // A value such as "Battle, Duel," becomes ["Battle", "Duel"]; an absent key gives an
            // empty array, and such a map joins no game mode.
            GameModes = mapIni.GetStringValue("Basic", "GameMode", "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            ConfigStatus = mapIni.GetIntValue("Basic", "ConfigStatus", (int)MapConfigStatus.NONE);
            startingLocations = GetStartingLocations(mapIni);
            // The player limit is simply how many consecutive waypoints 0 to 7 were read, so it is
            // at most 8 and is 0 when the rectangles are missing.
            MaxPlayers = startingLocations.Count;
            PreviewPath = Path.ChangeExtension(path, ".png");
            // An existing png is reused as is and is never regenerated from the map, even when the
            // map file later changes.
            if (!File.Exists(PreviewPath))
            {
                MapPreviewExtractor.ExtractMapPreview(mapIni, PreviewPath);
            }
        }

        public string Name { get; }

        public string Author { get; }

        public string SHA1 { get; }

        public string[] GameModes { get; }

        public int MaxPlayers { get; }

        /// <summary>
        /// MapConfigStatus 的值
        /// </summary>
        public int ConfigStatus { get; }

        public bool IsCustomMap { get; }

        public string CompleteFilePath { get; }

        public string PreviewPath { get; }

        /// <summary>
        /// 出生点在预览图上的位置，x、y 为占预览图宽高的比例（0-1）
        /// </summary>
        public List<NewPointInfo> startingLocations { get; }

        public bool isDownload { get; set; }

        public string PreviewBase64 { get; set; }

        /// <summary>
        /// 路点值为 Y*1000+X；[Map] Size 与 LocalSize 为 "左,上,宽,高"，LocalSize 是预览图显示的区域
        /// </summary>
        private static List<NewPointInfo> GetStartingLocations(IniFile mapIni)
        {
            var locations = new List<NewPointInfo>();
            int[] size = ParseRectangle(mapIni.GetStringValue("Map", "Size", ""));
            int[] localSize = ParseRectangle(mapIni.GetStringValue("Map", "LocalSize", ""));
            // Without both rectangles, or with an empty visible area, the list stays empty; the
            // divisions below would otherwise divide by zero.
            if (size == null || localSize == null || localSize[2] <= 0 || localSize[3] <= 0)
            {
                return locations;
            }
            // Reading stops at the first waypoint that is missing or not a number, so a gap at
            // index 2 hides waypoints 3 to 7.
            for (int i = 0; i < 8; i++)
            {
                if (!int.TryParse(mapIni.GetStringValue("Waypoints", i.ToString(), null), out int cell))
                {
                    break;
                }
                // A cell value of 30040 gives x = 40 and y = 30.
                int x = cell % 1000;
                int y = cell / 1000;
                // With Size "0,0,50,40", LocalSize "2,5,46,30" and cell 30040: pixelX = 59*48/2 -
                // 96 = 1320 and pixelY = 19*24/2 - 120 = 108, so the stored point is 1320/2208 ≈
                // 0.598 and 108/720 = 0.15.
                double pixelX = (x - y + size[2] - 1) * CellWidth / 2 - localSize[0] * CellWidth;
                double pixelY = (x + y - size[2] - 1) * CellHeight / 2 - localSize[1] * CellHeight;
                locations.Add(new NewPointInfo { X = pixelX / (localSize[2] * CellWidth), Y = pixelY / (localSize[3] * CellHeight) });
            }
            return locations;
        }

        /// <summary>
        /// Accepts exactly four comma-separated integers, allowing spaces around each; any other
        /// count or any non-number gives null, and so does an empty string, because it splits into
        /// a single part.
        /// </summary>
        internal static int[] ParseRectangle(string value)
        {
            string[] parts = value.Split(',');
            int[] rectangle = new int[4];
            if (parts.Length != 4)
            {
                return null;
            }
            for (int i = 0; i < 4; i++)
            {
                if (!int.TryParse(parts[i].Trim(), out rectangle[i]))
                {
                    return null;
                }
            }
            return rectangle;
        }
    }
}
