/*
 * Loads the whole recording into memory at construction. The file is a series of records, each an
 * int32 length followed by that many packet bytes. Packets are grouped by the frame index read
 * from inside each packet, and lookups then return every packet of one frame.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ReplayCore.Services
{
    /// <summary>
    /// The recorded packets of a recording file (format in DataService), grouped by frame index.
    /// </summary>
    public class PacketGenerator
    {
        private readonly Dictionary<int, List<byte[]>> frames = new Dictionary<int, List<byte[]>>();

        public PacketGenerator(string recordFilePath)
        {
            using (var reader = new BinaryReader(File.OpenRead(recordFilePath)))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    // At the end of a truncated file, ReadBytes returns fewer bytes than the
                    // length asked for.
                    byte[] packet = reader.ReadBytes(reader.ReadInt32());
                    // The frame index is a machine-order int32 at byte 29 (26 + 3), so a packet
                    // shorter than 33 bytes throws here.
                    int frame_index = BitConverter.ToInt32(packet, 26 + 3);
                    if (!frames.TryGetValue(frame_index, out var packets))
                    {
                        packets = new List<byte[]>();
                        frames.Add(frame_index, packets);
                    }
                    // Packets of one frame keep their order in the file.
                    packets.Add(packet);
                }
            }
        }

        public bool TryGetPackets(int frameIndex, out List<byte[]> packets)
        {
            return frames.TryGetValue(frameIndex, out packets);
        }
    }
}
