/*
 * When a character starts, the configured caldera haze setting is applied through
 * PostFogToggle.TogglePostFog.
 */
using HarmonyLib;

namespace BrivaZo.Patches
{
    public class CharacterPatches
    {

        [HarmonyPatch(typeof(Character), "Start")]
        [HarmonyPostfix]
        private static void StartPatch(Character __instance)
        {
            PostFogToggle.TogglePostFog(Plugin.ConfigurationHandler.ConfigCalderaHazeEnabled.Value);
        }

    }
}
