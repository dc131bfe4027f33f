// Stand-in for the platform's servers: the map catalogue (list, details, presets, reports, uploads, authors) and its archives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ClientCore;
using ClientCore.FileUtils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public partial class Platform
    {
        private readonly List<MapEntry> maps = new List<MapEntry>();
        private readonly HashSet<(long UserId, long MapId)> mapReports = new HashSet<(long, long)>();
        private readonly Dictionary<long, string> authorApplications = new Dictionary<long, string>();

        private class MapEntry
        {
            public long Id;
            public string Sha1;
            public string Name;
            public string Author;
            public string Version = "1.0";
            public string Description;
            public List<string> Modes;
            public List<string> Labels;
            public int MaxPlayers;
            public int Category;
            public int GameVersion;
            public int TestStatus;
            public bool IsPrivate;
            public long OwnerId;
            public long CreateTime;
            public long UpdateTime;
            public JArray Preset;
            public string PreviewBase64;
        }

        /// <summary>
        /// The seed's maps: each gets its map text, an archive holding it (password from its SHA1) and a preview. The SHA1 is
        /// the map text's, as the client hashes the downloaded file.
        /// </summary>
        private void MakeMaps()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            foreach (var seedMap in seed.Maps)
            {
                string text = MapText(seedMap);
                var entry = new MapEntry
                {
                    Id = maps.Count + 1,
                    Sha1 = Utilities.CalculateSha1ForString(text),
                    Name = seedMap.Name,
                    Author = seedMap.Author,
                    Description = seedMap.Description,
                    Modes = seedMap.Modes,
                    Labels = seedMap.Labels,
                    MaxPlayers = seedMap.MaxPlayers,
                    Category = seedMap.Category,
                    GameVersion = seedMap.GameVersion,
                    TestStatus = 3,
                    CreateTime = now - maps.Count * 86400,
                    UpdateTime = now,
                    Preset = seedMap.Preset ?? new JArray(),
                    PreviewBase64 = seed.MapPreview
                };
                SaveMapFiles(entry, Encoding.UTF8.GetBytes(text), null, Convert.FromBase64String(seed.MapPreview));
                maps.Add(entry);
            }
        }

        /// <summary>
        /// A minimal map: [Basic] with name, author, modes and player count, the map size, and one waypoint per start.
        /// </summary>
        private static string MapText(SeedMap map)
        {
            var text = new StringBuilder($"; {map.Name}, a map of the platform stand-in\r\n[Basic]\r\nName={map.Name}\r\nAuthor={map.Author}\r\n");
            text.Append($"GameMode={string.Join(",", map.Modes)}\r\nMinPlayer=2\r\nMaxPlayer={map.MaxPlayers}\r\n\r\n");
            text.Append("[Map]\r\nSize=0,0,40,40\r\nLocalSize=2,4,36,32\r\n\r\n[Waypoints]\r\n");
            for (int i = 0; i < map.MaxPlayers; i++)
            {
                text.Append($"{i}={(8 + i / 2 * 24) * 1000 + 8 + i % 2 * 24}\r\n");
            }
            return text.ToString();
        }

        /// <summary>
        /// The map's archive at redwar/map/prod/{sha1}.zip (the uploaded one, or {sha1}.map zipped with the map password)
        /// and its preview at redwar/map/prod/{sha1}.png.
        /// </summary>
        private void SaveMapFiles(MapEntry entry, byte[] mapBytes, byte[] archive, byte[] preview)
        {
            string folder = Path.Combine(FilesPath, "redwar/map/prod");
            if (archive != null)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, entry.Sha1 + ".zip"), archive);
            }
            else
            {
                SaveZip($"redwar/map/prod/{entry.Sha1}.zip", UniversalUtil.GetMapPassword(entry.Sha1), new Dictionary<string, byte[]> { [entry.Sha1 + ".map"] = mapBytes });
            }
            if (preview != null)
            {
                File.WriteAllBytes(Path.Combine(folder, entry.Sha1 + ".png"), preview);
                entry.PreviewBase64 = Convert.ToBase64String(preview);
            }
        }

        /// <summary>
        /// A catalogue entry as MapDetail reads it; activityNum counts the rooms now on the map.
        /// </summary>
        private object MapView(MapEntry map, string baseUrl)
        {
            return new
            {
                id = map.Id.ToString(),
                name = map.Name,
                mapUrl = $"{baseUrl}redwar/map/prod/{map.Sha1}.zip",
                version = map.Version,
                category = map.Category,
                source = map.OwnerId == 0 ? 1 : 2,
                remark = string.Join(",", map.Labels),
                imageUrl = $"{baseUrl}redwar/map/prod/{map.Sha1}.png",
                createTime = map.CreateTime,
                updateTime = map.UpdateTime,
                mapSha1 = map.Sha1,
                author = map.Author,
                maxPlayerNum = map.MaxPlayers,
                description = map.Description,
                activityNum = rooms.Values.Count(a => (string)a["mapSha1"] == map.Sha1),
                isDownload = false,
                previewBase64 = map.PreviewBase64,
                lastModel = map.Modes.FirstOrDefault(),
                gold = 0,
                testStatus = map.TestStatus,
                gameVersion = map.GameVersion,
                models = map.Modes,
                labels = map.Labels
            };
        }

        /// <summary>
        /// The map of that SHA1 that the caller may see: a public one, or a private one of its own.
        /// </summary>
        private MapEntry FindMap(string sha1, long userId)
        {
            return maps.Find(a => a.Sha1 == sha1 && (!a.IsPrivate || a.OwnerId == userId));
        }

        private void MapMapApi(WebApplication app)
        {
            Api.Get(app, "battlecenter/redwar/map/v1/list", call =>
            {
                string model = call.Str("model"), key = call.Str("key"), label = call.Str("label"), sort = call.Str("sort");
                int category = call.Int("category"), playerNum = call.Int("playerNum");
                lock (locker)
                {
                    var found = maps.Where(a => call.Int("isPrivate") == 1 ? a.IsPrivate && a.OwnerId == call.UserId : !a.IsPrivate)
                        .Where(a => category <= 0 || a.Category == category)
                        .Where(a => string.IsNullOrEmpty(model) || a.Modes.Contains(model))
                        .Where(a => string.IsNullOrEmpty(key) || a.Name.Contains(key, StringComparison.OrdinalIgnoreCase) || a.Author.Contains(key, StringComparison.OrdinalIgnoreCase))
                        .Where(a => string.IsNullOrEmpty(label) || a.Labels.Contains(label))
                        .Where(a => playerNum <= 0 || a.MaxPlayers == playerNum);
                    Func<MapEntry, long> order = call.Int("hot") == 1 || sort == "activityNum" ? a => rooms.Values.Count(r => (string)r["mapSha1"] == a.Sha1)
                        : call.Int("newest") == 1 || sort == "createTime" ? a => a.CreateTime
                        : sort == "maxPlayerNum" ? a => a.MaxPlayers : a => -a.Id;
                    bool ascending = call.Bool("asc") && call.Int("hot") != 1 && call.Int("newest") != 1;
                    var list = (ascending ? found.OrderBy(order) : found.OrderByDescending(order)).ToList();
                    if (sort == "name")
                    {
                        list = ascending ? list.OrderBy(a => a.Name).ToList() : list.OrderByDescending(a => a.Name).ToList();
                    }
                    return Reply.Ok(Api.Page(list, call.Int("pageNum"), call.Int("pageSize"), a => MapView(a, call.BaseUrl)));
                }
            });

            Api.Get(app, "battlecenter/redwar/map/v1/get-map", call =>
            {
                lock (locker)
                {
                    var map = FindMap(call.Str("mapSha1"), call.UserId);
                    return map == null ? Reply.Fail(2101, "地图不存在") : Reply.Ok(MapView(map, call.BaseUrl));
                }
            });

            Api.Get(app, "battlecenter/redwar/map/v1/preset", call =>
            {
                lock (locker)
                {
                    var map = FindMap(call.Str("mapSha1"), call.UserId);
                    return map == null ? Reply.Fail(2101, "地图不存在") : Reply.Ok(map.Preset);
                }
            });

            Api.Get(app, "battlecenter/redwar/map/v1/report-map", call =>
            {
                long mapId = call.Long("mapId");
                lock (locker)
                {
                    if (!maps.Exists(a => a.Id == mapId))
                    {
                        return Reply.Fail(2101, "地图不存在");
                    }
                    if (call.Int("reasonId") <= 0)
                    {
                        return Reply.Fail(2102, "请选择举报原因");
                    }
                    if (!mapReports.Add((call.UserId, mapId)))
                    {
                        return Reply.Fail(2103, "您已举报过该地图");
                    }
                    return Reply.Ok(mapReports.Count(a => a.MapId == mapId));
                }
            });

            Api.Post(app, "battlecenter/redwar/map/v1/upload-map", UploadMap);

            Api.Get(app, "battlecenter/redwar/map/v1/map-author-center", call =>
            {
                int status = call.Int("status");
                lock (locker)
                {
                    var list = maps.Where(a => a.OwnerId == call.UserId && a.IsPrivate == (call.Int("isPrivate") == 1) && (status <= 0 || a.TestStatus == status)).ToList();
                    return Reply.Ok(Api.Page(list, call.Int("page"), call.Int("limit"), a => new
                    {
                        mapId = a.Id,
                        mapName = a.Name,
                        mapVersion = a.Version,
                        description = a.Description,
                        mapUrl = $"{call.BaseUrl}redwar/map/prod/{a.Sha1}.zip"
                    }));
                }
            });

            Api.Post(app, "battlecenter/redwar/user/v1/apply-author", call =>
            {
                if (string.IsNullOrWhiteSpace(call.Str("reason")))
                {
                    return Reply.Fail(2107, "申请理由不能为空");
                }
                lock (locker)
                {
                    if (!authorApplications.TryAdd(call.UserId, call.Str("reason")))
                    {
                        return Reply.Fail(2108, "已提交申请，请等待审核");
                    }
                    return Reply.Ok(new { playerName = call.Str("playerName"), status = 1 });
                }
            });
        }

        /// <summary>
        /// mapId 0 adds a map (a mapFiles part ending in .map is required; its SHA1 is the catalogue's); another mapId edits
        /// the caller's own map. Every part is kept under uploads/maps/{id}; the mapConfig part, when sent, is the map's archive.
        /// </summary>
        private Reply UploadMap(Call call)
        {
            long mapId = call.Long("mapId");
            var files = call.Context.Request.Form.Files;
            IFormFile mapFile = files.FirstOrDefault(a => a.Name == "mapFiles" && a.FileName.EndsWith(".map", StringComparison.OrdinalIgnoreCase));
            if (mapId == 0 && mapFile == null)
            {
                return Reply.Fail(2104, "请上传.map后缀的地图!");
            }
            string sha1 = mapFile == null ? null : Convert.ToHexStringLower(SHA1.HashData(mapFile.OpenReadStream()));
            lock (locker)
            {
                var map = mapId == 0 ? new MapEntry { Id = maps.Max(a => a.Id) + 1, OwnerId = call.UserId, Category = 2, TestStatus = 1, CreateTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Labels = new List<string>() } : maps.Find(a => a.Id == mapId);
                if (map == null)
                {
                    return Reply.Fail(2101, "地图不存在");
                }
                if (map.OwnerId != call.UserId)
                {
                    return Reply.Fail(2106, "只能编辑自己上传的地图");
                }
                if (maps.Exists(a => a.Sha1 == sha1 && a.Id != map.Id))
                {
                    return Reply.Fail(2105, "地图已存在");
                }
                string folder = Path.Combine(FilesPath, "uploads/maps", map.Id.ToString());
                Directory.CreateDirectory(folder);
                foreach (var file in files)
                {
                    using (var stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName))))
                    {
                        file.CopyTo(stream);
                    }
                }
                if (mapFile != null)
                {
                    string mapPath = Path.Combine(folder, Path.GetFileName(mapFile.FileName));
                    var ini = new IniFile(mapPath);
                    map.Sha1 = sha1;
                    map.Name = ini.GetStringValue("Basic", "Name", Path.GetFileNameWithoutExtension(mapPath));
                    map.Modes = ini.GetStringValue("Basic", "GameMode", "Battle").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
                    map.MaxPlayers = ini.GetIntValue("Basic", "MaxPlayer", Enumerable.Range(0, 8).Count(i => ini.GetStringValue("Waypoints", i.ToString(), null) != null));
                    IFormFile config = call.File("mapConfig"), image = call.File("imageFile");
                    SaveMapFiles(map, File.ReadAllBytes(mapPath), config == null ? null : File.ReadAllBytes(Path.Combine(folder, Path.GetFileName(config.FileName))),
                        image == null ? Convert.FromBase64String(map.PreviewBase64 ?? seed.MapPreview) : File.ReadAllBytes(Path.Combine(folder, Path.GetFileName(image.FileName))));
                }
                map.Name = call.Str("name") ?? map.Name;
                map.Author = call.Str("authorName") ?? map.Author;
                map.Version = call.Str("version") ?? map.Version;
                map.Description = call.Str("description") ?? map.Description;
                map.IsPrivate = call.Int("isPrivate", map.IsPrivate ? 1 : 0) == 1;
                map.GameVersion = call.Int("gameVersion", map.GameVersion);
                map.Preset = string.IsNullOrEmpty(call.Str("preset")) ? map.Preset ?? new JArray() : JArray.Parse(call.Str("preset"));
                map.UpdateTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                if (mapId == 0)
                {
                    maps.Add(map);
                }
                return Reply.Ok(new { mapId = map.Id, mapSha1 = map.Sha1 });
            }
        }
    }
}
