/*
 * BepInEx entry point that builds the persistent settings menu and scoreboard objects, applies
 * each Harmony patch class, and registers for Photon room, event and matchmaking callbacks. Each
 * frame it polls three input actions, pushes the name colour once, and has a non-host client ask
 * the host for shared text. The host owns the shared state. It publishes the target flag radius as
 * a room property and answers text requests with one reliable event per entry. Clients accept text
 * updates only from the current master client. Score history is saved when players come and go and
 * when a mushroom counter room property changes.
 */
using BepInEx;
using BepInEx.Logging;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using BrivaZo.Config;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using UnityEngine;
using PhotonPlayer = Photon.Realtime.Player;

namespace BrivaZo
{
    [BepInPlugin(Id, "BrivaZo", "0.1.0")]
    public class Plugin : BaseUnityPlugin, IInRoomCallbacks, IOnEventCallback, IMatchmakingCallbacks
    {
        /// <summary>
        /// Serves as both the BepInPlugin GUID and the Harmony instance id.
        /// </summary>
        public const string Id = "com.github.brarazo.valrenor";

        /// <summary>
        /// Assigned in Awake. The null! initialiser only silences nullability warnings, so reading
        /// Log or Instance before Awake gives null.
        /// </summary>
        internal static ManualLogSource Log { get; private set; } = null!;
        internal static Plugin Instance { get; private set; } = null!;
        public static string Name => "BrivaZo";
        public static string Version => "0.1.0";
        /// <summary>
        /// All text sync messages share this event code. The first payload element is a byte
        /// subtype that separates an update from a snapshot request.
        /// </summary>
        private const byte TextSyncEventCode = 187;
        private const byte TextUpdateEventType = 1;
        private const byte TextSnapshotRequestEventType = 2;
        /// <summary>
        /// Room custom property key for the host's radius. Clients read it on joining and in
        /// OnRoomPropertiesUpdate.
        /// </summary>
        private const string TargetFlagRadiusRoomProperty = "TargetFlagRadiusInMetres";
        /// <summary>
        /// Static so that patches and other classes can reach settings through
        /// Plugin.ConfigurationHandler. It is set in Awake.
        /// </summary>
        public static ConfigurationHandler ConfigurationHandler;
        private ModConfigurationUI _ui;
        private readonly Harmony _harmony = new Harmony(Id);
        /// <summary>
        /// Set after the first push attempt, even if that attempt threw. Only Update writes it, so
        /// the push is never retried.
        /// </summary>
        private bool _pushedNameColor = false;

        private GameObject _modUIGameObject;
        /// <summary>
        /// True once this client has sent its snapshot request. It is cleared outside a room, or
        /// when another player becomes host, so that Update asks again.
        /// </summary>
        private bool _requestedTextSnapshot;
        /// <summary>
        /// ConfigurationHandler must exist before the option list is built, because every option
        /// wraps one of its config entries.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            Log = Logger;
            ConfigurationHandler = new ConfigurationHandler(Config);
            var modUIGameObject = new GameObject(Name + "_Menu_UI");
            // DontDestroyOnLoad keeps the menu alive across scene loads; the scoreboard object
            // below is kept the same way.
            Object.DontDestroyOnLoad(modUIGameObject);
            _ui = modUIGameObject.AddComponent<ModConfigurationUI>();
            _ui.Init(new List<Option>
            {
                Option.InputAction("Menu Key", ConfigurationHandler.ConfigMenuKey),
                Option.InputAction("Scoreboard Key", ConfigurationHandler.ConfigScoreboardKey),
                Option.InputAction("Toggle Target Flag Message Key", ConfigurationHandler.ConfigTargetFlagMessageKey),
                Option.Int("Target Flag Radius (metres)", ConfigurationHandler.ConfigTargetFlagRadiusInMetres, 5, 50),
                Option.Bool("Haze Fog Enabled", ConfigurationHandler.ConfigCalderaHazeEnabled),
                Option.Bool("Campfire Smoke Enabled", ConfigurationHandler.ConfigCampfireSmokeEnabled),
                Option.Colour("Name Colour", ConfigurationHandler.NameColourR, ConfigurationHandler.NameColourG, ConfigurationHandler.NameColourB),
            });

            var modScoreboardGameObject = new GameObject(Name + "_Score_UI");
            Object.DontDestroyOnLoad(modScoreboardGameObject);
            modScoreboardGameObject.AddComponent<Scoreboard.ScoreboardUI>();


            // Each patch class is applied by its own type rather than by scanning the whole
            // assembly.
            _harmony.PatchAll(typeof(Patches.JungleMushroomSporeExplosionCounter));
            _harmony.PatchAll(typeof(Patches.MushroomBounceCounter));
            _harmony.PatchAll(typeof(Patches.CheckpointFlagPatches));
            _harmony.PatchAll(typeof(Patches.ItemPatches));
            _harmony.PatchAll(typeof(Patches.FrisbeePatches));
            _harmony.PatchAll(typeof(Patches.CharacterPatches));
            _harmony.PatchAll(typeof(Patches.CampfirePatches));
            _harmony.PatchAll(typeof(Patches.LootDataPatches));
            // Registers for the Photon callback interfaces this class implements. OnDestroy
            // removes the registration.
            PhotonNetwork.AddCallbackTarget(this);
            Log.LogInfo($"Plugin {Name} is loaded!");
        }
        private void Update()
        {
            // WasPerformedThisFrame is true only on the frame the action is performed, so each
            // press toggles once.
            if (ConfigurationHandler.MenuAction.WasPerformedThisFrame())
            {
                ModConfigurationUI.Instance.ToggleMenu();
            }
            if (ConfigurationHandler.ScoreBoardAction.WasPerformedThisFrame())
            {
                Scoreboard.ScoreboardUI.Instance.ToggleMenu();
            }
            if (ConfigurationHandler.TargetFlagMessageAction.WasPerformedThisFrame())
            {
                TargetFlag.ToggleMessageVisibility();
            }

            if (!_pushedNameColor && PhotonNetwork.InRoom)
            {
                // Any exception is swallowed and the flag is still set below.
                try { ConfigurationHandler.PushNameColourToPhoton(); } catch { }
                _pushedNameColor = true;
            }

            // Leaving a room resets the flag, so the next room gets a fresh request. Inside a
            // room, a client that has not yet asked sends its request here.
            if (!PhotonNetwork.InRoom)
            {
                _requestedTextSnapshot = false;
            }
            else if (!PhotonNetwork.IsMasterClient && !_requestedTextSnapshot)
            {
                RequestTextSnapshot();
            }

            ConfigurationHandler.Update();
        }
        private void OnDestroy()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        /// <summary>
        /// Host only: sends one changed string to every other player. A client returns without
        /// sending anything.
        /// </summary>
        internal void BroadcastTextUpdate(string key, int languageIndex, string value)
        {
            if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient)
                return;

            RaiseTextEvent(
                new object[] { TextUpdateEventType, key, languageIndex, value },
                new RaiseEventOptions { Receivers = ReceiverGroup.Others });
        }

        /// <summary>
        /// Host only: writes the host's configured radius into the room properties. Clients receive
        /// it through OnRoomPropertiesUpdate, and late joiners read it through
        /// ApplyTargetFlagRadiusFromRoom.
        /// </summary>
        internal void PublishTargetFlagRadius()
        {
            if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient || PhotonNetwork.CurrentRoom == null)
                return;

            var room = PhotonNetwork.CurrentRoom;
            var properties = new ExitGames.Client.Photon.Hashtable
            {
                { TargetFlagRadiusRoomProperty, ConfigurationHandler.ConfigTargetFlagRadiusInMetres.Value }
            };

            room.SetCustomProperties(properties);
        }

        /// <summary>
        /// Starts a new score history session and resets bounce counts before redrawing. The host
        /// then publishes its radius. A client instead adopts the radius already stored in the room
        /// and asks the host for all text.
        /// </summary>
        public void OnJoinedRoom()
        {
            ConfigurationHandler.StartScoreHistorySession();
            Patches.MushroomBounceCounter.Reset();
            Scoreboard.ScoreboardUI.Instance?.RefreshScoreboard();

            if (PhotonNetwork.IsMasterClient)
            {
                PublishTargetFlagRadius();
            }
            else
            {
                ApplyTargetFlagRadiusFromRoom();
                RequestTextSnapshot();
            }
        }

        /// <summary>
        /// History is saved for a player on arrival here and again on departure in
        /// OnPlayerLeftRoom.
        /// </summary>
        public void OnPlayerEnteredRoom(PhotonPlayer newPlayer)
        {
            ConfigurationHandler.SaveScoreHistory(newPlayer);
        }

        /// <summary>
        /// A new local host drops any radius adopted from the old host, publishes its own, and
        /// broadcasts all text. Otherwise the request flag is cleared so Update asks the new host,
        /// and the scoreboard is closed.
        /// </summary>
        public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
        {
            if (newMasterClient == PhotonNetwork.LocalPlayer)
            {
                ConfigurationHandler.ClearHostTargetFlagRadius();
                PublishTargetFlagRadius();
                SendTextSnapshot();
            }
            else
            {
                _requestedTextSnapshot = false;
                Scoreboard.ScoreboardUI.Instance?.CloseIfNotHost();
            }
        }

        public void OnEvent(EventData photonEvent)
        {
            // Drops events with another code, a non-array payload, an empty payload, or a first
            // element that is not a byte.
            if (photonEvent.Code != TextSyncEventCode ||
                photonEvent.CustomData is not object[] data ||
                data.Length == 0 ||
                data[0] is not byte eventType)
                return;

            if (eventType == TextSnapshotRequestEventType)
            {
                // Only the host answers a request, and only when the sender actor number is
                // positive. The reply goes to that one player.
                if (PhotonNetwork.IsMasterClient && photonEvent.Sender > 0)
                    SendTextSnapshot(photonEvent.Sender);

                return;
            }

            // An update is applied only with exactly four elements of the expected types, and only
            // when the sender is the current master client. So no client can overwrite another's
            // text.
            if (eventType != TextUpdateEventType ||
                data.Length != 4 ||
                PhotonNetwork.MasterClient == null ||
                photonEvent.Sender != PhotonNetwork.MasterClient.ActorNumber ||
                data[1] is not string key ||
                data[2] is not int languageIndex ||
                data[3] is not string value)
                return;

            ConfigurationHandler.ApplyNetworkedText(key, languageIndex, value);
        }
        public void OnPlayerLeftRoom(PhotonPlayer otherPlayer)
        {
            ConfigurationHandler.SaveScoreHistory(otherPlayer);
        }

        /// <summary>
        /// Only clients adopt the published radius; the host ignores it because it publishes its
        /// own value.
        /// </summary>
        public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
        {
            if (!PhotonNetwork.IsMasterClient &&
                propertiesThatChanged.TryGetValue(TargetFlagRadiusRoomProperty, out var radius) &&
                radius is int radiusInMetres)
            {
                ConfigurationHandler.ApplyHostTargetFlagRadius(radiusInMetres);
            }

            // One changed mushroom-bounce or bombshroom key is enough. Every player's history is
            // re-saved and the board redrawn once.
            var scoreIncrementChanged = false;
            foreach (var key in propertiesThatChanged.Keys)
            {
                if (key is string propertyName &&
                    (Patches.MushroomBounceCounter.IsMushroomBounceRoomProperty(propertyName) ||
                     Patches.JungleMushroomSporeExplosionCounter.IsSporeExplosionRoomProperty(propertyName)))
                {
                    scoreIncrementChanged = true;
                    break;
                }
            }

            if (!scoreIncrementChanged)
                return;

            // Every player's history is saved, because the changed key is not traced back to a
            // single player here.
            foreach (var player in PhotonNetwork.PlayerList)
                ConfigurationHandler.SaveScoreHistory(player);

            Scoreboard.ScoreboardUI.Instance?.RefreshScoreboard();
        }

        public void OnPlayerPropertiesUpdate(PhotonPlayer targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
        {
            // Spore counts are room properties. A name colour change only needs a redraw.
            if (changedProps.ContainsKey("NameColour"))
                Scoreboard.ScoreboardUI.Instance?.RefreshScoreboard();
        }

        /// <summary>
        /// Ends the history session and drops any radius adopted from a host.
        /// </summary>
        public void OnLeftRoom()
        {
            ConfigurationHandler.EndScoreHistorySession();
            ConfigurationHandler.ClearHostTargetFlagRadius();
        }

        /// <summary>
        /// The host may have set the property before this client arrived, so it is read directly. A
        /// missing room, a missing key or a non-int value leaves the radius unchanged.
        /// </summary>
        private void ApplyTargetFlagRadiusFromRoom()
        {
            if (PhotonNetwork.CurrentRoom?.CustomProperties.TryGetValue(
                    TargetFlagRadiusRoomProperty,
                    out var radius) == true &&
                radius is int radiusInMetres)
            {
                ConfigurationHandler.ApplyHostTargetFlagRadius(radiusInMetres);
            }
        }

        /// <summary>
        /// Host only. Sends each text entry as its own update event. A positive targetActorNumber
        /// sends to that actor; the default 0 sends to all other players. One options object is
        /// shared by every event.
        /// </summary>
        private void SendTextSnapshot(int targetActorNumber = 0)
        {
            if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient)
                return;

            var options = targetActorNumber > 0
                ? new RaiseEventOptions { TargetActors = new[] { targetActorNumber } }
                : new RaiseEventOptions { Receivers = ReceiverGroup.Others };
            // Counted only for the log line below.
            var sent = 0;

            ConfigurationHandler.ForEachTextEntry((key, languageIndex, value) =>
            {
                RaiseTextEvent(
                    new object[] { TextUpdateEventType, key, languageIndex, value },
                    options);
                sent++;
            });

            Log.LogInfo($"Sent {sent} text strings{(targetActorNumber > 0 ? $" to player {targetActorNumber}" : " to room")}.");
        }

        /// <summary>
        /// Client only. The request carries just the subtype and goes to the master client, which
        /// answers in OnEvent.
        /// </summary>
        private void RequestTextSnapshot()
        {
            if (!PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient)
                return;

            RaiseTextEvent(
                new object[] { TextSnapshotRequestEventType },
                new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient });
            _requestedTextSnapshot = true;
        }

        /// <summary>
        /// Reliable sending means no text message is dropped and they arrive in order.
        /// </summary>
        private static void RaiseTextEvent(object[] payload, RaiseEventOptions options)
        {
            PhotonNetwork.RaiseEvent(TextSyncEventCode, payload, options, SendOptions.SendReliable);
        }
    }
}
