/*
 * Turns a map's packed preview into a png file. ExtractMapPreview joins the numbered [PreviewPack]
 * lines, Base64-decodes them and passes the bytes to DecodePack. DecodePack walks the chunk
 * headers and hands each chunk to DecompressLzo, which writes into one shared pixel buffer at that
 * chunk's offset. CreatePng then wraps the RGB rows in a minimal png: header, one zlib data chunk
 * and the end chunk, each with its CRC. Every failure is caught at the top, logged and reported as
 * false.
 */
using ClientCore;
using ClientCore.FileUtils;
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CncElectron.Domain.Multiplayer.GameMap
{
    /// <summary>
    /// 把地图 [PreviewPack] 中的预览图解成 png：Base64 数据由若干块组成，每块为
    /// 压缩长度(2字节)、原长度(2字节)与 LZO1X 数据，解出 [Preview] Size 宽高的 24 位 RGB 像素
    /// </summary>
    public static class MapPreviewExtractor
    {
        public static bool ExtractMapPreview(IniFile mapIni, string outputPath)
        {
            try
            {
                int[] size = Map.ParseRectangle(mapIni.GetStringValue("Preview", "Size", ""));
                var pack = new StringBuilder();
                // Lines are read from 1 upward and reading stops at the first missing number, so a
                // gap ends the data early.
                for (int i = 1; ; i++)
                {
                    string line = mapIni.GetStringValue("PreviewPack", i.ToString(), null);
                    if (line == null)
                    {
                        break;
                    }
                    pack.Append(line);
                }
                // A missing or empty size, or no pack data, returns false before any decoding.
                if (size == null || size[2] <= 0 || size[3] <= 0 || pack.Length == 0)
                {
                    return false;
                }
                // The buffer holds three bytes per pixel; a 4 by 2 preview needs 24 bytes.
                byte[] pixels = DecodePack(Convert.FromBase64String(pack.ToString()), size[2] * size[3] * 3);
                File.WriteAllBytes(outputPath, CreatePng(size[2], size[3], pixels));
                return true;
            }
            catch (Exception ex)
            {
                LoggerHelp.Error($"ExtractMapPreview error:{ex}");
            }
            return false;
        }

        private static byte[] DecodePack(byte[] pack, int length)
        {
            // The buffer is zero-filled first, so areas that no chunk covers come out black.
            byte[] output = new byte[length];
            int inputIndex = 0;
            int outputIndex = 0;
            // Stops when fewer than four header bytes remain or the buffer is full.
            while (inputIndex + 4 <= pack.Length && outputIndex < length)
            {
                // Both lengths are little-endian; header bytes 10 00 00 20 mean 16 packed bytes
                // that expand to 8192.
                int packedLength = BinaryPrimitives.ReadUInt16LittleEndian(pack.AsSpan(inputIndex));
                int unpackedLength = BinaryPrimitives.ReadUInt16LittleEndian(pack.AsSpan(inputIndex + 2));
                inputIndex += 4;
                DecompressLzo(pack, inputIndex, inputIndex + packedLength, output, outputIndex);
                inputIndex += packedLength;
                // The output position moves by the declared unpacked length, not by what the
                // decompressor actually wrote.
                outputIndex += unpackedLength;
            }
            return output;
        }

        /// <summary>
        /// LZO1X 解压；state 为上一条指令复制的字面字节数（0、1-3，或 4 表示 4 个以上）
        /// </summary>
        private static void DecompressLzo(byte[] input, int ip, int end, byte[] output, int op)
        {
            int state = 0;
            // A first byte above 17 starts with a plain copy of that many bytes minus 17; byte 20
            // copies three bytes, and state is capped at 4 so that the next instruction reads as
            // though it follows a long literal run.
            if (input[ip] > 17)
            {
                state = input[ip++] - 17;
                Array.Copy(input, ip, output, op, state);
                ip += state;
                op += state;
                state = Math.Min(state, 4);
            }
            while (ip < end)
            {
                int instruction = input[ip++];
                int length;
                int distance;
                if (instruction < 16)
                {
                    // After a match, or at the very start, an instruction below 16 is a literal
                    // run: 5 copies 8 bytes, and 0 copies 18 plus the extension read by
                    // ReadLength.
                    if (state == 0)
                    {
                        length = 3 + (instruction != 0 ? instruction : 15 + ReadLength(input, ref ip));
                        Array.Copy(input, ip, output, op, length);
                        ip += length;
                        op += length;
                        state = 4;
                        continue;
                    }
                    // Directly after a short literal, this is a 2-byte match from nearby; after a
                    // run of four or more literals it is a 3-byte match at least 2049 bytes back.
                    distance = (input[ip++] << 2) + (instruction >> 2) + 1 + (state == 4 ? 2048 : 0);
                    length = state == 4 ? 3 : 2;
                }
                else if (instruction < 32)
                {
                    length = 2 + ((instruction & 7) != 0 ? instruction & 7 : 7 + ReadLength(input, ref ip));
                    distance = 16384 + ((instruction & 8) << 11) + (BinaryPrimitives.ReadUInt16LittleEndian(input.AsSpan(ip)) >> 2);
                    // A distance of exactly 16384 is the end-of-stream marker, so the method
                    // returns here.
                    if (distance == 16384)
                    {
                        return;
                    }
                    // For this instruction and the next, the count of trailing literal bytes comes
                    // from the low two bits of the first distance byte, so that byte replaces the
                    // instruction before the shared step below.
                    instruction = input[ip];
                    ip += 2;
                }
                else if (instruction < 64)
                {
                    length = 2 + ((instruction & 31) != 0 ? instruction & 31 : 31 + ReadLength(input, ref ip));
                    distance = (BinaryPrimitives.ReadUInt16LittleEndian(input.AsSpan(ip)) >> 2) + 1;
                    instruction = input[ip];
                    ip += 2;
                }
                else
                {
                    // Instruction 0x45 gives length 3, and with a next byte of 2 the distance is
                    // 2*8 + 1 + 1 = 18; its low bits, 1, then call for one literal byte.
                    length = instruction < 128 ? 3 + ((instruction >> 5) & 1) : 5 + ((instruction >> 5) & 3);
                    distance = (input[ip++] << 3) + ((instruction >> 2) & 7) + 1;
                }
                // The copy goes one byte at a time so that a match can overlap its own output;
                // distance 1 with length 5 repeats the last byte five times.
                for (int i = 0; i < length; i++, op++)
                {
                    output[op] = output[op - distance];
                }
                // Each match is followed by zero to three literal bytes, and that count also
                // becomes the state that decides how the next instruction is read.
                state = instruction & 3;
                Array.Copy(input, ip, output, op, state);
                ip += state;
                op += state;
            }
        }

        /// <summary>
        /// 长度扩展：每个 0 字节加 255，再加上之后的非 0 字节
        /// </summary>
        private static int ReadLength(byte[] input, ref int ip)
        {
            int length = 0;
            // Each zero byte adds 255 and the first non-zero byte ends the value, so the bytes 0 0
            // 7 give 517.
            while (input[ip] == 0)
            {
                length += 255;
                ip++;
            }
            return length + input[ip++];
        }

        private static byte[] CreatePng(int width, int height, byte[] pixels)
        {
            var image = new MemoryStream();
            // The stream is left open, and the using block must end before image.ToArray, because
            // the zlib data is completed only when the stream is disposed.
            using (var zlib = new ZLibStream(image, CompressionLevel.Optimal, true))
            {
                for (int y = 0; y < height; y++)
                {
                    // Each row starts with filter type 0, meaning no filter, followed by its
                    // width*3 RGB bytes.
                    zlib.WriteByte(0);
                    zlib.Write(pixels, y * width * 3, width * 3);
                }
            }
            byte[] header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            // Bit depth 8 and colour type 2 give 8-bit RGB; the three zero bytes after them select
            // the default compression, filter and interlace methods.
            header[8] = 8;
            header[9] = 2;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", image.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Writes the data length, then the type and data, then a CRC-32 over the type and data
        /// only, all in big-endian as png requires.
        /// </summary>
        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 4];
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 0);
            data.CopyTo(chunk, 4);
            byte[] number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(chunk);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in chunk)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    // Bitwise form of the reflected CRC-32 used by png; the register starts at all
                    // ones and is inverted at the end.
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
            png.Write(number);
        }
    }
}
