/*
 * Each frame after a campfire updates, this forces its two smoke emitters to match the configured
 * smoke setting. With smoke enabled, a lit fire plays the lit emitter and any other state plays
 * the off emitter, and the other emitter is stopped. With smoke disabled, both emitters stop.
 */
using HarmonyLib;
using Plugin = BrivaZo.Plugin;

namespace BrivaZo.Patches
{
    public class CampfirePatches
    {

        [HarmonyPatch(typeof(Campfire), "Update")]
        [HarmonyPostfix]
        private static void UpdatePatch(Campfire __instance)
        {
            if (Plugin.ConfigurationHandler.ConfigCampfireSmokeEnabled.Value)
            {
                if (__instance.state == Campfire.FireState.Lit)
                {
                    __instance.smokeParticlesLit.Play();
                    __instance.smokeParticlesOff.Stop();
                }
                else
                {
                    __instance.smokeParticlesLit.Stop();
                    __instance.smokeParticlesOff.Play();
                }
            }
            else
            {
                __instance.smokeParticlesLit.Stop();
                __instance.smokeParticlesOff.Stop();
            }

        }

    }
}
