/*
 * An IMGUI panel that opens and closes when the configured toggle key is pressed while the
 * modifier key is held. It shows the current mining and power multipliers and lets the user change
 * the mining multiplier with a slider, preset buttons or a typed value. Each change goes through
 * MinerMultiplierPlugin.SetMultiplier, which clamps the value, writes the config entry and
 * broadcasts it. The text field is then refreshed from the clamped static value. Init must run
 * before the first Update, because Update reads the key entries it stores.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace DSPMinerMultiplier
{
    /// <summary>Graphical multiplier panel (IMGUI, zero extra assets).</summary>
    public class MultiplierUI : MonoBehaviour
    {
        private ConfigEntry<float> _miningMultiplier;
        private ConfigEntry<KeyCode> _modifierKey;
        private ConfigEntry<KeyCode> _toggleKey;
        private bool _open;
        /// <summary>
        /// GUILayout.Window returns the dragged rect each frame, and storing it back here is what
        /// keeps the window where the user moved it.
        /// </summary>
        private Rect _windowRect = new Rect(80f, 80f, 340f, 200f);
        /// <summary>
        /// IMGUI keeps no widget state between frames, so the text being typed must be held here.
        /// </summary>
        private string _input = "10";

        public void Init(ConfigEntry<float> miningMultiplier, ConfigEntry<KeyCode> modifierKey,
                         ConfigEntry<KeyCode> toggleKey)
        {
            _miningMultiplier = miningMultiplier;
            _modifierKey = modifierKey;
            _toggleKey = toggleKey;
            // The "0.#" format keeps at most one decimal: 12.34 shows as "12.3" and 10 as "10".
            _input = miningMultiplier.Value.ToString("0.#");
        }

        private void Update()
        {
            bool modifier = Input.GetKey(_modifierKey.Value);
            bool toggle = Input.GetKeyDown(_toggleKey.Value);
            // GetKeyDown is true only on the frame the key goes down, so one press while the
            // modifier is held flips the panel once.
            if (modifier && toggle)
            {
                _open = !_open;
                if (_open)
                {
                    // The field is reloaded on opening so it shows changes made while the panel
                    // was closed, such as a synced value from the host.
                    _input = MinerMultiplierPlugin.MiningMultiplier.ToString("0.#");
                }
            }
        }

        private void OnGUI()
        {
            if (!_open)
                return;
            _windowRect = GUILayout.Window(19792, _windowRect, DrawWindow,
                "DSP 采矿倍率 (Alt+F1)");
        }

        private void DrawWindow(int id)
        {
            GUILayout.Space(6f);
            GUILayout.Label($"当前采矿倍率：{MinerMultiplierPlugin.MiningMultiplier:0.#}x    耗电：{MinerMultiplierPlugin.PowerMultiplier:0.##}x");

            float value = GUILayout.HorizontalSlider(
                MinerMultiplierPlugin.MiningMultiplier, 1f, 1000f);
            // The tolerance stops SetMultiplier, and with it a config save and a broadcast, from
            // running on every frame the slider is merely drawn.
            if (Mathf.Abs(value - MinerMultiplierPlugin.MiningMultiplier) > 0.001f)
            {
                MinerMultiplierPlugin.SetMultiplier(_miningMultiplier, value);
                _input = MinerMultiplierPlugin.MiningMultiplier.ToString("0.#");
            }

            GUILayout.Space(4f);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("1x")) Apply(1f);
            if (GUILayout.Button("10x")) Apply(10f);
            if (GUILayout.Button("100x")) Apply(100f);
            if (GUILayout.Button("500x")) Apply(500f);
            if (GUILayout.Button("1000x")) Apply(1000f);
            GUILayout.EndHorizontal();

            GUILayout.Space(4f);
            GUILayout.BeginHorizontal();
            GUILayout.Label("手动输入：", GUILayout.Width(70f));
            string typed = GUILayout.TextField(_input, GUILayout.Width(90f));
            if (!string.Equals(typed, _input))
            {
                _input = typed;
            }
            // If the text does not parse, nothing is applied. Out-of-range numbers are clamped
            // later: typing "5000" ends up as 1000.
            if (GUILayout.Button("应用", GUILayout.Width(60f)) &&
                float.TryParse(_input, out float custom))
                Apply(custom);
            GUILayout.EndHorizontal();

            GUILayout.FlexibleSpace();
            GUILayout.Label("拖动滑条或点按钮即时生效，并自动保存到配置文件。");
            // Only the top 24 pixels, the title bar, start a drag; the large width covers the
            // whole window.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 24f));
        }

        private void Apply(float v)
        {
            MinerMultiplierPlugin.SetMultiplier(_miningMultiplier, v);
            // The field shows the clamped result, so Apply(0) leaves "1" in it.
            _input = MinerMultiplierPlugin.MiningMultiplier.ToString("0.#");
        }
    }
}
