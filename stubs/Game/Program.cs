// Stand-in for the game: a test run or match writes stats.dmp; a playback (-PLAYBACK) replays frames from the tunnel in spawn.ini.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

// Reads spawn.ini into keys qualified by their section, such as Settings.Port. Without -PLAYBACK
// it writes the arguments and every .Name entry to stats.dmp. With -PLAYBACK it sends one loading
// packet, then one frame packet per round, counting the replies whose hash matches, until 20
// rounds in a row bring no new reply.
var ini = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
string section = "";
foreach (var line in File.Exists("spawn.ini") ? File.ReadAllLines("spawn.ini") : new string[0])
{
    var text = line.Trim();
    if (text.StartsWith("["))
        section = text.Trim('[', ']');
    else if (text.Contains('='))
        ini[section + "." + text.Substring(0, text.IndexOf('=')).Trim()] = text.Substring(text.IndexOf('=') + 1).Trim();
}

if (!args.Contains("-PLAYBACK"))
{
    File.WriteAllLines("stats.dmp", ini.Where(p => p.Key.EndsWith(".Name")).Select(p => p.Key + "=" + p.Value).Prepend(string.Join(" ", args)));
    return 0;
}

short own = short.Parse(ini["Settings.Port"]);
short player = short.Parse(ini.GetValueOrDefault("Other1.Port", "0"));
int players = Enumerable.Range(1, 7).Count(i => ini.ContainsKey("Other" + i + ".Port"));
var udp = new UdpClient();
udp.Connect(ini["Tunnel.Ip"], int.Parse(ini["Tunnel.Port"]));
udp.Client.ReceiveTimeout = 50;
int sendId = 0, loaded = 0, replayed = 0;

uint Hash(byte[] bytes)
{
    uint hash = 0;
    var padded = bytes.Concat(new byte[3]).ToArray();
    for (int i = 0; i + 4 <= padded.Length; i += 4)
        hash = BitConverter.ToUInt32(padded, i) + (hash >> 31) + 2 * hash;
    return hash;
}

// [own id][player id] tunnel header, then [hash][network-order magic][header rest][event]
void Send(short magic, byte[] header, byte[] ev)
{
    var game = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(magic)).Concat(header).Concat(ev).ToArray();
    udp.Send(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(own)).Concat(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(player)))
        .Concat(BitConverter.GetBytes(Hash(game))).Concat(game).ToArray());
}

void Receive()
{
    var from = new IPEndPoint(IPAddress.Any, 0);
    try
    {
        while (true)
        {
            var packet = udp.Receive(ref from);
            if (BitConverter.ToUInt32(packet, 4) != Hash(packet.Skip(8).ToArray()))
                continue;
            if (IPAddress.NetworkToHostOrder(BitConverter.ToInt16(packet, 8)) == 0x3612)
                loaded++;
            else
                replayed++;
        }
    }
    catch (SocketException)
    {
    }
}

// loading done: waiting message [int32 15][43-byte name][int32 progress]
var name = (ini.GetValueOrDefault("Settings.Name") ?? "").PadRight(43, '\0').Substring(0, 42) + "\0";
Send(0x3612, BitConverter.GetBytes(sendId++), BitConverter.GetBytes(15).Concat(Encoding.ASCII.GetBytes(name)).Concat(BitConverter.GetBytes(100)).ToArray());
Receive();
Console.WriteLine($"loaded players: {loaded} of {players}");

// one private packet per frame, the frame index at event offset 3, until a second passes with no replies
for (int frame = 0, idle = 0; idle < 20; frame++)
{
    int before = replayed;
    var ev = new byte[13];
    BitConverter.GetBytes(frame).CopyTo(ev, 3);
    Send(0x4AA, new byte[2].Concat(BitConverter.GetBytes(sendId++)).Concat(new byte[6]).ToArray(), ev);
    Receive();
    idle = replayed > before ? 0 : idle + 1;
}
Console.WriteLine($"replayed packets: {replayed}");
return 0;
