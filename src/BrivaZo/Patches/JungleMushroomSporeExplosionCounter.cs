/*
 * Counts each player's spore mushroom explosions and stores every tally as a Photon room property
 * named by the prefix plus the player's actor number. A prefix and a postfix on
 * TriggerEvent.OnTriggerEnter work as a pair: the prefix hands the entering character to the
 * postfix through Harmony's __state. The postfix then counts only if that call set hasActivated.
 */
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Plugin = BrivaZo.Plugin;

namespace BrivaZo.Patches
{
    public class JungleMushroomSporeExplosionCounter
    {
        private const string ScorePropertyPrefix = "SporeExplosions_";

        public static bool IsSporeExplosionRoomProperty(string propertyName)
        {
            return propertyName.StartsWith(ScorePropertyPrefix, System.StringComparison.Ordinal);
        }

        public static int GetExplosionCount(Photon.Realtime.Player player)
        {
            if (player == null || PhotonNetwork.CurrentRoom == null)
                return 0;

            // A missing key, or a value that is not a boxed int, reads as 0.
            return PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(
                GetScorePropertyName(player.ActorNumber), out object count) && count is int currentCount
                    ? currentCount
                    : 0;
        }

        [HarmonyPatch(typeof(TriggerEvent), "OnTriggerEnter")]
        [HarmonyPrefix]
        private static void CaptureTriggeringCharacter(
            TriggerEvent __instance,
            Collider other,
            out Character __state)
        {
            __state = null;

            // An explosion object that has already triggered or activated is not captured again,
            // so it cannot be counted a second time.
            if (__instance.gameObject.name != "Jungle_SporeMushroomExplo"
                || __instance.hasTriggered
                || __instance.hasActivated)
                return;

            PhotonView photonView = __instance.GetComponentInParent<PhotonView>();
            // Clients that do not own the mushroom's PhotonView leave __state null, so they never
            // write the count.
            if (photonView == null || !photonView.IsMine)
                return;

            __state = other.GetComponentInParent<Character>();
        }

        [HarmonyPatch(typeof(TriggerEvent), "OnTriggerEnter")]
        [HarmonyPostfix]
        private static void CountConfirmedExplosion(TriggerEvent __instance, Character __state)
        {

            if (__state?.photonView?.Owner == null || !__instance.hasActivated)
                return;

            Photon.Realtime.Player player = __state.photonView.Owner;
            // This is a read-modify-write: a stored 3 becomes 4, and the key is overwritten with
            // the new value.
            int newCount = GetExplosionCount(player) + 1;

            Hashtable roomProperties = new Hashtable
            {
                { GetScorePropertyName(player.ActorNumber), newCount }
            };

            PhotonNetwork.CurrentRoom?.SetCustomProperties(roomProperties);

            Plugin.Log.LogInfo($"Updated {player.NickName}'s SporeExplosions to {newCount}");
        }

        private static string GetScorePropertyName(int actorNumber)
        {
            return $"{ScorePropertyPrefix}{actorNumber}";
        }
    }
}
