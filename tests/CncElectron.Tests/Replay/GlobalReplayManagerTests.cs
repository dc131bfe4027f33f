/*
 * A new instance is built for every test. The constructor writes a spawn.ini naming the local port
 * and two other players. It also writes a game.bin of three length-prefixed recorded packets, two
 * for frame 5 and one for frame 6, then starts the relay on a free UDP port. A loopback UdpClient
 * plays the game side: Send and RequestFrame build datagrams, and ReceiveAll collects every reply
 * until the 500 ms receive timeout. Dispose calls Clean, so the next instance can start the relay
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ReplayCore;
using ReplayCore.Services;
using Xunit;

namespace CncElectron.Tests.Replay
{
    /// <summary>
    /// The local replay relay, started as GameReplayComponent starts it and driven over UDP as the game drives it.
    /// </summary>
    public class GlobalReplayManagerTests : IDisposable
    {
        /// <summary>
        /// Equals Port under [Settings] in spawn.ini; requests from any other id are ignored, as
        /// the unknown-client test shows.
        /// </summary>
        private const short GameId = 13928;
        private readonly GlobalReplayManager manager = GlobalReplayManager.Initialize();
        private readonly UdpClient game = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly int port;

        public GlobalReplayManagerTests()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            // The other players' ports, 101 and 102, turn up as the senders of the relay's
            // replies.
            File.WriteAllText(Path.Combine(dir, "spawn.ini"), "[Settings]\nPort=13928\n[Other1]\nName=a\nPort=101\n[Other2]\nName=b\nPort=102\n");
            using (var writer = new BinaryWriter(File.Create(Path.Combine(dir, "game.bin"))))
            {
                foreach (var packet in new[] { Recorded(5, 1), Recorded(5, 2), Recorded(6, 3) })
                {
                    // BinaryWriter writes the length as a four-byte little-endian int, followed by
                    // the raw packet bytes.
                    writer.Write(packet.Length);
                    writer.Write(packet);
                }
            }
            using (var probe = new UdpClient(0))
            {
                // Binding port 0 lets the OS pick a free port; the probe is then released so the
                // relay can bind it.
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            manager.RefreshData(Path.Combine(dir, "game.bin"), Path.Combine(dir, "spawn.ini"));
            manager.AddRequestTable(GameId);
            var started = new ManualResetEventSlim();
            // The handler is attached before Init so the start cannot be missed; the wait is
            // capped at 10 seconds.
            manager.ServiceStarted += started.Set;
            manager.Init(port);
            started.Wait(10000);
            manager.ServiceStarted -= started.Set;
            // Connecting makes Send go to the relay and makes Receive accept datagrams only from
            // it.
            game.Connect(IPAddress.Loopback, port);
            // This timeout is what ends ReceiveAll, so every collect takes at least half a second.
            game.Client.ReceiveTimeout = 500;
        }

        public void Dispose()
        {
            manager.Clean();
            game.Dispose();
        }

        // 8-byte tunnel header, 18-byte game header (type DATA_NOACK, packet id 77), event: marker at 0, frame index at 3
        private static byte[] Recorded(int frame, byte marker)
        {
            // Recorded(5, 1) gives 39 bytes, with 1 at index 26 and 5 as a little-endian int from
            // 29 to 32.
            var packet = new byte[8 + 18 + 13];
            packet[14] = (byte)PacketType.DATA_NOACK;
            BitConverter.GetBytes(77).CopyTo(packet, 16);
            packet[26] = marker;
            BitConverter.GetBytes(frame).CopyTo(packet, 29);
            return packet;
        }

        private void Send(short from, MagicType magic, int headerLength, byte[] ev)
        {
            // The layout is a four-byte prefix (sender id at 0 and 101 at 2, both in network
            // order), then a header of headerLength bytes with the magic at offset 8, then the
            // event; all other bytes stay zero.
            var packet = new byte[4 + headerLength + ev.Length];
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(from)).CopyTo(packet, 0);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)101)).CopyTo(packet, 2);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)magic)).CopyTo(packet, 8);
            ev.CopyTo(packet, 4 + headerLength);
            game.Send(packet, packet.Length);
        }

        private void RequestFrame(short from, int frame)
        {
            // Uses the same 13-byte event layout as a recorded packet, with the requested frame at
            // offset 3, and an 18-byte private header.
            var ev = new byte[13];
            BitConverter.GetBytes(frame).CopyTo(ev, 3);
            Send(from, MagicType.Private, 18, ev);
        }

        private List<byte[]> ReceiveAll()
        {
            var packets = new List<byte[]>();
            var from = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                while (true)
                {
                    // Every datagram is kept until the receive timeout throws SocketException,
                    // which ends the loop.
                    packets.Add(game.Receive(ref from));
                }
            }
            catch (SocketException)
            {
            }
            return packets;
        }

        [Fact]
        public void RecordedFrameComesBackOnceFromEachRecordedPlayer()
        {
            RequestFrame(GameId, 5);
            var replies = ReceiveAll();

            // Frame 5 has two recorded packets, and each is sent once from each of the two other
            // players: 2 × 2 = 4.
            Assert.Equal(4, replies.Count);
            foreach (var reply in replies)
            {
                Assert.Equal(GameId, IPAddress.NetworkToHostOrder(BitConverter.ToInt16(reply, 2)));
                // A reply is the four-byte prefix followed by the game header and the event, so
                // recorded offsets shift down by 4. The first four header bytes hold RA2Hash of
                // the reply from offset 8.
                Assert.Equal(Motivator.RA2Hash(reply, 8), BitConverter.ToUInt32(reply, 4));
                Assert.Equal((byte)PacketType.DATA_NOACK, reply[10]);
            }
            var bySender = replies.GroupBy(r => IPAddress.NetworkToHostOrder(BitConverter.ToInt16(r, 0))).OrderBy(g => g.Key).ToList();
            Assert.Equal(new short[] { 101, 102 }, bySender.Select(g => g.Key));
            foreach (var sent in bySender)
            {
                // Each sender's replies are renumbered 0 and 1 in place of the recorded packet id
                // 77.
                Assert.Equal(new[] { 0, 1 }, sent.Select(r => BitConverter.ToInt32(r, 12)).OrderBy(id => id));
                // Markers 1 and 2 show both frame-5 packets were sent; frame 6's marker 3 never
                // appears.
                Assert.Equal(new byte[] { 1, 2 }, sent.Select(r => r[22]).OrderBy(marker => marker));
            }
        }

        [Fact]
        public void WaitingMessageIsAnsweredForEachRecordedPlayer()
        {
            var waiting = new byte[51];
            BitConverter.GetBytes(15).CopyTo(waiting, 0);
            BitConverter.GetBytes(60).CopyTo(waiting, 47);
            // The 51-byte event is sent with the global magic and a 10-byte header.
            Send(GameId, MagicType.Global, 10, waiting);
            var answers = ReceiveAll();

            // Each answer carries one other player's name from spawn.ini as zero-padded ASCII in
            // 43 bytes at offset 18.
            Assert.Equal(new[] { "a", "b" }, answers.Select(r => Encoding.ASCII.GetString(r, 18, 43).TrimEnd('\0')).OrderBy(name => name));
            // With a four-byte prefix and a 10-byte header, the event starts at 14, so the value
            // 60 placed at event offset 47 must come back there.
            Assert.All(answers, r => Assert.Equal(60, BitConverter.ToInt32(r, 14 + 47)));
        }

        [Fact]
        public void PacketFromUnknownClientIsIgnored()
        {
            RequestFrame(999, 5);
            RequestFrame(GameId, 6);

            // Frame 6 alone gives one packet from each of two players, so a count of 2 shows the
            // request from 999 produced nothing.
            Assert.Equal(2, ReceiveAll().Count);
        }

        [Fact]
        public void CleanFreesThePort()
        {
            manager.Clean();

            // Binding the same port would throw if the relay still held it.
            using (new UdpClient(port))
            {
            }
        }
    }
}
