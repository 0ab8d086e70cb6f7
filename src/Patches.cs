/*
 * Harmony patches that apply the multiplier to miner simulation and scale the matching numbers in
 * several game readouts. MinerPatches multiplies the speed passed into each miner update and
 * overwrites the miner's required energy after the game sets it. DisplayPatches run after the game
 * writes text and rewrite it with regex helpers. The helpers return null when nothing should
 * change, and the postfixes then leave the text as it was. Every patch reads the static
 * multipliers on each call, so a change takes effect on the next frame.
 */
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace DSPMinerMultiplier
{
    /// <summary>
    /// Miner (矿机) mining speed and power multiplier.
    /// </summary>
    [HarmonyPatch]
    public static class MinerPatches
    {
        // ---- Mining rate: scale the speed passed into the miner update.
        [HarmonyPatch(typeof(MinerComponent), "InternalUpdate")]
        [HarmonyPrefix]
        public static void InternalUpdate_Prefix(ref float miningSpeed)
        {
            // The multiplier is always in 1..1000, so at 1 the speed is unchanged.
            miningSpeed = miningSpeed * MinerMultiplierPlugin.MiningMultiplier;
        }

        // ---- Energy: scale the required energy by the power multiplier.
        [HarmonyPatch(typeof(MinerComponent), "SetPCState")]
        [HarmonyPostfix]
        public static void SetPCState_Postfix(MinerComponent __instance, PowerConsumerComponent[] pcPool)
        {
            // A pcId of 0 or below, or one outside the pool, means there is no consumer slot to
            // write to.
            if (__instance.pcId <= 0 || pcPool == null || __instance.pcId >= pcPool.Length)
                return;

            // This replaces whatever SetPCState stored. At mining 10x, PowerMultiplier is 1 +
            // 9*255/999 ≈ 3.297, so the base energy term rises about 3.3 times. At 1000x it is
            // 256.
            double energy = __instance.speedDamper * __instance.speed * __instance.speed /
                            1e8 * MinerMultiplierPlugin.PowerMultiplier;
            pcPool[__instance.pcId].SetRequiredEnergy(energy);
        }
    }

    /// <summary>
    /// Display scaling for miner readouts.
    /// </summary>
    [HarmonyPatch]
    public static class DisplayPatches
    {
        // ---- Miner window speed text -------------------------------------------
        [HarmonyPatch(typeof(UIMinerWindow), "_OnUpdate")]
        [HarmonyPostfix]
        public static void UIMinerWindow_OnUpdate_Postfix(UIMinerWindow __instance)
        {
            Text sp = __instance.speedText;
            if (sp == null) return;
            string scaled = ScaleLeadingNumber(sp.text, MinerMultiplierPlugin.MiningMultiplier);
            if (scaled != null) sp.text = scaled;
        }

        // Leading number of a speed string: "3 个/秒", "2.5/秒", "2.50/秒".
        private static readonly Regex LeadingNumber = new Regex(@"^(\d+(?:\.\d+)?)");

        /// <summary>Scales the leading number of a speed string;
        /// null when nothing was scaled.</summary>
        public static string ScaleLeadingNumber(string text, float factor)
        {
            // At factor 1 it returns null, so the game's text is kept exactly, formatting
            // included.
            if (string.IsNullOrEmpty(text) || factor == 1f) return null;
            var m = LeadingNumber.Match(text);
            if (!m.Success || !float.TryParse(m.Groups[1].Value, out float n)) return null;
            float v = n * factor;
            // Example at factor 10: "2.5/秒" gives 25, shown as "25"; "3 个/秒" gives 30. At 100 or
            // more no decimals are kept.
            string s = v >= 100f ? v.ToString("0") : v.ToString("0.#");
            // The match is anchored at the start, so the prefix is empty and everything after the
            // number, such as the unit, is kept.
            return text.Substring(0, m.Groups[1].Index) + s +
                   text.Substring(m.Groups[1].Index + m.Groups[1].Length);
        }

        // ---- Building gizmo description: numbers followed by '/min' -------------
        private static readonly Regex NumberBeforeSlashMin = new Regex(@"(\d+(?:\.\d+)?)( ?)/min");

        /// <summary>Scales the number directly preceding '/min'.</summary>
        public static string ScalePerMinNumber(string text, float factor)
        {
            if (string.IsNullOrEmpty(text) || factor == 1f) return null;
            // Every number directly before "/min" is scaled, and the optional space is kept.
            // Example: "30 /min" at 10x becomes "300 /min", and "1.5/min" at 2x becomes "3/min".
            return NumberBeforeSlashMin.Replace(text, m =>
            {
                // If a match does not parse, it is put back unchanged.
                if (!float.TryParse(m.Groups[1].Value, out float n)) return m.Value;
                float v = n * factor;
                return (v >= 100f ? v.ToString("0.#") : v.ToString("0.##")) +
                       m.Groups[2].Value + "/min";
            });
        }

        [HarmonyPatch(typeof(BuildingGizmo), "SetGizmoDesc")]
        [HarmonyPostfix]
        public static void BuildingGizmo_SetGizmoDesc_Postfix(BuildingGizmo __instance)
        {
            TextMesh tm = __instance.buildText;
            if (tm == null) return;
            string scaled = ScalePerMinNumber(tm.text, MinerMultiplierPlugin.MiningMultiplier);
            if (scaled != null) tm.text = scaled;
        }

        // ---- Item tooltip property values ---------------------------------------
        //
        // The Prefix remembers which property is requested so the Postfix can
        // rewrite only the right one.
        private static int _propIndex;

        /// <summary>
        /// Harmony binds this parameter by name to the original method's index argument.
        /// </summary>
        [HarmonyPatch(typeof(ItemProto), "GetPropValue")]
        [HarmonyPrefix]
        public static void ItemProto_GetPropValue_Prefix(int index) { _propIndex = index; }

        [HarmonyPatch(typeof(ItemProto), "GetPropValue")]
        [HarmonyPostfix]
        public static void ItemProto_GetPropValue_Postfix(ItemProto __instance, ref string __result)
        {
            // Only rewrite property 19 of genuine miners.
            if (_propIndex != 19 || __result == null ||
                __instance.prefabDesc == null || __instance.prefabDesc.minerType == EMinerType.None) return;
            // Only miner items reach here; all other items return before any rewriting.
            string scaled = ScaleLeadingNumber(__result, MinerMultiplierPlugin.MiningMultiplier);
            if (scaled != null) __result = scaled;
        }

        // ---- Vein collector panels ----------------------------------------------
        [HarmonyPatch(typeof(UIVeinCollectorPanel), "_OnUpdate")]
        [HarmonyPostfix]
        public static void UIVeinCollectorPanel_OnUpdate_Postfix(UIVeinCollectorPanel __instance)
        {
            // The field is looked up by reflection on every update. If it is missing, sp is null,
            // ScaleLeadingNumber gets null text and returns null, and nothing is written.
            Text sp = AccessTools.Field(typeof(UIVeinCollectorPanel), "speedText")
                              ?.GetValue(__instance) as Text;
            string scaled = ScaleLeadingNumber(sp?.text, MinerMultiplierPlugin.MiningMultiplier);
            if (scaled != null && sp != null) sp.text = scaled;
        }

        [HarmonyPatch(typeof(UIControlPanelVeinCollectorPanel), "_OnUpdate")]
        [HarmonyPostfix]
        public static void UIControlPanelVeinCollectorPanel_OnUpdate_Postfix(
            UIControlPanelVeinCollectorPanel __instance)
        {
            // Same reflection lookup and null handling as the vein collector panel above.
            Text sp = AccessTools.Field(typeof(UIControlPanelVeinCollectorPanel), "speedText")
                              ?.GetValue(__instance) as Text;
            string scaled = ScaleLeadingNumber(sp?.text, MinerMultiplierPlugin.MiningMultiplier);
            if (scaled != null && sp != null) sp.text = scaled;
        }

        // ---- Resource amount entry: integer-per-minute values --------------------
        private static readonly Regex IntegerPerMin = new Regex(@"^(\d+) /min$");

        [HarmonyPatch(typeof(UIResAmountEntry), "valueString", MethodType.Setter)]
        [HarmonyPostfix]
        public static void ResAmountEntry_ValueString_Postfix(UIResAmountEntry __instance, string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            // Only a whole string of digits, one space and "/min" matches, such as "45 /min",
            // which at 10x becomes "450 /min". Other values stay as the setter wrote them.
            var m = IntegerPerMin.Match(value);
            if (!m.Success || !float.TryParse(m.Groups[1].Value, out float v)) return;
            float scaled = v * MinerMultiplierPlugin.MiningMultiplier;
            // The "0" format rounds to an integer. The label is written directly, after the
            // original setter has already run.
            __instance.valueText.text = string.Format("{0:0} /min", scaled);
        }

        // ---- Control panel advanced miner entry: scale the power readout ---------
        [HarmonyPatch(typeof(UIControlPanelAdvancedMinerEntry), "_OnUpdate")]
        [HarmonyPostfix]
        public static void AdvancedMinerEntry_OnUpdate_Postfix(UIControlPanelAdvancedMinerEntry __instance)
        {
            Text tt = __instance.maxChargePowerValue;
            if (tt == null) return;
            // The power readout is scaled by PowerMultiplier, matching the energy patch. Example:
            // "1.2" at 3.297 gives 3.956, shown as "4".
            string scaled = ScaleLeadingNumber(tt.text, MinerMultiplierPlugin.PowerMultiplier);
            if (scaled != null) tt.text = scaled;
        }
    }
}
