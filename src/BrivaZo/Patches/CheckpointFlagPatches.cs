/*
 * Replaces checkpoint flag colouring so every flag is drawn white and gains a TargetFlag
 * component. Also stops the game's permanent-items-placed counter from increasing while the local
 * character is in the airport.
 */
using HarmonyLib;
using BrivaZo.Scoreboard;
using UnityEngine;
using Plugin = BrivaZo.Plugin;

namespace BrivaZo.Patches
{
    public class CheckpointFlagPatches
    {

        [HarmonyPatch(typeof(CheckpointFlag), "SetColor")]
        [HarmonyPrefix]
        private static bool SetColorPatch(CheckpointFlag __instance)
        {
            if (__instance.gameObject != null)
            {
                MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();

                materialPropertyBlock.SetColor(CheckpointFlag.FlagColorPropertyId, new Color(1,1,1));

                __instance.flagRenderer.SetPropertyBlock(materialPropertyBlock);

                __instance.gameObject.AddComponent<TargetFlag>();
            }
            else
                Plugin.Log.LogError("The current flag is null, can't do the stuff");
            // Returning false skips the game's own SetColor in both branches, including the null
            // one, so its colour logic never runs.
            return false;
        }

        [HarmonyPatch(typeof(GameUtils), "IncrementPermanentItemsPlaced")]
        [HarmonyPrefix]
        private static bool IncrementPermanentItemsPlacedPatch()
        {
            // Returning false skips the original increment, and returning true lets it run as
            // normal.
            if (Character.localCharacter.inAirport)
                return false;
            else
                return true;
        }

    }
}
