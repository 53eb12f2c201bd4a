/*
 * Turns a placed checkpoint flag into the single frisbee target. Creating the component destroys
 * any earlier target and clears all scores. It then enlarges the flag, removes its CheckpointFlag,
 * and surrounds it with a tinted copy of the local character's infinite stamina sphere sized to
 * the configured radius. On the host, LateUpdate reuses the game's interact prompt to list each
 * tracked frisbee's live distance to the flag. RecordFarthestFrisbeeScore keeps one best score per
 * actor number, which the static getters expose to the scoreboard.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using PhotonPlayer = Photon.Realtime.Player;
using Peak;
using TMPro;
using UnityEngine.UI;

namespace BrivaZo
{
    public class TargetFlag : MonoBehaviour
    {
        /// <summary>
        /// Static, so a new TargetFlag in Awake replaces the previous one and network-destroys it.
        /// </summary>
        public static GameObject CurrentFlag = null;
        /// <summary>
        /// Frisbees listed in the host prompt. LateUpdate removes entries that Unity reports as
        /// destroyed.
        /// </summary>
        public static List<Item> TrackedFrisbees = new List<Item>();
        /// <summary>
        /// Best score per Photon actor number, cleared whenever a new flag is placed.
        /// </summary>
        private static readonly Dictionary<int, FrisbeeScore> FrisbeeScoresByActorNumber = new Dictionary<int, FrisbeeScore>();
        /// <summary>
        /// Shared by all flags and not reset in Awake, so a hidden message stays hidden on the next
        /// flag.
        /// </summary>
        private static bool _messageVisible = true;
        private const string InputIconPath = "GAME/GUIManager/Canvas_HUD/Prompts/InteractPrompts/UI_interactPrompt_E/UI_InputIcon";
        /// <summary>
        /// Read on every use, so scoring follows a radius change at once. The sphere only resizes
        /// through RefreshRadius.
        /// </summary>
        private static float RadiusInMetres => Plugin.ConfigurationHandler.TargetFlagRadiusInMetres;

        /// <summary>
        /// Both getters return null for a null player or for a player with no recorded score.
        /// </summary>
        public static int? GetFrisbeeScore(PhotonPlayer player)
        {
            return player != null && FrisbeeScoresByActorNumber.TryGetValue(player.ActorNumber, out var score)
                ? score.ThrowDistanceInMetres
                : null;
        }

        public static int? GetFrisbeeToPoleDistance(PhotonPlayer player)
        {
            return player != null && FrisbeeScoresByActorNumber.TryGetValue(player.ActorNumber, out var score)
                ? score.DistanceToPoleInMetres
                : null;
        }

        public static void ToggleMessageVisibility()
        {
            _messageVisible = !_messageVisible;
        }

        private string _textName = " ";
        private string _textInteract = " ";
        private GameObject _infiniteStamSphereVfx;
        private float _infiniteStamSphereScaleFactor = 1f;
        private bool _promptVisible;
        private GameObject _inputIcon;

        private void Awake()
        {
            if (CurrentFlag != null)
            {
                Plugin.Log.LogInfo("An existing flag has been placed, delete it");
                PhotonNetwork.Destroy(CurrentFlag);
            }
            // Scores are per flag, so each new flag starts with an empty board.
            FrisbeeScoresByActorNumber.Clear();
            CurrentFlag = gameObject;
            transform.localScale = new Vector3(3, 3, 3);
            SpawnInfiniteStamSphereVfx();

            // Marks the prompt visible. On the host, LateUpdate replaces the "Flag 1" text with
            // the frisbee list.
            ShowPrompt("Flag 1", " ");
            // The flag keeps its model but loses its CheckpointFlag component.
            Destroy(gameObject.GetComponent<CheckpointFlag>());
        }

        /// <summary>
        /// CurrentFlag already points at a replacement when an old flag is destroyed, so only the
        /// live flag re-enables the input icon.
        /// </summary>
        private void OnDestroy()
        {
            if (CurrentFlag == gameObject)
                SetInputIconActive(true);

            if (_infiniteStamSphereVfx != null)
                Destroy(_infiniteStamSphereVfx);
        }

        private void SetInputIconActive(bool active)
        {
            // Found by its full hierarchy path on first use and then cached. While it is not
            // found, the lookup repeats on each call.
            _inputIcon ??= GameObject.Find(InputIconPath);
            if (_inputIcon) _inputIcon.SetActive(active);
        }

        private void SpawnInfiniteStamSphereVfx()
        {
            var source = Character.localCharacter?.refs.infiniteStamSphere;
            if (source == null)
            {
                Plugin.Log.LogWarning("Could not spawn VFX_InfiniteStamSphere: the local character is not available.");
                return;
            }

            // The copy is placed at the flag with no rotation. Its InfiniteStamSphere component is
            // then removed, leaving only the object and its renderers.
            _infiniteStamSphereVfx = Instantiate(source, transform.position, Quaternion.identity).gameObject;
            Destroy(_infiniteStamSphereVfx.GetComponent<InfiniteStamSphere>());
            // Scale per 6.5 units of the copy's x scale. For example, a copy scale of 13 gives a
            // factor of 2, so a 10 m radius sets x and z to 20.
            _infiniteStamSphereScaleFactor = _infiniteStamSphereVfx.transform.localScale.x / 6.5f;
            ApplyRadius();
            _infiniteStamSphereVfx.name = "VFX_InfiniteStamSphere_TargetFlag";
        }

        /// <summary>
        /// Call after the radius setting changes. It does nothing without a current flag or sphere.
        /// </summary>
        public static void RefreshRadius()
        {
            if (CurrentFlag != null) CurrentFlag.GetComponent<TargetFlag>()?.ApplyRadius();
        }

        private void ApplyRadius()
        {
            if (_infiniteStamSphereVfx == null) return;
            // The height stays a fixed 1000; only x and z follow the radius.
            _infiniteStamSphereVfx.transform.localScale = new Vector3(
                _infiniteStamSphereScaleFactor * RadiusInMetres,
                1000f,
                _infiniteStamSphereScaleFactor * RadiusInMetres);
        }

        /// <summary>
        /// Start runs after Awake has spawned the sphere. The outer mesh and its "Inverse" child
        /// get the same translucent green, and a missing sphere or child is skipped.
        /// </summary>
        private void Start()
        {
            var mesh = _infiniteStamSphereVfx?.GetComponent<MeshRenderer>();
            if (mesh != null)
                mesh.material.color = new Color(0.2941f, 1f, 0, 0.86f);

            var inverseMesh = _infiniteStamSphereVfx?.transform.Find("Inverse")?.gameObject.GetComponent<MeshRenderer>();
            if (inverseMesh != null)
                inverseMesh.material.color = new Color(0.2941f, 1f, 0, 0.86f);
        }

        /// <summary>
        /// If GUIManager does not exist yet, the prompt is still flagged visible, but the texts
        /// keep their previous values.
        /// </summary>
        public void ShowPrompt(string itemName, string actionText)
        {
            _promptVisible = true;

            if (GUIManager.instance == null)
                return;

            _textName = itemName;
            _textInteract = actionText;
        }

        /// <summary>
        /// Shows the game's input icon again and asks the GUI to rebuild its normal prompt.
        /// </summary>
        public void HidePrompt()
        {
            _promptVisible = false;
            SetInputIconActive(true);

            if (GUIManager.instance != null)
                GUIManager.instance.RefreshInteractablePrompt();
        }

        void LateUpdate()
        {
            // Only the host sees the frisbee list.
            if (!PhotonNetwork.IsMasterClient || !_promptVisible)
                return;

            var gui = GUIManager.instance;

            if (gui == null)
                return;

            // The game's input icon is hidden every frame while the list is shown.
            SetInputIconActive(false);

            if (!_messageVisible)
            {
                gui.interactName.SetActive(false);
                gui.interactPromptPrimary.SetActive(false);
                return;
            }

            gui.interactName.SetActive(true);
            gui.interactPromptPrimary.SetActive(true);
            gui.interactPromptSecondary.SetActive(false);
            gui.interactPromptHold.SetActive(false);

            _textName = "";
            // Walking backwards lets RemoveAt drop destroyed frisbees without skipping the next
            // entry.
            for (int i = TrackedFrisbees.Count - 1; i >= 0; i--)
            {
                var frisbeeItem = TrackedFrisbees[i];

                if (frisbeeItem == null)
                {
                    TrackedFrisbees.RemoveAt(i);
                    continue;
                }

                var distance = Vector3.Distance(CurrentFlag.transform.position, frisbeeItem.transform.position);
                // World distance is converted with the game's unitsToMeters and rounded to whole
                // metres.
                int meters = Mathf.RoundToInt(distance * CharacterStats.unitsToMeters);
                var name = frisbeeItem.lastThrownCharacter == null ? "Unknown" : frisbeeItem.lastThrownCharacter.characterName;
                // <br> is a TextMeshPro line break, giving one line per frisbee.
                _textName += $"{name}'s frisbee: {meters} meters<br>";
            }

            gui.interactNameText.text = _textName;
            gui.interactPromptText.text = _textInteract;
        }
        
        /// <summary>
        /// A throw scores only if it lands within the radius. It replaces the stored score if
        /// thrown farther, or equally far but closer to the pole. Example: with 40 m thrown and 3 m
        /// from the pole stored, 40 m at 2 m replaces it, but 40 m at 3 m and 39 m at 0 m do not.
        /// </summary>
        public static void RecordFarthestFrisbeeScore(Item frisbee, int frisbeeToPoleDistanceInMetres, int frisbeeThrowDistanceInMetres)
        {
            // The score goes to the Photon owner of the last thrower. Without a thrower or an
            // owner, nothing is recorded.
            var player = frisbee.lastThrownCharacter?.photonView?.Owner;
            if (player == null)
                return;

            // Uses the radius at throw time; with a 10 m radius, 10 m to the pole counts and 11 m
            // does not.
            if (frisbeeToPoleDistanceInMetres > RadiusInMetres)
                return;

            if (FrisbeeScoresByActorNumber.TryGetValue(player.ActorNumber, out var currentScore) &&
                (frisbeeThrowDistanceInMetres < currentScore.ThrowDistanceInMetres ||
                 (frisbeeThrowDistanceInMetres == currentScore.ThrowDistanceInMetres &&
                  frisbeeToPoleDistanceInMetres >= currentScore.DistanceToPoleInMetres)))
            {
                return;
            }

            FrisbeeScoresByActorNumber[player.ActorNumber] =
                new FrisbeeScore(frisbeeThrowDistanceInMetres, frisbeeToPoleDistanceInMetres);
            // After a new best, the scoreboard redraws and the player's history is saved.
            Scoreboard.ScoreboardUI.Instance?.RefreshScoreboard();
            Plugin.ConfigurationHandler?.SaveScoreHistory(player);
            Plugin.Log.LogInfo("Frisbee new score: " + player.NickName);
        }
    }
}
