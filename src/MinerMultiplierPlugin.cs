using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace DSPMinerMultiplier
{
    /// <summary>
    /// Only affects miners (矿机). The multiplier panel opens with a configurable hotkey.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("dsp.nebula-multiplayer-api", BepInDependency.DependencyFlags.SoftDependency)]
    public class MinerMultiplierPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.velmerix.dsp.minermultiplier";
        public const string PluginName = "DSP Miner Multiplier";
        public const string PluginVersion = "1.3.0";

        internal static ManualLogSource Log;

        // Current multiplier (1 = normal).
        public static float MiningMultiplier = 10f;
        public static float PowerMultiplier = 1f;
        internal static ConfigEntry<float> MiningMultiplierEntry;

        private ConfigEntry<float> _miningMultiplier;
        private ConfigEntry<KeyCode> _modifierKey;
        private ConfigEntry<KeyCode> _toggleKey;
        private MultiplierUI _ui;

        private void Awake()
        {
            Log = Logger;

            _miningMultiplier = Config.Bind(
                "General", "采矿倍率 MiningMultiplier", 10f,
                new ConfigDescription(
                    "采矿机的采矿速度倍率，范围 1 ~ 1000。耗电按 1~256 线性同步增长。",
                    new AcceptableValueRange<float>(1f, 1000f)));

            _modifierKey = Config.Bind("Hotkey", "修饰键 ModifierKey", KeyCode.LeftAlt,
                "与切换键组合使用的修饰键");
            _toggleKey = Config.Bind("Hotkey", "切换键 ToggleKey", KeyCode.F1,
                "与修饰键组合打开/关闭倍率面板");

            // The static fields start at 10x; this replaces them with the saved config value
            // before the patches below can read them.
            ApplyMiningMultiplier(_miningMultiplier.Value);
            MiningMultiplierEntry = _miningMultiplier;
            _miningMultiplier.SettingChanged += delegate(object s, System.EventArgs e)
            {
                // SetMultiplier writes the entry after applying, which raises this event again;
                // the tolerance check makes that echo a no-op. Edits made elsewhere, such as in a
                // config manager, still get applied and sent to clients.
                if (System.Math.Abs(_miningMultiplier.Value - MiningMultiplier) > 0.001f)
                {
                    ApplyMiningMultiplier(_miningMultiplier.Value);
                    NebulaSync.Broadcast();
                }
            };

            var harmony = new Harmony(PluginGuid);
            harmony.PatchAll(typeof(MinerPatches));
            harmony.PatchAll(typeof(DisplayPatches));

            _ui = gameObject.AddComponent<MultiplierUI>();
            _ui.Init(_miningMultiplier, _modifierKey, _toggleKey);

            InitNebula();

            // Writes the bound entries to the config file, so it lists all three keys even on
            // first run.
            Config.Save();
            Logger.LogInfo($"{PluginName} {PluginVersion} 已加载，采矿 {MiningMultiplier}x，耗电 {PowerMultiplier:F2}x。" +
                           $"按 {_modifierKey.Value}+{_toggleKey.Value} 打开倍率面板。" +
                           (NebulaSync.Available ? "Nebula 联机同步已启用。" : ""));
        }

        /// <summary>No-op when Nebula is not installed.</summary>
        private void InitNebula()
        {
            try
            {
                // Returns before any Nebula call when Nebula isn't loaded, leaving Available false
                // so Broadcast stays a no-op.
                if (!BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("dsp.nebula-multiplayer-api"))
                    return;

                NebulaSync.Available = true;

                // Register packets.
                NebulaAPI.NebulaModAPI.RegisterPackets(System.Reflection.Assembly.GetExecutingAssembly());

                // Host broadcasts when a multiplayer game starts.
                NebulaAPI.NebulaModAPI.OnMultiplayerGameStarted += () =>
                {
                    Log.LogInfo($"联机游戏已开始 (主机={NebulaAPI.NebulaModAPI.MultiplayerSession.IsServer})");
                    // Only the host sends its value. A client keeps its own until the packet
                    // arrives.
                    if (NebulaAPI.NebulaModAPI.MultiplayerSession.IsServer)
                        NebulaSync.Broadcast();
                    else
                        Log.LogInfo("等待主机同步采矿倍率…"); // client applies packet when it arrives
                };

                // Host broadcasts to late joiners.
                NebulaAPI.NebulaModAPI.OnPlayerJoinedGame += _ =>
                {
                    // Broadcast goes to every connected player, so existing players receive the
                    // host value again.
                    if (NebulaAPI.NebulaModAPI.MultiplayerSession != null &&
                        NebulaAPI.NebulaModAPI.MultiplayerSession.IsServer)
                        NebulaSync.Broadcast();
                };

                // Reset multiplier to local config when leaving a multiplayer game.
                NebulaAPI.NebulaModAPI.OnMultiplayerGameEnded += () =>
                {
                    Log.LogInfo("联机游戏已结束，倍率恢复为本机配置。");
                    // A host packet changes only the in-memory multiplier, never the config, so
                    // the local setting can be restored from the entry.
                    ApplyMiningMultiplier(_miningMultiplier.Value);
                };

                Log.LogInfo("Nebula API 已接入，联机倍率同步可用。");
            }
            catch (System.Exception e)
            {
                Log.LogWarning($"初始化 Nebula 同步失败（将以单机模式运行）: {e.Message}");
            }
        }

        public static void ApplyMiningMultiplier(float value)
        {
            // Clamps to 1–1000 before storing, so every caller, including packets from the host
            // and typed input, ends up in range. For example, 5000 becomes 1000 and 0 becomes 1.
            value = value < 1f ? 1f : (value > 1000f ? 1000f : value);
            MiningMultiplier = value;
            // Power rises linearly from 1x at mining 1x to 256x at mining 1000x. For example,
            // mining 10x gives 1 + 9 × 255 / 999 ≈ 3.30x, and 100x gives ≈ 26.27x.
            PowerMultiplier = 1f + (value - 1f) * 255f / 999f;
        }

        /// <summary>Set the multiplier and push it out to other players (host only).</summary>
        public static void SetMultiplier(ConfigEntry<float> entry, float value)
        {
            ApplyMiningMultiplier(value);
            // Stores the clamped value, not the raw argument. Writing the entry is what saves it
            // to the config file.
            entry.Value = MiningMultiplier;
            // Returns unless this is the host of an active multiplayer game. On a client the
            // change stays local until the host broadcasts again.
            NebulaSync.Broadcast();
        }
    }
}
