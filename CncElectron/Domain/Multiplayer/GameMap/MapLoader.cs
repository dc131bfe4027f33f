/*
 * Loads every .map file from the main Maps folder and then from the custom download folder, builds
 * a Map for each and files it under every game mode it lists, creating modes in first-seen order.
 * Both lists are changed only while holding locker, and loading a path again replaces the earlier
 * entry for that full path. Maps can also be added one at a time later, through LoadCustomMap or
 * by a SHA1 search that reads unloaded custom files. MapLoadingComplete fires once per LoadMaps
 * call, after both folders are done.
 */
using ClientCore;
using ClientCore.FileUtils;
using System;
using System.Collections.Generic;
using System.IO;

namespace CncElectron.Domain.Multiplayer.GameMap
{
    /// <summary>
    /// 读取游戏目录 Maps 下的地图（本体）与 Maps/Custom 下的地图（自定义、下载），按 [Basic] GameMode 分到各模式
    /// </summary>
    public class MapLoader : IDisposable
    {
        /// <summary>
        /// Public field that callers can read directly without taking locker; inside this class it
        /// is changed only under the lock.
        /// </summary>
        public List<GameMode> GameModes = new List<GameMode>();

        /// <summary>
        /// 已读取的全部地图，包括没有模式的
        /// </summary>
        private List<Map> maps = new List<Map>();
        private readonly object locker = new object();

        public event EventHandler MapLoadingComplete;

        public void LoadMaps()
        {
            // Main maps load first, so their modes come first in GameModes; custom maps are
            // flagged by the second argument.
            foreach (string file in GetMapFiles(ProgramConstants.GamePath + "Maps"))
            {
                LoadMap(file, false);
            }
            foreach (string file in GetMapFiles(ProgramConstants.GameMapDownloadPath()))
            {
                LoadMap(file, true);
            }
            LoggerHelp.Info($"LoadMaps maps:{maps.Count},game modes:{GameModes.Count}");
            // Raised even when some files failed, because LoadMap logs and skips a bad file rather
            // than throwing.
            MapLoadingComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 读取（或重新读取）一张自定义地图，例如刚下载解压的地图
        /// </summary>
        public Map LoadCustomMap(string path)
        {
            // Returns null when the file cannot be read; otherwise any earlier map with the same
            // full path is replaced.
            return LoadMap(path, true);
        }

        public Map GetMap(string gameMode, string sha1)
        {
            lock (locker)
            {
                // Needs both a matching mode name and a matching hash; a map that lists no mode is
                // never found here.
                return GameModes.Find(a => a.Name == gameMode)?.Maps.Find(a => a.SHA1 == sha1);
            }
        }

        /// <summary>
        /// 按 SHA1 找地图：先找已读取的，再找自定义地图目录中尚未读取的文件
        /// </summary>
        public Map FindFileGetMap(string sha1)
        {
            lock (locker)
            {
                // Searches all loaded maps, including those without a mode, before any file is
                // hashed.
                Map map = maps.Find(a => a.SHA1 == sha1);
                if (map != null)
                {
                    return map;
                }
            }
            // The lock is not held while hashing, so hashing a whole folder does not block other
            // callers; each file's loaded check is done separately under the lock.
            foreach (string file in GetMapFiles(ProgramConstants.GameMapDownloadPath()))
            {
                bool loaded;
                lock (locker)
                {
                    loaded = maps.Exists(a => a.CompleteFilePath == file);
                }
                // Only unloaded files are hashed, and the first file whose hash matches is loaded
                // and returned.
                if (!loaded && Utilities.CalculateSha1ForFile(file) == sha1)
                {
                    return LoadCustomMap(file);
                }
            }
            return null;
        }

        public string GetMapPrivewBase64(string gameMode, string sha1)
        {
            Map map = GetMap(gameMode, sha1);
            // Gives an empty string, not null, when the map is unknown.
            return map == null ? string.Empty : Utilities.ImgToBase64String(map.PreviewPath);
        }

        public void Dispose()
        {
            // Drops every subscriber before the lists are cleared, so no handler runs against an
            // empty loader.
            MapLoadingComplete = null;
            lock (locker)
            {
                maps.Clear();
                GameModes.Clear();
            }
        }

        private static string[] GetMapFiles(string directory)
        {
            // A missing folder yields no files instead of an exception.
            if (!Directory.Exists(directory))
            {
                return new string[0];
            }
            // Matches the .map extension in any letter case and searches only the top folder.
            return Directory.GetFiles(directory, "*.map", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive });
        }

        private Map LoadMap(string path, bool isCustomMap)
        {
            try
            {
                // The file is parsed before the lock is taken, so slow reading and preview
                // extraction do not hold up other threads.
                var map = new Map(path, isCustomMap);
                lock (locker)
                {
                    // Removing by full path in both lists keeps a reloaded file from appearing
                    // twice; game modes left with no maps are kept.
                    maps.RemoveAll(a => a.CompleteFilePath == map.CompleteFilePath);
                    GameModes.ForEach(a => a.Maps.RemoveAll(b => b.CompleteFilePath == map.CompleteFilePath));
                    maps.Add(map);
                    foreach (string modeName in map.GameModes)
                    {
                        GameMode gameMode = GameModes.Find(a => a.Name == modeName);
                        if (gameMode == null)
                        {
                            gameMode = new GameMode(modeName);
                            GameModes.Add(gameMode);
                        }
                        gameMode.Maps.Add(map);
                    }
                }
                return map;
            }
            catch (Exception ex)
            {
                // Any failure while reading, hashing or extracting only skips this file.
                LoggerHelp.Error($"LoadMap error:{path},{ex}");
            }
            return null;
        }
    }
}
