// Stand-in for the multiplayer API: packet processors found by attribute, a session that tells
// host from client, packets written to bytes and handed to the connected players, and the game
// events, which the host's part raises. Not the multiplayer mod itself; nothing goes on a network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NebulaAPI.GameState;
using NebulaAPI.Interfaces;
using NebulaAPI.Networking;
using NebulaAPI.Packets;

namespace NebulaAPI
{
    /// <summary>The multiplayer mod as the mod loader sees it: a plug-in with its GUID.</summary>
    [BepInEx.BepInPlugin("dsp.nebula-multiplayer-api", "NebulaMultiplayerModApi", "2.0.0")]
    public class NebulaPlugin : BepInEx.BaseUnityPlugin
    {
    }

    public static class NebulaModAPI
    {
        // Processors by the full name of the packet type they take.
        private static readonly Dictionary<string, IPacketHandler> Processors = new Dictionary<string, IPacketHandler>();

        public static IMultiplayerSession MultiplayerSession { get; private set; }
        public static bool IsMultiplayerActive => MultiplayerSession != null;

        public static event Action OnMultiplayerGameStarted;
        public static event Action<INebulaConnection> OnPlayerJoinedGame;
        public static event Action OnMultiplayerGameEnded;

        public static void RegisterPackets(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                if (type.GetCustomAttribute<RegisterPacketProcessor>() == null)
                    continue;
                for (var t = type.BaseType; t != null; t = t.BaseType)
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(BasePacketProcessor<>))
                        Processors[t.GetGenericArguments()[0].FullName] = (IPacketHandler)Activator.CreateInstance(type);
            }
        }

        // ---- The host's part: what the game and the other players do.

        public static void StartGame(bool isServer)
        {
            MultiplayerSession = new Session(isServer);
            OnMultiplayerGameStarted?.Invoke();
        }

        public static void JoinPlayer()
        {
            if (!(MultiplayerSession is Session session) || !session.IsServer)
                throw new InvalidOperationException("no multiplayer game is hosted here");
            var player = new PlayerConnection();
            session.Players.Add(player);
            OnPlayerJoinedGame?.Invoke(player);
        }

        public static void EndGame()
        {
            OnMultiplayerGameEnded?.Invoke();
            MultiplayerSession = null;
        }

        /// <summary>Bytes as they go on the wire: the packet type's name, then what it writes.</summary>
        public static byte[] Write<T>(T packet) where T : INetSerializable
        {
            var stream = new MemoryStream();
            var writer = new DataWriter(stream);
            writer.Binary.Write(typeof(T).FullName);
            packet.Serialize(writer);
            return stream.ToArray();
        }

        /// <summary>Bytes arriving on this machine from another player.</summary>
        public static void Receive(byte[] data, INebulaConnection from)
        {
            if (MultiplayerSession == null || MultiplayerSession.IsServer)
                throw new InvalidOperationException("no multiplayer game is joined here as a client");
            var reader = new DataReader(new MemoryStream(data));
            string packetType = reader.Binary.ReadString();
            if (!Processors.TryGetValue(packetType, out var processor))
                throw new InvalidOperationException($"no processor registered for {packetType}");
            processor.Handle(reader, from);
        }

        private class Session : IMultiplayerSession, INetworkProvider
        {
            public readonly List<PlayerConnection> Players = new List<PlayerConnection>();

            public Session(bool isServer)
            {
                IsServer = isServer;
            }

            public bool IsServer { get; }
            public INetworkProvider Network => this;

            /// <summary>
            /// Packets only go into each player's Received list; the real API sends them over the
            /// network.
            /// </summary>
            public void SendPacket<T>(T packet) where T : INetSerializable
            {
                byte[] data = Write(packet);
                foreach (var player in Players)
                    player.Received.Add(data);
                Console.WriteLine($"[Nebula] sent {typeof(T).Name} ({data.Length} bytes) to {Players.Count} player(s)");
            }
        }

        private class DataWriter : INetDataWriter
        {
            public readonly BinaryWriter Binary;
            public DataWriter(Stream stream) => Binary = new BinaryWriter(stream);
            public void Put(float value) => Binary.Write(value);
        }

        private class DataReader : INetDataReader
        {
            public readonly BinaryReader Binary;
            public DataReader(Stream stream) => Binary = new BinaryReader(stream);
            public float GetFloat() => Binary.ReadSingle();
        }
    }

    /// <summary>A remote player, keeping the bytes handed to it.</summary>
    public class PlayerConnection : INebulaConnection
    {
        public readonly List<byte[]> Received = new List<byte[]>();
    }
}

namespace NebulaAPI.GameState
{
    public interface IMultiplayerSession
    {
        bool IsServer { get; }
        INetworkProvider Network { get; }
    }
}

namespace NebulaAPI.Interfaces
{
    public interface INetSerializable
    {
        void Serialize(INetDataWriter writer);
        void Deserialize(INetDataReader reader);
    }
}

namespace NebulaAPI.Networking
{
    public interface INetDataWriter
    {
        /// <summary>
        /// Only a float writer exists here; the real interface has Put overloads for many types.
        /// </summary>
        void Put(float value);
    }

    public interface INetDataReader
    {
        float GetFloat();
    }

    public interface INebulaConnection
    {
    }

    public interface INetworkProvider
    {
        void SendPacket<T>(T packet) where T : INetSerializable;
    }
}

namespace NebulaAPI.Packets
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterPacketProcessor : Attribute
    {
    }

    internal interface IPacketHandler
    {
        void Handle(INetDataReader reader, INebulaConnection conn);
    }

    public abstract class BasePacketProcessor<T> : IPacketHandler where T : INetSerializable, new()
    {
        public abstract void ProcessPacket(T packet, INebulaConnection conn);

        void IPacketHandler.Handle(INetDataReader reader, INebulaConnection conn)
        {
            var packet = new T();
            packet.Deserialize(reader);
            ProcessPacket(packet, conn);
        }
    }
}
