/*
 * After a mushroom fires its bounce events, the postfix counts the bounce, recolours the reddish
 * cap materials green and appends the character's name to the object's name so later bounces by
 * that character are ignored. The shared score lives in one Photon room property per actor number,
 * and that property is written only for the local player's own character. GetBounceCount reads the
 * property for the scoreboard, and Reset zeroes the local player's entry.
 */
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Plugin = BrivaZo.Plugin;

namespace BrivaZo.Patches
{
    public class MushroomBounceCounter
    {
        private const string RoomPropertyPrefix = "MushroomBounces_";

        /// <summary>
        /// Local tally of every bounce counted on this client, whoever bounced; it appears only in
        /// the log line.
        /// </summary>
        private static int count = 0;

        public static bool IsMushroomBounceRoomProperty(string propertyName)
        {
            return propertyName.StartsWith(RoomPropertyPrefix, System.StringComparison.Ordinal);
        }

        public static int GetBounceCount(Photon.Realtime.Player player)
        {
            // With no room, the null-conditional yields null, so the == true test fails and 0 is
            // returned.
            if (PhotonNetwork.CurrentRoom?.CustomProperties
                .TryGetValue(GetRoomPropertyKey(player.ActorNumber), out object value) == true &&
                value is int score)
            {
                return score;
            }

            return 0;
        }

        public static void Reset()
        {
            count = 0;

            try
            {
                if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null || PhotonNetwork.LocalPlayer == null)
                    return;

                var room = PhotonNetwork.CurrentRoom;
                var props = new Hashtable
                {
                    { GetRoomPropertyKey(PhotonNetwork.LocalPlayer.ActorNumber), 0 }
                };

                room.SetCustomProperties(props);
                Plugin.Log.LogInfo("Reset MushroomBounces for the new room session.");
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Failed to reset MushroomBounces: {ex}");
            }
        }

        [HarmonyPatch(typeof(CollisionModifier), "TriggerCharacterBouncedEvents")]
        [HarmonyPostfix]
        private static void Postfix(CollisionModifier __instance, Character bouncedCharacter)
        {

            // A character whose name was already appended below returns here, so each character
            // counts once per mushroom.
            if (__instance.gameObject.name.Contains(bouncedCharacter.characterName))
                return;

            count++;

            Plugin.Log.LogInfo($"Number of mushroom bounces: {count} by {bouncedCharacter.characterName}");

            MakeMushroomCapsGreen(__instance.gameObject);
            __instance.gameObject.name = __instance.gameObject.name + "_" + bouncedCharacter.characterName;

            // Only the client that owns the bounced character writes that player's room score.
            if (bouncedCharacter.photonView.IsMine)
            {
                PushMushroomBouncesToPhoton();
            }
        }

        private static void PushMushroomBouncesToPhoton()
        {
            try
            {
                if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null || PhotonNetwork.LocalPlayer == null)
                    return;

                // Builds on the stored room value rather than on count, because count also
                // includes other players' bounces.
                int newCount = GetBounceCount(PhotonNetwork.LocalPlayer) + 1;
                var props = new Hashtable
                {
                    { GetRoomPropertyKey(PhotonNetwork.LocalPlayer.ActorNumber), newCount}
                };

                PhotonNetwork.CurrentRoom.SetCustomProperties(props);

                Plugin.Log.LogInfo($"Updated MushroomBounces to {newCount}");
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Failed to update MushroomBounces {ex}");
            }
        }

        private static string GetRoomPropertyKey(int actorNumber)
        {
            return $"{RoomPropertyPrefix}{actorNumber}";
        }

        private static void MakeMushroomCapsGreen(GameObject parent)
        {
            string[] propertyNames = { "_Tint", "_BaseColor", "_Color1", "_Color2", "_Color3" };

            foreach (Renderer renderer in parent.GetComponentsInChildren<Renderer>(true))
            {
                if (!renderer.name.StartsWith("sourceName_LOD_"))
                {
                    continue;
                }

                // Only LOD renderers whose parent name contains "Top Mush" (ignoring case) are
                // recoloured; all other renderers are skipped.
                if (renderer.transform.parent == null || renderer.transform.parent.name.IndexOf("Top Mush", System.StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                foreach (Material material in renderer.materials)
                {
                    if (material.shader?.name != "W/Peak_Standard")
                    {
                        continue;
                    }

                    foreach (string propertyName in propertyNames)
                    {
                        if (!material.HasProperty(propertyName))
                        {
                            continue;
                        }

                        Color sourceColor = material.GetColor(propertyName);
                        Color.RGBToHSV(sourceColor, out float hue, out float saturation, out float value);

                        // Recolours only fairly saturated reds: any hue strictly between 0.14 and
                        // 0.94, or any saturation below 0.2, is left unchanged.
                        if (saturation < 0.2f || (hue > 0.14f && hue < 0.94f))
                        {
                            continue;
                        }

                        // Adding a third of the hue wheel turns red into green. For example, hue
                        // 0.97 becomes Repeat(1.303, 1) = 0.303, and hue 0.0 becomes 0.333. The
                        // original alpha is kept.
                        Color greenColor = Color.HSVToRGB(Mathf.Repeat(hue + (1f / 3f), 1f), saturation, value, true);
                        greenColor.a = sourceColor.a;
                        material.SetColor(propertyName, greenColor);
                    }
                }
            }
        }

    }
}
