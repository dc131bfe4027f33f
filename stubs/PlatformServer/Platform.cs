// Stand-in for the platform's servers: the state, versions and updates, uploads, statistics, replays, tunnels and health.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using PlatformServer.Chat;
using ReplayCore.Services;

namespace PlatformServer
{
    /// <summary>
    /// Everything the platform keeps, in memory, computed from the seed and the requests; files live under FilesPath.
    /// </summary>
    public partial class Platform
    {
        private readonly object locker = new object();
        private readonly Random random = new Random();
        private readonly Seed seed;
        private readonly List<object> netDelays = new List<object>();
        private readonly Dictionary<int, int> collects = new Dictionary<int, int>();
        private readonly Dictionary<(long UserId, string GameId), List<short>> replayAssignments = new Dictionary<(long, string), List<short>>();
        private bool replayRelayStarted;
        private int lastUploadId;

        public Platform(Seed seed, string filesPath)
        {
            this.seed = seed;
            FilesPath = filesPath;
            tunnelClients = new int[seed.Tunnels.Count];
            if (Directory.Exists(filesPath))
            {
                Directory.Delete(filesPath, true);
            }
            Directory.CreateDirectory(filesPath);
            MakeFiles();
            MakeMaps();
        }

        public string FilesPath { get; }

        public ChatHub Hub { get; set; }

        public void MapAddresses(WebApplication app)
        {
            MapPlatformApi(app);
            MapRoomApi(app);
            MapMatchApi(app);
            MapMapApi(app);
        }

        /// <summary>
        /// The versions newer than the given one, oldest first, each with its package as UpdateVersionDTO reads it.
        /// </summary>
        private List<(SeedVersion Version, object View)> NewerVersions(Version version, string baseUrl)
        {
            return seed.Versions.Where(a => new Version(a.Version) > version).OrderBy(a => new Version(a.Version))
                .Select(a => (a, (object)new { name = Path.GetFileNameWithoutExtension(updatePackages[a.Version].File), version = a.Version, url = baseUrl + updatePackages[a.Version].File, md5 = updatePackages[a.Version].Md5, pubTime = a.PubTime }))
                .ToList();
        }

        /// <summary>
        /// Keeps every file of the request under uploads/{kind}/{id}/ and answers the id and the names of the parts received.
        /// </summary>
        private List<string> KeepFiles(Call call, string kind, out int id)
        {
            lock (locker)
            {
                id = ++lastUploadId;
            }
            string folder = Path.Combine(FilesPath, "uploads", kind, id.ToString());
            Directory.CreateDirectory(folder);
            var parts = new List<string>();
            foreach (var file in call.Context.Request.HasFormContentType ? call.Context.Request.Form.Files.ToList() : new())
            {
                using (var stream = File.Create(Path.Combine(folder, file.Name + "-" + Path.GetFileName(file.FileName))))
                {
                    file.CopyTo(stream);
                }
                parts.Add(file.Name);
            }
            return parts;
        }

        private void MapPlatformApi(WebApplication app)
        {
            Api.Get(app, "health", call => Reply.Ok(new { status = "UP", online = Hub.OnlineCount }), true);

            Api.Get(app, "battlecenter/redwar/user/v1/online-count", call => Reply.Ok(Hub.OnlineCount), true);

            // The tunnel list, for the client's TunnelHandler: data = [{name, address, port, country, clients, maxClients}],
            // address being this server's host; clients counts the slots of the games now on that tunnel.
            Api.Get(app, "tunnelcenter/tunnel/center/list", call =>
            {
                lock (locker)
                {
                    return Reply.Ok(seed.Tunnels.Select((a, i) => new { name = a.Name, address = call.Context.Request.Host.Host, port = a.Port, country = a.Country, clients = tunnelClients[i], maxClients = a.MaxClients }).ToList());
                }
            }, true);

            Api.Post(app, "battlecenter/redwar/version/v1/validate", call =>
            {
                if (Version.TryParse(call.Context.Request.Headers["app_version_code"], out Version version) && version < new Version(seed.MinVersion))
                {
                    return Reply.Fail(230001, "发现平台新版本，请更新!");
                }
                return Reply.Ok(seed.MinVersion);
            });

            // Read by the client's start-up update check, before anyone logs in.
            Api.Get(app, "battlecenter/redwar/version/v2/validate", call =>
            {
                if (!Version.TryParse(call.Str("version"), out Version version))
                {
                    return Reply.Fail(230002, "版本号无效");
                }
                var newer = NewerVersions(version, call.BaseUrl);
                if (newer.Count == 0)
                {
                    return Reply.Fail(230003, "已是最新版本");
                }
                newer.Reverse();
                return Reply.Ok(new { isForcibly = version < new Version(seed.MinVersion), clientType = newer[0].Version.ClientType, updateVersions = newer.Select(a => a.View).ToList() });
            }, true);

            // Read by the update library, which sends no login headers.
            Api.Get(app, "battlecenter/redwar/version/v1/update-info", call =>
            {
                return Version.TryParse(call.Str("version"), out Version version) ? Reply.Ok(NewerVersions(version, call.BaseUrl).Select(a => a.View).ToList()) : Reply.Fail(230002, "版本号无效");
            }, true);

            Api.Post(app, "battlecenter/redwar/match/v1/upload-dmp", call =>
            {
                var parts = KeepFiles(call, "match", out int id);
                return Reply.Ok(new { status = parts.Contains("datafile") && parts.Contains("matchFile"), id });
            });

            Api.Post(app, "redwar/v1/upload-time-dmp", call =>
            {
                var parts = KeepFiles(call, $"time/{call.Long("userId")}-{call.Str("gameId")}", out int id);
                return parts.Count == 0 ? Reply.Fail(1101, "没有上传文件") : Reply.Ok(new { status = true, id });
            });

            Api.Post(app, "battlecenter/redwar/room/v1/upload-game-config", call =>
            {
                var parts = KeepFiles(call, "config", out int id);
                return parts.Contains("configFile") && parts.Contains("playerFile") ? Reply.Ok(id) : Reply.Fail(1101, "上传文件不完整");
            });

            Api.Post(app, "battlecenter/redwar/match/v1/net-delay", call =>
            {
                lock (locker)
                {
                    netDelays.Add(new { userId = call.UserId, gameId = call.Str("gameId"), pingMs = call.Int("pingMs"), packetLoss = call.Int("packetLoss"), pingTime = call.Long("pingTime"), playersCount = call.Int("playersCount") });
                    return Reply.Ok(netDelays.Count);
                }
            });

            Api.Get(app, "battlecenter/collect/v1/platform-collect", call =>
            {
                lock (locker)
                {
                    collects[call.Int("type")] = collects.GetValueOrDefault(call.Int("type")) + 1;
                    return Reply.Ok(collects[call.Int("type")]);
                }
            });

            Api.Get(app, "battlecenter/redwar/room/v1/replay-check", call =>
            {
                return call.Str("gameId") == seed.Replay.GameId ? Reply.Ok(seed.Replay.Date) : Reply.Fail(4001, "回放不存在或已过期");
            });

            Api.Post(app, "battlereplay/replay/center/replay-assign", call =>
            {
                var uids = call.Longs("uids");
                if (call.Str("gameId") != seed.Replay.GameId)
                {
                    return Reply.Fail(4001, "回放不存在或已过期");
                }
                if (uids.Count == 0)
                {
                    return Reply.Fail(4003, "观看者不能为空");
                }
                lock (locker)
                {
                    var assignment = JObject.FromObject(TunnelAssignment(call, seed.Replay.Port, uids));
                    replayAssignments[(call.UserId, seed.Replay.GameId)] = assignment["solt"].Select(a => (short)a["solt"]).ToList();
                    return Reply.Ok(assignment);
                }
            });

            Api.Get(app, "battlereplay/replay/center/load-data", call =>
            {
                lock (locker)
                {
                    if (call.Str("gameId") != seed.Replay.GameId)
                    {
                        return Reply.Fail(4001, "回放不存在或已过期");
                    }
                    if (!replayAssignments.TryGetValue((call.UserId, seed.Replay.GameId), out List<short> slots))
                    {
                        return Reply.Fail(4002, "请先分配回放服务器");
                    }
                    StartReplayRelay(slots);
                    return Reply.Ok(replayPacketCount);
                }
            });
        }

        /// <summary>
        /// Serves the recording to the assigned viewers on the replay port through ReplayCore, as the client's local replay
        /// does; a relay already running is cleaned first, so every viewing gets a fresh one.
        /// </summary>
        private void StartReplayRelay(List<short> slots)
        {
            var manager = GlobalReplayManager.Initialize();
            if (replayRelayStarted)
            {
                manager.Clean();
            }
            manager.RefreshData(Path.Combine(FilesPath, "relay", seed.Replay.GameId + ".bin"), Path.Combine(FilesPath, "relay", "spawn.ini"));
            slots.ForEach(manager.AddRequestTable);
            manager.Init(seed.Replay.Port);
            replayRelayStarted = true;
        }
    }
}
