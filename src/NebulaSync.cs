/*
 * Syncs the mining multiplier from the host to clients through the Nebula API. The host calls
 * Broadcast, which sends the current static multiplier in a packet. On each client the registered
 * processor applies it with ApplyMiningMultiplier, which updates the static values but not the
 * config entry.
 */
using NebulaAPI;
using NebulaAPI.Interfaces;
using NebulaAPI.Packets;
using NebulaAPI.Networking;

namespace DSPMinerMultiplier
{
    /// <summary>Carries the host's current mining multiplier to every client.</summary>
    public class MinerMultiplierPacket : INetSerializable
    {
        public float MiningMultiplier { get; set; }

        public void Serialize(INetDataWriter writer) => writer.Put(MiningMultiplier);
        /// <summary>
        /// Reading must mirror Serialize exactly: a single float.
        /// </summary>
        public void Deserialize(INetDataReader reader) => MiningMultiplier = reader.GetFloat();
    }

    /// <summary>Client side: applies the synced multiplier locally (never re-broadcasts).</summary>
    [RegisterPacketProcessor]
    public class MinerMultiplierPacketProcessor : BasePacketProcessor<MinerMultiplierPacket>
    {
        public override void ProcessPacket(MinerMultiplierPacket packet, INebulaConnection conn)
        {
            MinerMultiplierPlugin.Log.LogInfo($"收到主机同步的采矿倍率: {packet.MiningMultiplier}x");
            // Calls ApplyMiningMultiplier instead of SetMultiplier, so the value is clamped to
            // 1..1000 and power is recomputed, but the client neither saves it nor sends it back.
            MinerMultiplierPlugin.ApplyMiningMultiplier(packet.MiningMultiplier);
        }
    }

    /// <summary>Host->client sync helper. All calls are guarded so single-player is unaffected.</summary>
    public static class NebulaSync
    {
        /// <summary>True once Nebula is confirmed installed.</summary>
        public static bool Available { get; set; }

        public static void Broadcast()
        {
            // Available is tested first, so the Nebula API is not queried unless Nebula was found
            // at startup.
            if (!Available || !NebulaModAPI.IsMultiplayerActive)
                return;
            try
            {
                var session = NebulaModAPI.MultiplayerSession;
                // Clients return here, so only the host ever sends.
                if (session == null || !session.IsServer)
                    return;
                session.Network.SendPacket(new MinerMultiplierPacket
                {
                    MiningMultiplier = MinerMultiplierPlugin.MiningMultiplier
                });
                MinerMultiplierPlugin.Log.LogInfo(
                    $"已向客户端广播采矿倍率: {MinerMultiplierPlugin.MiningMultiplier}x");
            }
            catch (System.Exception e)
            {
                MinerMultiplierPlugin.Log.LogWarning($"广播倍率失败: {e.Message}");
            }
        }
    }
}
