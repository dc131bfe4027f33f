// Stand-in for the platform's servers: the game rooms (save, lists, join, players, start, leave, chat) and the tunnel center.
using System;
using System.Collections.Generic;
using System.Linq;
using ClientCore;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public partial class Platform
    {
        /// <summary>
        /// roomNo -> the room in GameRoomInfo's JSON names, plus hostId; players in PlayerInfo's names.
        /// </summary>
        private readonly Dictionary<string, JObject> rooms = new Dictionary<string, JObject>();

        /// <summary>
        /// roomId -> the tunnel registration of a room.
        /// </summary>
        private readonly Dictionary<string, TunnelRoom> tunnelRooms = new Dictionary<string, TunnelRoom>();

        private readonly int[] tunnelClients;
        private int nextSlot;
        private long lastAiId;

        private class TunnelRoom
        {
            public List<long> Users = new List<long>();
            public string GameId;
            public int Tunnel = -1;
            public int Slots;
            public object Assignment;
        }

        /// <summary>
        /// The max players of the room whose chat channel this is (its saved channel name, or one ending in -game{roomNo}); 0 for other channels.
        /// </summary>
        public int MaxPlayersOfChannel(string channel)
        {
            lock (locker)
            {
                var room = rooms.Values.FirstOrDefault(a => string.Equals((string)a["channelName"], channel, StringComparison.OrdinalIgnoreCase) || channel.EndsWith("-game" + a["roomNo"], StringComparison.OrdinalIgnoreCase));
                return room == null ? 0 : (int)room["maxPlayers"];
            }
        }

        private static JArray Players(JObject room)
        {
            return (JArray)room["players"];
        }

        private static JObject PlayerOf(JObject room, long userId)
        {
            return Players(room).OfType<JObject>().FirstOrDefault(a => (long)a["userId"] == userId);
        }

        private static JObject NewPlayer(string name, string avatar, long userId, int teamId, bool isHost)
        {
            return JObject.FromObject(new { name, avatar, userId, customField = "", teamId, sideId = -1, colorId = -1, startingLocation = -1, ready = false, autoReady = false, isHost, isAi = false, aiLevel = 0 });
        }

        private JObject FindRoom(string roomNo)
        {
            return roomNo != null && rooms.TryGetValue(roomNo, out JObject room) ? room : null;
        }

        /// <summary>
        /// The room as the lists and room-detail give it: its password left out, its player count and list index filled in.
        /// </summary>
        private JObject RoomView(JObject room)
        {
            var view = (JObject)room.DeepClone();
            view["password"] = "";
            view["userNum"] = Players(room).Count;
            view["roomNum"] = rooms.Values.ToList().IndexOf(room) + 1;
            return view;
        }

        /// <summary>
        /// The rooms a list with this version and password filter holds: version 0 or 1 (PlayGameType TS, AresPlay) only
        /// rooms of that game version, higher any; pas 0 only rooms without a password.
        /// </summary>
        private List<JObject> FilteredRooms(int version, bool pas)
        {
            return rooms.Values.Where(a => (version > 1 || (int)a["gameVersion"] == version) && (pas || !(bool)a["isHavePas"]))
                .OrderByDescending(a => (long)a["activeTime"]).ToList();
        }

        /// <summary>
        /// The room numbers of a filter as the client keeps them: one comma-joined text per list.
        /// </summary>
        private List<string> RoomNos(int version, bool pas)
        {
            var nos = FilteredRooms(version, pas).Select(a => (string)a["roomNo"]).ToList();
            return nos.Count == 0 ? new List<string>() : new List<string> { string.Join(",", nos) };
        }

        /// <summary>
        /// After the room lists change: roomNos on the broadcast channel, one per game version in use and password filter.
        /// </summary>
        private void PushRoomNos()
        {
            var pushes = new List<object>();
            lock (locker)
            {
                foreach (int version in rooms.Values.Select(a => (int)a["gameVersion"]).Distinct())
                {
                    foreach (bool pas in new[] { false, true })
                    {
                        var nos = RoomNos(version, pas);
                        if (nos.Count > 0)
                        {
                            pushes.Add(new { roomNos = nos, version, havePas = pas });
                        }
                    }
                }
            }
            pushes.ForEach(a => Hub.SendToChannel(seed.BroadcastChannel, "roomNos", a));
        }

        private string NewRoomNo()
        {
            string roomNo;
            do
            {
                roomNo = random.Next(100000, 999999).ToString();
            } while (rooms.ContainsKey(roomNo) || tunnelRooms.ContainsKey(roomNo));
            return roomNo;
        }

        /// <summary>
        /// Applies one field of a player change; the unchanged sentinel leaves it as it is.
        /// </summary>
        private static void Change(JObject player, string key, int value, int unchanged)
        {
            if (value != unchanged)
            {
                player[key] = key == "ready" ? value == 1 : value;
            }
        }

        private void MapRoomApi(WebApplication app)
        {
            Api.Get(app, "battlecenter/redwar/room/v1/room-config", call => Reply.Ok(seed.RoomConfig));

            Api.Post(app, "battlecenter/redwar/room/v1/save-room", call =>
            {
                string roomNo = call.Str("roomNo");
                if (string.IsNullOrEmpty(roomNo))
                {
                    return Reply.Fail(1050, "房间号不能为空");
                }
                lock (locker)
                {
                    var room = FindRoom(roomNo);
                    if (call.Int("roomStatus") == (int)RoomStatus.Dissolution)
                    {
                        // Any member of the lobby may mark a stale room dissolved (NetLobby does so for a host's older rooms).
                        if (!rooms.Remove(roomNo))
                        {
                            return Reply.Fail(1053, "房间不存在或已解散");
                        }
                    }
                    else
                    {
                        if (room != null && (long)room["hostId"] != call.UserId)
                        {
                            return Reply.Fail(1056, "只有房主可以修改房间");
                        }
                        room = room ?? new JObject { ["hostId"] = call.UserId, ["players"] = new JArray(), ["roomStatus"] = (int)RoomStatus.Open, ["isHavePas"] = false, ["gameVersion"] = 0, ["maxPlayers"] = 2 };
                        foreach (var field in call.Fields.Properties().Where(a => a.Value.Type != JTokenType.Null && a.Name != "hostId"))
                        {
                            room[field.Name] = field.Value.DeepClone();
                        }
                        if (Players(room).Count == 0)
                        {
                            Players(room).Add(NewPlayer(call.UserId.ToString(), "", call.UserId, -1, true));
                        }
                        room["activeTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        rooms[roomNo] = room;
                    }
                }
                PushRoomNos();
                return Reply.Ok(roomNo);
            });

            Api.Get(app, "battlecenter/redwar/room/v1/get-gameroom", call =>
            {
                lock (locker)
                {
                    var list = rooms.Values.OrderByDescending(a => (long)a["activeTime"]).ToList();
                    return Reply.Ok(JsonConvert.SerializeObject(Api.Page(list, call.Int("page"), call.Int("limit"), RoomView)));
                }
            });

            Api.Get(app, "battlecenter/redwar/room/v2/get-gameroom", call =>
            {
                lock (locker)
                {
                    var list = FilteredRooms(call.Int("version"), call.Bool("pas"));
                    return Reply.Ok(JsonConvert.SerializeObject(Api.Page(list, call.Int("page"), call.Int("limit"), RoomView)));
                }
            });

            Api.Get(app, "battlecenter/redwar/room/v1/room-detail", call =>
            {
                lock (locker)
                {
                    var room = FindRoom(call.Str("roomNo"));
                    return room == null ? Reply.Fail(1053, "房间不存在或已解散") : Reply.Ok(JsonConvert.SerializeObject(RoomView(room)));
                }
            });

            Api.Get(app, "battlecenter/redwar/room/v1/can-push", call =>
            {
                lock (locker)
                {
                    return Reply.Ok(RoomNos(call.Int("version"), call.Bool("pas")));
                }
            });

            Api.Get(app, "battlecenter/redwar/room/v2/can-push", call =>
            {
                lock (locker)
                {
                    return Reply.Ok(rooms.ContainsKey(call.Str("roomNo") ?? ""));
                }
            });

            Api.Get(app, "battlecenter/redwar/room/v1/quick-join", call => QuickJoin(call, a => !(bool)a["isHavePas"] && (int)a["gameVersion"] == call.Int("version")));

            Api.Get(app, "battlecenter/redwar/room/v2/quick-join", call => QuickJoin(call, a => (string)a["mapSha1"] == call.Str("mapSha1")));

            Api.Get(app, "battlecenter/redwar/room/v1/join-status", call =>
            {
                lock (locker)
                {
                    return JoinCheck(FindRoom(call.Str("roomNo"))) ?? Reply.Ok(true);
                }
            });

            Api.Post(app, "battlecenter/redwar/room/v1/join-room", call =>
            {
                bool isAi = call.Bool("isAi");
                lock (locker)
                {
                    var room = FindRoom(call.Str("roomNo"));
                    if (room != null && isAi && (long)room["hostId"] != call.UserId)
                    {
                        return Reply.Fail(1056, "只有房主可以添加电脑玩家");
                    }
                    long userId = !isAi ? call.UserId : call.Long("userId") != 0 ? call.Long("userId") : --lastAiId;
                    if (room != null && PlayerOf(room, userId) != null)
                    {
                        return Reply.Ok(room["roomNo"]);
                    }
                    var failure = JoinCheck(room);
                    if (failure != null)
                    {
                        return failure;
                    }
                    if (!isAi && (bool)room["isHavePas"] && !string.IsNullOrEmpty((string)room["password"]) && call.Str("password") != (string)room["password"])
                    {
                        return Reply.Fail(1054, "房间密码错误");
                    }
                    var player = NewPlayer(call.Str("name"), call.Str("avatar"), userId, call.Int("teamId", -1), false);
                    player["customField"] = call.Str("customField") ?? "";
                    player["isAi"] = isAi;
                    player["aiLevel"] = call.Int("aiLevel");
                    Players(room).Add(player);
                }
                if (!isAi && !string.IsNullOrEmpty(call.Str("noticeMsg")))
                {
                    // The room password was checked above; the client puts the typed one, not the channel key, in this JOIN.
                    Hub.HandleCommand(call.UserId, call.Str("noticeMsg"), true);
                }
                return Reply.Ok(call.Str("roomNo"));
            });

            Api.Get(app, "battlecenter/redwar/room/v1/change-playerinfo", call =>
            {
                lock (locker)
                {
                    var room = FindRoom(call.Str("roomNo"));
                    var player = room == null ? null : PlayerOf(room, call.UserId);
                    if (player == null)
                    {
                        return Reply.Fail(1057, "您不在该房间中");
                    }
                    foreach (var key in new[] { "colorId", "startingLocation", "teamId", "sideId" })
                    {
                        Change(player, key, call.Int(key, -1), -1);
                    }
                    Change(player, "ready", call.Int("readyStatus", -1), -1);
                    return Reply.Ok(player);
                }
            });

            Api.Post(app, "battlecenter/redwar/room/v2/change-playerinfo", call =>
            {
                lock (locker)
                {
                    var room = FindRoom(call.Str("roomNo"));
                    if (room == null || PlayerOf(room, call.UserId) == null)
                    {
                        return Reply.Fail(1057, "您不在该房间中");
                    }
                    bool isAi = call.Bool("isAi");
                    if (isAi && (long)room["hostId"] != call.UserId)
                    {
                        return Reply.Fail(1056, "只有房主可以修改电脑玩家");
                    }
                    var player = PlayerOf(room, isAi ? call.Long("userId") : call.UserId);
                    if (player == null)
                    {
                        return Reply.Fail(1057, "玩家不在该房间中");
                    }
                    foreach (var key in new[] { "colorId", "startingLocation", "teamId", "sideId", "aiLevel" })
                    {
                        Change(player, key, call.Int(key, -2), -2);
                    }
                    Change(player, "ready", call.Int("readyStatus", -1), -1);
                }
                if (!string.IsNullOrEmpty(call.Str("noticeMsg")))
                {
                    Hub.HandleCommand(call.UserId, call.Str("noticeMsg"));
                }
                return Reply.Ok(call.Str("roomNo"));
            });

            Api.Post(app, "battlecenter/redwar/room/v1/set-maxplayers", call =>
            {
                int max = call.Int("max");
                lock (locker)
                {
                    var room = FindRoom(call.Str("roomNo"));
                    if (room == null)
                    {
                        return Reply.Fail(1053, "房间不存在或已解散");
                    }
                    if ((long)room["hostId"] != call.UserId)
                    {
                        return Reply.Fail(1056, "只有房主可以修改人数上限");
                    }
                    if (max < Math.Max(2, Players(room).Count))
                    {
                        return Reply.Fail(1059, "人数上限不能小于当前人数");
                    }
                    room["maxPlayers"] = max;
                    return Reply.Ok(max);
                }
            });

            Api.Post(app, "battlecenter/redwar/room/v1/kick-player", call =>
            {
                lock (locker)
                {
                    var room = FindRoom(call.Str("roomNo"));
                    if (room == null)
                    {
                        return Reply.Fail(1053, "房间不存在或已解散");
                    }
                    if ((long)room["hostId"] != call.UserId || call.Long("kickUserId") == call.UserId)
                    {
                        return Reply.Fail(1056, "只有房主可以踢出其他玩家");
                    }
                    var player = PlayerOf(room, call.Long("kickUserId"));
                    if (player == null)
                    {
                        return Reply.Fail(1057, "玩家不在该房间中");
                    }
                    player.Remove();
                }
                if (!string.IsNullOrEmpty(call.Str("noticeMsg")))
                {
                    Hub.HandleCommand(call.UserId, call.Str("noticeMsg"));
                }
                return Reply.Ok(call.Long("kickUserId"));
            });

            Api.Get(app, "battlecenter/redwar/room/v1/leave-room", call =>
            {
                bool dissolved;
                lock (locker)
                {
                    var room = FindRoom(call.Str("roomNo"));
                    var player = room == null ? null : PlayerOf(room, call.UserId);
                    if (player == null)
                    {
                        return Reply.Fail(1057, "您不在该房间中");
                    }
                    player.Remove();
                    // The room goes with its host, or with its last human player.
                    dissolved = (long)room["hostId"] == call.UserId || !Players(room).Any(a => (bool?)a["isAi"] != true);
                    if (dissolved)
                    {
                        rooms.Remove((string)room["roomNo"]);
                    }
                }
                if (dissolved)
                {
                    PushRoomNos();
                }
                return Reply.Ok(dissolved);
            });

            Api.Get(app, "battlecenter/redwar/room/v1/start-play", call =>
            {
                lock (locker)
                {
                    var room = FindRoom(call.Str("roomNo"));
                    if (room == null)
                    {
                        return Reply.Fail(1053, "房间不存在或已解散");
                    }
                    if ((long)room["hostId"] != call.UserId)
                    {
                        return Reply.Fail(1056, "只有房主可以开始游戏");
                    }
                    room["roomStatus"] = (int)RoomStatus.Locked;
                    room["gameId"] = $"{room["roomNo"]}{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
                    return Reply.Ok(new { gameId = room["gameId"] });
                }
            });

            Api.Post(app, "battlecenter/redwar/room/v1/account-valid", call =>
            {
                lock (locker)
                {
                    var room = FindRoom(call.Str("roomNo"));
                    if (room == null)
                    {
                        return Reply.Fail(1053, "房间不存在或已解散");
                    }
                    if (PlayerOf(room, call.UserId) == null)
                    {
                        return Reply.Fail(1057, "您不在该房间中");
                    }
                    if (!string.IsNullOrEmpty((string)room["mapSha1"]) && call.Str("mapSha1") != (string)room["mapSha1"])
                    {
                        return Reply.Fail(1062, "地图与房间不一致");
                    }
                    return Reply.Ok(true);
                }
            });

            Api.Post(app, "battlecenter/redwar/room/v1/send-chat", call =>
            {
                string channel = call.Str("channelName"), msg = call.Str("msg");
                if (string.IsNullOrEmpty(channel) || string.IsNullOrWhiteSpace(msg))
                {
                    return Reply.Fail(1063, "频道和消息不能为空");
                }
                Hub.SendToChannel(channel, "chat", new { userId = call.UserId, userName = call.Str("sender"), msg, noticeType = call.Int("noticeType", 1), atMe = call.Bool("atMe") });
                return Reply.Ok(channel);
            });

            Api.Post(app, "tunnelcenter/tunnel/center/room/regist", call =>
            {
                string roomId = call.Str("roomId");
                if (string.IsNullOrEmpty(roomId))
                {
                    return Reply.Fail(2000, "房间号不能为空");
                }
                lock (locker)
                {
                    if (!tunnelRooms.ContainsKey(roomId))
                    {
                        tunnelRooms[roomId] = new TunnelRoom();
                    }
                    var users = tunnelRooms[roomId].Users;
                    if (!users.Contains(call.UserId))
                    {
                        users.Add(call.UserId);
                    }
                    return Reply.Ok(users.ToList());
                }
            });

            Api.Post(app, "tunnelcenter/tunnel/center/room/exit", call =>
            {
                string roomId = call.Str("roomId") ?? "";
                lock (locker)
                {
                    if (!tunnelRooms.TryGetValue(roomId, out TunnelRoom tunnelRoom) || !tunnelRoom.Users.Remove(call.UserId))
                    {
                        return Reply.Fail(2001, "未注册该房间的通道");
                    }
                    if (call.Bool("isHost") || tunnelRoom.Users.Count == 0)
                    {
                        ExitTunnelRoom(roomId);
                    }
                    return Reply.Ok(tunnelRoom.Users.ToList());
                }
            });

            Api.Post(app, "tunnelcenter/tunnel/center/game/start", call =>
            {
                var uids = call.Longs("uids");
                lock (locker)
                {
                    if (!tunnelRooms.TryGetValue(call.Str("roomId") ?? "", out TunnelRoom tunnelRoom) || !tunnelRoom.Users.Contains(call.UserId))
                    {
                        return Reply.Fail(2001, "未注册该房间的通道");
                    }
                    if (uids.Count == 0 || uids.Any(a => !tunnelRoom.Users.Contains(a)))
                    {
                        return Reply.Fail(2002, "有玩家未注册通道: " + string.Join(",", uids.Where(a => !tunnelRoom.Users.Contains(a))));
                    }
                    if (tunnelRoom.Assignment != null && tunnelRoom.GameId == call.Str("gameId"))
                    {
                        return Reply.Ok(tunnelRoom.Assignment);
                    }
                    // The least used tunnel with room for these players.
                    int tunnel = Enumerable.Range(0, seed.Tunnels.Count).Where(i => tunnelClients[i] + uids.Count <= seed.Tunnels[i].MaxClients)
                        .OrderBy(i => tunnelClients[i]).DefaultIfEmpty(-1).First();
                    if (tunnel < 0)
                    {
                        return Reply.Fail(2003, "通道服务器已满");
                    }
                    ExitTunnelGame(tunnelRoom);
                    tunnelClients[tunnel] += uids.Count;
                    tunnelRoom.Tunnel = tunnel;
                    tunnelRoom.Slots = uids.Count;
                    tunnelRoom.GameId = call.Str("gameId");
                    tunnelRoom.Assignment = TunnelAssignment(call, seed.Tunnels[tunnel].Port, uids);
                    return Reply.Ok(tunnelRoom.Assignment);
                }
            });
        }

        /// <summary>
        /// A tunnel address (this server's host and the given UDP port) and one slot per uid, as TunnelServerInfoDTO reads them.
        /// </summary>
        private object TunnelAssignment(Call call, int port, List<long> uids)
        {
            return new
            {
                ip = call.Context.Request.Host.Host,
                port,
                solt = uids.Select(a => new { userId = a, solt = nextSlot = nextSlot % 32000 + 1 }).ToList()
            };
        }

        private void ExitTunnelRoom(string roomId)
        {
            if (tunnelRooms.Remove(roomId, out TunnelRoom tunnelRoom))
            {
                ExitTunnelGame(tunnelRoom);
            }
        }

        private void ExitTunnelGame(TunnelRoom tunnelRoom)
        {
            if (tunnelRoom.Tunnel >= 0)
            {
                tunnelClients[tunnelRoom.Tunnel] -= tunnelRoom.Slots;
                tunnelRoom.Tunnel = -1;
            }
        }

        private Reply QuickJoin(Call call, Func<JObject, bool> fits)
        {
            lock (locker)
            {
                var nos = rooms.Values.Where(a => JoinCheck(a) == null && PlayerOf(a, call.UserId) == null && fits(a))
                    .OrderByDescending(a => Players(a).Count).Select(a => (string)a["roomNo"]).ToList();
                return Reply.Ok(nos.Skip((Math.Max(call.Int("page"), 1) - 1) * 10).Take(10).ToList());
            }
        }

        /// <summary>
        /// Why a player cannot join: the codes 1053 (gone), 1058 (playing) and 1055 (full) make the client drop the room.
        /// </summary>
        private static Reply JoinCheck(JObject room)
        {
            if (room == null)
            {
                return Reply.Fail(1053, "房间不存在或已解散");
            }
            if ((int)room["roomStatus"] == (int)RoomStatus.Locked)
            {
                return Reply.Fail(1058, "房间已开始游戏");
            }
            return (int)room["maxPlayers"] <= Players(room).Count ? Reply.Fail(1055, "房间已满") : null;
        }
    }
}
