/*
 * Keeps an in-memory list of hosted multiplayer rooms, identified by their RoomNo string. AddGame
 * and SortAndRefreshHostedGames build and order the list, and UpdateInfo replaces an entry in
 * place. The lookup and removal methods query it by room number, list index or host user id. Most
 * methods strip null entries first, and the lookups catch exceptions, log them through LoggerHelp
 * and fall back to false, null or an empty list.
 */
using ClientCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CncElectron.Domain.Multiplayer
{
    public class GameListManager
    {
        /// <summary>
        /// Compared case-insensitively against each room's Game.InternalName so that rooms of the
        /// local game rank ahead of others.
        /// </summary>
        private string localGameIdentifier;

        /// <summary>
        /// This field is public and is replaced by a new list on every sort, so a reference taken
        /// before AddGame or SortAndRefreshHostedGames does not see later changes.
        /// </summary>
        public List<HostedNetGame> HostedGames = new List<HostedNetGame>();


        public GameListManager(string localGameIdentifier)
        {
            this.localGameIdentifier = localGameIdentifier;
        }

        public void AddGame(HostedNetGame game)
        {
            // Rooms without a room number are dropped. An entry with the same RoomNo is not
            // replaced, so adding a room twice leaves two entries; UpdateInfo is the path that
            // replaces an entry.
            if (game == null|| string.IsNullOrEmpty(game.RoomNo))
                return;

            if(HostedGames==null)
                HostedGames=new List<HostedNetGame>();

            HostedGames.RemoveAll(a => a == null);

            HostedGames.Add(game);

            SortAndRefreshHostedGames();
        }

        /// <summary>
        ///     移除空项并对房间列表排序。
        /// </summary>
        public void SortAndRefreshHostedGames()
        {
            HostedGames.RemoveAll(a => a == null);

            // Each OrderBy re-sorts the whole sequence and is stable, so the last key decides
            // first: unlocked before locked, then the local game before others, then the current
            // version, then rooms without a password. For example, an unlocked passworded room of
            // the local game comes before an unlocked open room of another game.
            HostedGames = HostedGames.OrderBy(hg => hg.Passworded)
                .OrderBy(hg => hg.GameVersion != ProgramConstants.GAME_VERSION)
                .OrderBy(hg => hg.Game.InternalName.ToUpper() != localGameIdentifier.ToUpper())
                .OrderBy(hg => hg.Locked)
                .ToList(); 
        }

        public void ClearGames() => HostedGames.Clear();

        public void RemoveGame(int index)
        {
            HostedGames.RemoveAt(index);
        }

        public void RemoveGame(HostedNetGame game)
        {
            HostedGames.Remove(game);
        }

        public void RemoveGame(string roomNo)
        {
            try
            {
                HostedGames?.RemoveAll(a => a == null);

                if (HostedGames != null && HostedGames.Count > 0 && !string.IsNullOrEmpty(roomNo))
                {
                    HostedGames.RemoveAll(a => a.RoomNo == roomNo);
                }
            }
            catch (Exception e)
            {
                ClientCore.LoggerHelp.Error($"RemoveGame error :{e},roomNo:{roomNo},HostedGames status:{HostedGames==null}");
            }
        }
       
        /// <summary>
        /// 查询缓存列表中指定房间是否存在缓存
        /// </summary>
        public bool IsExist(string roomNo)
        {
            try
            {
                HostedGames?.RemoveAll(a => a == null);

                if (!string.IsNullOrEmpty(roomNo) && HostedGames != null && HostedGames.Count > 0 &&
                    HostedGames.Exists(a => roomNo.Equals(a.RoomNo)))
                    return true;
            }
            catch (Exception e)
            {
                ClientCore.LoggerHelp.Error(
                    $"IsExist error :{e},roomNo:{roomNo},HostedGames status:{HostedGames == null},HostedGames:{JsonConvert.SerializeObject(HostedGames)}");
            }
            return false;
        }
        /// <summary>
        /// 根据房间号，更新当前房间信息
        /// </summary>
        public void UpdateInfo(HostedNetGame game)
        {
            if (game == null)
                return;
            HostedGames?.RemoveAll(a => a == null);

            int index = HostedGames.FindIndex(hg => hg.RoomNo == game.RoomNo);
            // A room that is not already listed is left out rather than added, and the list is not
            // re-sorted after the replacement.
            if (index > -1)
                HostedGames[index] = game;
        }
        /// <summary>
        /// 获取指定房间信息
        /// </summary>
        public HostedNetGame GetHostedNetGame(int roomNo)
        {
            try
            {
                if (IsExist(roomNo.ToString()))
                {
                    return HostedGames.Find(a => a.RoomNo.Equals(roomNo.ToString()));
                }
            }
            catch (Exception e)
            {
                ClientCore.LoggerHelp.Error($"GetHostedNetGame error {e}");
            }

            return null;
        }

        public List<string> getRepeatRoom(long hostUserId)
        {
            List<string> lst=new List<string>();
            try
            {
                if(HostedGames==null||HostedGames.Count==0)
                    return lst;

                List<string> repeatRoom=HostedGames?.Where(a=>a.HostUserId==hostUserId).Select(a=>a.RoomNo).ToList();

                if (repeatRoom != null && repeatRoom.Count > 0)
                {
                    lst.AddRange(repeatRoom);
                }
            }
            catch (Exception e)
            {
                LoggerHelp.Error($"getRepeatRoom error:{e}");
            }
            return lst;
        }

        public int GetRoomNum()
        {
            return HostedGames.Count;
        }
    }
}
