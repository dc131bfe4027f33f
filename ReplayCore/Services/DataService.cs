using System.Collections.Generic;

namespace ReplayCore.Services
{
    /// <summary>
    /// Loads a recording and its spawn.ini once and hands them out by game id.
    /// Recording file format: a sequence of records [int32 little-endian length][packet bytes]. Each
    /// packet is a whole tunnel packet: the 8-byte tunnel header (int16 network-order sender client
    /// id, int16 network-order receiver id, 4 zero bytes), then the 18-byte game header (uint32
    /// RA2Hash, int16 network-order magic, the PacketType byte at packet offset 14, a zero byte,
    /// int32 packet id, 6 zero bytes), then the event, whose int32 at event offset 3 is the frame
    /// index.
    /// </summary>
    public class DataService
    {
        private readonly Dictionary<GameIDEnum, DataSource> data_sources = new Dictionary<GameIDEnum, DataSource>();

        public DataService(string recordFilePath, string iniFilePath)
        {
            data_sources.Add(GameIDEnum.Replay1, new SingleServiceGameData
            {
                packet_generator = new PacketGenerator(recordFilePath),
                spawn_ini = new SpawnINILoader(iniFilePath)
            });
        }

        public bool TryGet(GameIDEnum gameID, out DataSource data_source)
        {
            return data_sources.TryGetValue(gameID, out data_source);
        }

        public void RemoveAll()
        {
            data_sources.Clear();
        }

        private class SingleServiceGameData : DataSource
        {
            public PacketGenerator packet_generator { get; set; }

            public SpawnINILoader spawn_ini { get; set; }
        }
    }
}
