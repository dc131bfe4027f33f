// Stand-in for the platform's servers: the game rules and matchmaking (queue, match, confirm, matched room).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ClientCore;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public partial class Platform
    {
        private readonly List<Seeker> queue = new List<Seeker>();
        private readonly Dictionary<string, Match> matches = new Dictionary<string, Match>();
        private int lastMatchId;

        private class Seeker
        {
            public long UserId;
            public string Name;
            public string Avatar;
            public SeedRule Rule;
            public bool Confirmed;
        }

        private class Match
        {
            public string Id;
            public List<Seeker> Players;
            public object RoomInfo;
            public string RoomNo;
            public Timer ConfirmTimer;
        }

        private bool IsOpen(SeedRule rule)
        {
            return DateTime.Now.Hour >= rule.OpenFrom && DateTime.Now.Hour < rule.OpenTo;
        }

        private SeedRule FindRule(Call call)
        {
            return seed.Rules.Find(a => a.Type == call.Int("type") && a.Ladder == call.Bool("ladder"));
        }

        /// <summary>
        /// A matching event body as MatchIngCallBackDTO reads it; the first player hosts.
        /// </summary>
        private static object MatchEvent(Match match, MatchIngEvent type)
        {
            return new
            {
                type,
                roomInfo = match.RoomInfo,
                players = match.Players.Select((a, i) => new
                {
                    playerId = a.UserId,
                    playerName = a.Name,
                    teamId = i,
                    countryId = -1,
                    avatar = a.Avatar,
                    matchId = match.Id,
                    isHost = i == 0,
                    isAi = false,
                    aiLevel = 0,
                    confirmStatus = a.Confirmed
                }).ToList()
            };
        }

        private void SendMatchEvent(Match match, MatchIngEvent type, IEnumerable<Seeker> to)
        {
            object body = MatchEvent(match, type);
            foreach (var player in to)
            {
                Hub.SendToUser(player.UserId, "matching", null, body);
            }
        }

        /// <summary>
        /// Pairs the first two players queued for the same rule: a match on one of the rule's maps, sent to both (CreateMatch),
        /// that ends with Confirm to both when the confirm time passes first.
        /// </summary>
        private Match MakeMatch(string baseUrl)
        {
            var first = queue.Find(a => queue.Exists(b => b != a && b.Rule == a.Rule));
            if (first == null)
            {
                return null;
            }
            var players = new List<Seeker> { first, queue.Find(a => a != first && a.Rule == first.Rule) };
            queue.RemoveAll(players.Contains);
            var ruleMap = first.Rule.Maps[random.Next(first.Rule.Maps.Count)];
            var map = maps.Find(a => a.Name == ruleMap.Map);
            var match = new Match { Id = (++lastMatchId).ToString(), Players = players, RoomNo = NewRoomNo() };
            match.RoomInfo = new
            {
                mapName = map.Name,
                imageUrl = $"{baseUrl}redwar/map/prod/{map.Sha1}.png",
                mapSha1 = map.Sha1,
                mapMode = ruleMap.Mode,
                roomNo = match.RoomNo,
                maxPlayers = players.Count,
                countdownTime = (int)seed.MatchTimes["countdownTime"],
                lockTime = (int)seed.MatchTimes["lockTime"],
                confirmTime = (int)seed.MatchTimes["confirmTime"],
                setRandomSeed = random.Next(),
                ladder = first.Rule.Ladder,
                optionInfos = first.Rule.Configs.ToObject<List<Dictionary<string, object>>>()
            };
            match.ConfirmTimer = new Timer(_ => ConfirmTimeout(match), null, (int)seed.MatchTimes["confirmTime"] * 1000, Timeout.Infinite);
            matches[match.Id] = match;
            return match;
        }

        private void ConfirmTimeout(Match match)
        {
            lock (locker)
            {
                if (!matches.Remove(match.Id))
                {
                    return;
                }
            }
            SendMatchEvent(match, MatchIngEvent.Confirm, match.Players);
        }

        /// <summary>
        /// All confirmed: the matched room, with the match's players (the first one hosting) and map.
        /// </summary>
        private void OpenMatchedRoom(Match match)
        {
            var roomInfo = JObject.FromObject(match.RoomInfo);
            var room = new JObject
            {
                ["roomNo"] = match.RoomNo,
                ["hostId"] = match.Players[0].UserId,
                ["roomName"] = match.RoomNo,
                ["mapName"] = roomInfo["mapName"],
                ["mapSha1"] = roomInfo["mapSha1"],
                ["mode"] = roomInfo["mapMode"],
                ["maxPlayers"] = match.Players.Count,
                ["isLadder"] = roomInfo["ladder"],
                ["roomStatus"] = (int)RoomStatus.Open,
                ["isHavePas"] = false,
                ["gameVersion"] = 0,
                ["activeTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["players"] = new JArray(match.Players.Select((a, i) => NewPlayer(a.Name, a.Avatar, a.UserId, i, i == 0)))
            };
            rooms[match.RoomNo] = room;
        }

        private void MapMatchApi(WebApplication app)
        {
            Api.Get(app, "battlecenter/redwar/matching/v1/game-rule", call =>
            {
                var rule = FindRule(call);
                if (rule == null)
                {
                    return Reply.Fail(3001, "不支持的对战类型");
                }
                lock (locker)
                {
                    return Reply.Ok(new
                    {
                        gameType = rule.Type,
                        configs = rule.Configs,
                        maps = rule.Maps.Select(a => maps.Find(b => b.Name == a.Map)).Zip(rule.Maps, (map, ruleMap) => new
                        {
                            mapName = map.Name,
                            imageUrl = $"{call.BaseUrl}redwar/map/prod/{map.Sha1}.png",
                            mapSha1 = map.Sha1,
                            mode = ruleMap.Mode,
                            isDownload = false,
                            mapId = map.Id.ToString()
                        }).ToList(),
                        isOpen = IsOpen(rule),
                        openTime = $"{rule.OpenFrom:00}:00-{rule.OpenTo:00}:00",
                        seasonId = rule.SeasonId,
                        seasonName = rule.SeasonName,
                        seasonLogo = rule.SeasonName == null ? null : $"{call.BaseUrl}redwar/map/prod/{maps[0].Sha1}.png",
                        seasonRule = rule.SeasonRule
                    });
                }
            });

            Api.Post(app, "battlecenter/redwar/matching/v1/start-match", call =>
            {
                var rule = FindRule(call);
                if (rule == null)
                {
                    return Reply.Fail(3001, "不支持的对战类型");
                }
                if (!IsOpen(rule))
                {
                    return Reply.Fail(3002, $"匹配未开放，开放时间 {rule.OpenFrom:00}:00-{rule.OpenTo:00}:00");
                }
                Match match;
                lock (locker)
                {
                    if (matches.Values.Any(a => a.Players.Exists(b => b.UserId == call.UserId)))
                    {
                        return Reply.Fail(3003, "您有一场对局正在确认中");
                    }
                    queue.RemoveAll(a => a.UserId == call.UserId);
                    queue.Add(new Seeker { UserId = call.UserId, Name = call.Str("playerName"), Avatar = call.Str("avatar"), Rule = rule });
                    match = MakeMatch(call.BaseUrl);
                }
                if (match != null)
                {
                    SendMatchEvent(match, MatchIngEvent.CreateMatch, match.Players);
                }
                return Reply.Ok(rule.Type);
            });

            Api.Get(app, "battlecenter/redwar/matching/v1/cancel-match", call =>
            {
                lock (locker)
                {
                    return queue.RemoveAll(a => a.UserId == call.UserId) == 0 ? Reply.Fail(3004, "您不在匹配队列中") : Reply.Ok(true);
                }
            });

            Api.Get(app, "battlecenter/redwar/matching/v1/confirm-match", call =>
            {
                bool confirm = call.Int("isConfirm") == 1;
                Match match;
                lock (locker)
                {
                    if (!matches.TryGetValue(call.Str("matchId") ?? "", out match) || !match.Players.Exists(a => a.UserId == call.UserId))
                    {
                        return Reply.Fail(3005, "对局不存在或已失效");
                    }
                    match.Players.Find(a => a.UserId == call.UserId).Confirmed = confirm;
                    if (!confirm || match.Players.All(a => a.Confirmed))
                    {
                        matches.Remove(match.Id);
                        match.ConfirmTimer.Dispose();
                        if (confirm)
                        {
                            OpenMatchedRoom(match);
                        }
                    }
                }
                if (!confirm)
                {
                    SendMatchEvent(match, MatchIngEvent.OtherLeave, match.Players.Where(a => a.UserId != call.UserId));
                }
                else if (match.Players.All(a => a.Confirmed))
                {
                    SendMatchEvent(match, MatchIngEvent.Success, match.Players);
                    PushRoomNos();
                }
                return Reply.Ok(confirm);
            });
        }
    }
}
