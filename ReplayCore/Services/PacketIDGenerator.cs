/*
 * Hands out packet IDs per client. Each client ID gets, on first use, its own counter per
 * PacketType, while one global counter is shared by all. Each call returns the current value and
 * then increments it, so every counter starts at 0.
 */
using System;
using System.Collections.Generic;

namespace ReplayCore.Services
{
    public class PacketIDGenerator
    {
        private readonly Dictionary<short, SinglePlayerPacketID> IDGeneratorDict = new Dictionary<short, SinglePlayerPacketID>();
        
        private SinglePlayerPacketID GetPlayerPacketID(short clientID)
        {
            if (IDGeneratorDict.TryGetValue(clientID, out var playerIDGenerator))
            {
                return playerIDGenerator;
            }
            else
            {
                // One slot per enum value, COUNT included, so four counters.
                var playerPacketID = new int[Enum.GetValues(typeof(PacketType)).Length];
                for(int i=0;i< playerPacketID.Length;i++)
                {
                    playerPacketID[i] = 0;
                }
                playerIDGenerator = new SinglePlayerPacketID()
                {
                    PrivateID = playerPacketID
                };
                IDGeneratorDict.Add(clientID, playerIDGenerator);
                return playerIDGenerator;
            }
        }

        public int NextGlobalSendID(short clientID)
        {
            return GetPlayerPacketID(clientID).NextGlobalID();
        }

        public int NextPrivateSendID(short clientID,PacketType type)
        {
            return GetPlayerPacketID(clientID).NextPrivateID(type);
        }

        private struct SinglePlayerPacketID
        {
            /// <summary>
            /// The struct is copied out of the dictionary, but increments persist because they go
            /// through this shared array reference.
            /// </summary>
            public int[] PrivateID;
            /// <summary>
            /// Static, so a single sequence is shared across all clients and all generator
            /// instances.
            /// </summary>
            public static int GlobalID;
            public int NextPrivateID(PacketType type)
            {
                int t = PrivateID[(int)type];
                PrivateID[(int)type]++;
                return t;
            }
            public int NextGlobalID()
            {
                int t = GlobalID;
                GlobalID++;
                return t;
            }
        }
    }
}
