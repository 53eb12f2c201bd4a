/*
 * After loot data is populated for an object whose lowercased name contains "scroll", its rarity
 * is overwritten with the configured page value cast to Rarity. Any other object logs an error and
 * keeps its rarity.
 */
using HarmonyLib;
using Plugin = BrivaZo.Plugin;

namespace BrivaZo.Patches
{
    public class LootDataPatches
    {
        [HarmonyPatch(typeof(LootData), "PopulateLootData")]
        [HarmonyPostfix]
        public static void PopulateLootDataPatch(LootData __instance)
        {
            if (!__instance.gameObject.name.ToLower().Contains("scroll"))
            {
                Plugin.Log.LogError("Not a scroll");
                return;
            }
            __instance.Rarity = (Rarity)Plugin.ConfigurationHandler.ConfigPageToSpawn.Value;
        }

    }
}
