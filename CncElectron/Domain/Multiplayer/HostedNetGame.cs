/*
 * Holds one room shown in the lobby room list, built from a room broadcast, server room details or
 * a match result, and consulted when the list is shown or a room is joined. It only stores values.
 * The constructor fills the core room fields, and callers set the rest afterwards.
 */
using System.Collections.Generic;
using CncElectron.Domain.Multiplayer.GameNet;
using CncElectron.Domain.Online;

namespace CncElectron.Domain.Multiplayer
{
    /// <summary>
    /// 大厅房间列表中的一个房间，来自房间广播、服务端房间详情或匹配结果
    /// </summary>
    public class HostedNetGame
    {
        public HostedNetGame(string channelName, string revision, int gameVersion, int maxPlayers,
            string roomName, bool passworded, bool tunneled, List<PlayerInfo> players,
            string hostName, long hostUserId, string map, string gameMode, string roomNo)
        {
            // Only the constructor arguments are set here; Game, TunnelServer, the lock, ladder
            // and match fields and the timers keep their defaults (null, false, 0) until a caller
            // assigns them.
            ChannelName = channelName;
            Revision = revision;
            GameVersion = gameVersion;
            MaxPlayers = maxPlayers;
            RoomName = roomName;
            Passworded = passworded;
            Tunneled = tunneled;
            // The caller's player list is stored as given, so later changes to that list show up
            // in this room.
            Players = players;
            HostName = hostName;
            HostUserId = hostUserId;
            Map = map;
            GameMode = gameMode;
            RoomNo = roomNo;
        }

        public string ChannelName { get; set; }

        /// <summary>
        /// 广播协议版本，如 R7
        /// </summary>
        public string Revision { get; set; }

        public int GameVersion { get; set; }

        public int MaxPlayers { get; set; }

        public string RoomName { get; set; }

        public bool Passworded { get; set; }

        public bool Tunneled { get; set; }

        public List<PlayerInfo> Players { get; set; }

        public string HostName { get; set; }

        public long HostUserId { get; set; }

        /// <summary>
        /// Map and MapSHA1 are separate values; MapSHA1 is left empty by the constructor.
        /// </summary>
        public string Map { get; set; }

        public string GameMode { get; set; }

        public string RoomNo { get; set; }

        public NetGameInfo Game { get; set; }

        public NetTunnel TunnelServer { get; set; }

        public bool Locked { get; set; }

        public bool Incompatible { get; set; }

        /// <summary>
        /// 是否为读取存档的房间
        /// </summary>
        public bool IsLoadedGame { get; set; }

        public string MatchID { get; set; }

        /// <summary>
        /// 房间最后活动时间（UTC秒）
        /// </summary>
        public int LastRefreshTime { get; set; }

        public bool IsLadder { get; set; }

        public bool IsAres { get; set; }

        public string MapSHA1 { get; set; }

        public int MapMaxPlayers { get; set; }

        public string MapImageUrl { get; set; }

        public int CountdownTime { get; set; }

        public int LockTime { get; set; }

        public int ConfirmTime { get; set; }

        public bool isMatchIng { get; set; }
    }
}
