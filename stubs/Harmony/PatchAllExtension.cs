// Stand-in for HarmonyX's Harmony.PatchAll(Type), the overload that the Harmony shipped with BepInEx
// has and Lib.Harmony lacks: it patches the one class the way Lib.Harmony's PatchAll patches each
// class of an assembly.
using System;

namespace HarmonyLib
{
    public static class PatchAllExtension
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
