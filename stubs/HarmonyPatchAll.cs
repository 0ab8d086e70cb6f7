// Stand-in for the PatchAll(Type) overload of the mod loader's own Harmony build, which is not
// served; it hands on to the real Lib.Harmony.
using System;

namespace HarmonyLib
{
    public static class HarmonyPatchAllExtension
    {
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}
