/*
 * Whenever an item's thrown data is set, the item is added to TargetFlag.TrackedFrisbees if its
 * GameObject name contains "Frisbee".
 */
using HarmonyLib;
using Plugin = BrivaZo.Plugin;

namespace BrivaZo.Patches
{
    public class ItemPatches
    {

        [HarmonyPatch(typeof(Item), "RPC_SetThrownData")]
        [HarmonyPostfix]
        private static void RPC_SetThrownDataPatch(Item __instance)
        {
            if (__instance.gameObject.name.Contains("Frisbee"))
                TargetFlag.TrackedFrisbees.Add(__instance);
        }

    }
}
