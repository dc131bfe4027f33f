// Stand-in for the platform's servers: the seed data of seed.json and the files made from it at start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using ClientCore;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    /// <summary>
    /// The content of seed.json.
    /// </summary>
    public class Seed
    {
        public string BroadcastChannel { get; set; }
        public JObject RoomConfig { get; set; }
        public JObject MatchTimes { get; set; }
        public string MinVersion { get; set; }
        public List<SeedVersion> Versions { get; set; }
        public string GameArchive { get; set; }
        public Dictionary<string, string> GameFiles { get; set; }
        public List<SeedTunnel> Tunnels { get; set; }
        public string MapPreview { get; set; }
        public List<SeedMap> Maps { get; set; }
        public List<SeedRule> Rules { get; set; }
        public SeedReplay Replay { get; set; }

        public static Seed Load(string path)
        {
            return JsonConvert.DeserializeObject<Seed>(File.ReadAllText(path));
        }
    }

    public class SeedVersion
    {
        public string Version { get; set; }
        public int ClientType { get; set; }
        public long PubTime { get; set; }
    }

    public class SeedTunnel
    {
        public string Name { get; set; }
        public int Port { get; set; }
        public string Country { get; set; }
        public int MaxClients { get; set; }
    }

    public class SeedMap
    {
        public string Name { get; set; }
        public string Author { get; set; }
        public List<string> Modes { get; set; }
        public int MaxPlayers { get; set; }
        public List<string> Labels { get; set; }
        public int Category { get; set; }
        public int GameVersion { get; set; }
        public string Description { get; set; }
        public JArray Preset { get; set; }
    }

    public class SeedRule
    {
        public int Type { get; set; }
        public bool Ladder { get; set; }
        public int OpenFrom { get; set; }
        public int OpenTo { get; set; }
        public long SeasonId { get; set; }
        public string SeasonName { get; set; }
        public string SeasonRule { get; set; }
        public JArray Configs { get; set; }
        public List<SeedRuleMap> Maps { get; set; }
    }

    public class SeedRuleMap
    {
        public string Map { get; set; }
        public string Mode { get; set; }
    }

    public class SeedReplay
    {
        public string GameId { get; set; }
        public string Date { get; set; }
        public int Port { get; set; }
        public string Map { get; set; }
        public List<SeedReplayPlayer> Players { get; set; }
        public List<SeedReplayFrame> Frames { get; set; }
    }

    public class SeedReplayPlayer
    {
        public string Name { get; set; }
        public int ClientId { get; set; }
    }

    public class SeedReplayFrame
    {
        public int Frame { get; set; }
        public int Packets { get; set; }
    }

    public partial class Platform
    {
        /// <summary>
        /// version -> (package file under update/, its MD5)
        /// </summary>
        private readonly Dictionary<string, (string File, string Md5)> updatePackages = new Dictionary<string, (string, string)>();

        private int replayPacketCount;

        /// <summary>
        /// The game archive, one update package per version (a text file naming the version), and the replay: its archive
        /// (spawn.ini and spawnmap.ini, password from the game id) at replay/{gameId}.zip, its game-bin at {date}/{gameId}.zip,
        /// and the recording and spawn.ini that the replay center's relay reads under relay/.
        /// </summary>
        private void MakeFiles()
        {
            SaveZip(seed.GameArchive, null, seed.GameFiles.ToDictionary(a => a.Key, a => Encoding.UTF8.GetBytes(a.Value)));
            foreach (var version in seed.Versions)
            {
                string file = $"update/CncElectron-{version.Version}.zip";
                SaveZip(file, null, new Dictionary<string, byte[]> { ["version.txt"] = Encoding.UTF8.GetBytes($"CncElectron update package {version.Version}\n") });
                updatePackages[version.Version] = (file, Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(Path.Combine(FilesPath, file)))));
            }

            var replay = seed.Replay;
            var spawn = new StringBuilder($"[Settings]\r\nGameID={replay.GameId}\r\nScenario=spawnmap.ini\r\nName=Viewer\r\nPort=0\r\nPlayerCount={replay.Players.Count}\r\n");
            for (int i = 0; i < replay.Players.Count; i++)
            {
                spawn.Append($"\r\n[Other{i + 1}]\r\nName={replay.Players[i].Name}\r\nPort={replay.Players[i].ClientId}\r\n");
            }
            SaveZip($"replay/{replay.GameId}.zip", UniversalUtil.GetMapPassword(replay.GameId), new Dictionary<string, byte[]>
            {
                ["spawn.ini"] = Encoding.UTF8.GetBytes(spawn.ToString()),
                ["spawnmap.ini"] = Encoding.UTF8.GetBytes(MapText(seed.Maps.Find(a => a.Name == replay.Map)))
            });
            byte[] recording = Recording(replay);
            SaveZip($"{replay.Date}/{replay.GameId}.zip", null, new Dictionary<string, byte[]> { [replay.GameId + ".bin"] = recording });
            Directory.CreateDirectory(Path.Combine(FilesPath, "relay"));
            File.WriteAllBytes(Path.Combine(FilesPath, "relay", replay.GameId + ".bin"), recording);
            File.WriteAllText(Path.Combine(FilesPath, "relay", "spawn.ini"), spawn.ToString());
        }

        /// <summary>
        /// The ReplayCore recording: records [int32 little-endian length][tunnel packet]; each packet is the 8-byte tunnel
        /// header (sender and receiver id, network order, 4 zero bytes), the 18-byte game header (RA2Hash, magic, type at
        /// packet offset 14, packet id) and a 16-byte event whose int32 at offset 3 is the frame index. The players send in turn.
        /// </summary>
        private byte[] Recording(SeedReplay replay)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            foreach (var frame in replay.Frames)
            {
                for (int i = 0; i < frame.Packets; i++, replayPacketCount++)
                {
                    var sender = replay.Players[replayPacketCount % replay.Players.Count];
                    byte[] packet = new byte[8 + 18 + 16];
                    BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)sender.ClientId)).CopyTo(packet, 0);
                    BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)0x4AA)).CopyTo(packet, 12);
                    BitConverter.GetBytes(replayPacketCount).CopyTo(packet, 16);
                    packet[26] = 0x0A;
                    BitConverter.GetBytes(frame.Frame).CopyTo(packet, 26 + 3);
                    BitConverter.GetBytes((short)1).CopyTo(packet, 26 + 11);
                    BitConverter.GetBytes(RA2Hash(packet, 12)).CopyTo(packet, 8);
                    writer.Write(packet.Length);
                    writer.Write(packet);
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// The game's packet hash over the bytes from the given offset, in 4-byte little-endian words, the last one zero-padded.
        /// </summary>
        private static uint RA2Hash(byte[] buffer, int offset)
        {
            uint hash = 0;
            for (int i = offset; i < buffer.Length; i += 4)
            {
                byte[] word = new byte[4];
                Array.Copy(buffer, i, word, 0, Math.Min(4, buffer.Length - i));
                hash = BitConverter.ToUInt32(word, 0) + (hash >> 31) + 2 * hash;
            }
            return hash;
        }

        /// <summary>
        /// Writes a zip under the files folder, password-protected when a password is given.
        /// </summary>
        private void SaveZip(string file, string password, Dictionary<string, byte[]> entries)
        {
            string path = Path.Combine(FilesPath, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var zip = new ZipFile())
            {
                zip.Password = password;
                foreach (var entry in entries)
                {
                    zip.AddEntry(entry.Key, entry.Value);
                }
                zip.Save(path);
            }
        }
    }
}
