/*
 * Shows or hides the scene object named "Post Fog", caching the object it finds in a static field.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace BrivaZo
{
    public static class PostFogToggle
    {
        private static GameObject _postFogObject;

        public static void TogglePostFog(bool enabled)
        {
            // Unity's == null is also true for a destroyed object, so the cache is refilled after
            // the old one is gone.
            if (_postFogObject == null)
                _postFogObject = GameObject.Find("Post Fog");

            if (_postFogObject == null)
            {
                Plugin.Log.LogError("Can't find Post Fog, can't toggle");
                return;
            }
            _postFogObject.SetActive(enabled);
        }
    }
}
