/*
 * When a frisbee tracked by TargetFlag collides with something, this measures how far it lies from
 * the current target flag and passes that distance, with its throw distance, to TargetFlag for
 * scoring.
 */
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Linq;
using UnityEngine;
using Plugin = BrivaZo.Plugin;

namespace BrivaZo.Patches
{
    public class FrisbeePatches
    {

        [HarmonyPatch(typeof(Frisbee), "OnCollisionEnter")]
        [HarmonyPrefix]
        private static void OnCollisionEnterPatch(Frisbee __instance)
        {
            if (TargetFlag.TrackedFrisbees.Contains(__instance.item))
            {
                if (TargetFlag.CurrentFlag != null)
                {
                    float distance = Vector3.Distance(TargetFlag.CurrentFlag.transform.position, __instance.item.transform.position);
                    // Both distances are scaled from world units by CharacterStats.unitsToMeters
                    // and then rounded by Mathf.RoundToInt, which sends an exact .5 to the even
                    // neighbour, so 2.5 becomes 2.
                    int landingDistance = Mathf.RoundToInt(distance * CharacterStats.unitsToMeters);
                    int throwDistance = Mathf.RoundToInt(__instance.throwDistance * CharacterStats.unitsToMeters);
                    TargetFlag.RecordFarthestFrisbeeScore(__instance.item, landingDistance, throwDistance);
                }
            }
        }

    }
}
