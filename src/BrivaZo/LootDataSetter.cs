/*
 * Sets the rarity of the scroll the local character is holding from the configured page value. If
 * nothing is held, or the held item's name lacks "scroll", it logs an error instead.
 */
using PhotonPlayer = Photon.Realtime.Player;
using Peak;
using UnityEngine;

namespace BrivaZo
{
    public class LootDataSetter
    {
        public void SetLootDataFromConfig()
        {
            var lastUsed = Character.localCharacter.data.currentItem;

            if (lastUsed == null || !lastUsed.name.ToLower().Contains("scroll"))
            {
                Plugin.Log.LogError("Not a scroll");
                return;
            }
            
            LootData lastUsedLootData = lastUsed.gameObject.GetComponent<LootData>();
            // The config integer is cast straight to Rarity, so its value must match a Rarity
            // member.
            lastUsedLootData.Rarity = (Rarity)Plugin.ConfigurationHandler.ConfigPageToSpawn.Value;
        }
    }
}
