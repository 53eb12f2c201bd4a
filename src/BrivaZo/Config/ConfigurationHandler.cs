/*
 * Loads the mod's BepInEx settings, turns the key bindings into enabled Unity input actions that
 * are rebuilt when a binding changes, and passes other setting changes on to the target flag, the
 * fog toggle and the local Photon player's properties. A second config file holds every localized
 * text row for each language. Edits made in game or to that file on disk flow back into the live
 * text table; disk changes are caught by a file watcher and applied by Update after a short pause.
 * A radius sent by the host overrides the local target flag radius until it is cleared. A third
 * file keeps score history per room: StartScoreHistorySession opens a numbered section and records
 * every player, SaveScoreHistory updates one player, and EndScoreHistorySession closes the section
 * so the next save opens a new one.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using ExitGames.Client.Photon;
using BrivaZo;
using BrivaZo.Patches;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.InputSystem;
using PhotonPlayer = Photon.Realtime.Player;

namespace BrivaZo.Config
{
	public class ConfigurationHandler
	{
		private readonly ConfigFile _config;
		/// <summary>
		/// Keyed by the original text key, with one slot per language index (14 in all). A slot
		/// stays null when that language had no text, so no entry exists for it.
		/// </summary>
		private readonly Dictionary<string, ConfigEntry<string>[]> _textConfigEntries = new Dictionary<string, ConfigEntry<string>[]>();
		private ConfigFile _textConfig;
		private System.IO.FileSystemWatcher _textWatcher;
		/// <summary>
		/// Set on the watcher's thread and read in Update on the game thread, hence volatile.
		/// </summary>
		private volatile bool _textConfigChanged;
		/// <summary>
		/// The time at which a pending text-file reload should run; -1 means no reload is pending.
		/// </summary>
		private float _reloadTime = -1f;
		private readonly ConfigFile _scoreHistoryConfig;
		private string _scoreHistorySessionSection;
		private int _nextScoreHistorySessionNumber;
		public InputAction MenuAction { get; private set; }

		public InputAction ScoreBoardAction { get; private set; }

		public InputAction TargetFlagMessageAction { get; private set; }

		public ConfigEntry<string> ConfigMenuKey;
        public ConfigEntry<string> ConfigScoreboardKey;
        public ConfigEntry<string> ConfigTargetFlagMessageKey;
        public ConfigEntry<bool>   ConfigCalderaHazeEnabled;
        public ConfigEntry<bool>   ConfigCampfireSmokeEnabled;

        public ConfigEntry<int>    ConfigTargetFlagRadiusInMetres;
        private int? _hostTargetFlagRadiusInMetres;
		/// <summary>
		/// The host's value, when present, takes priority over the local setting.
		/// </summary>
		public float TargetFlagRadiusInMetres => _hostTargetFlagRadiusInMetres ?? ConfigTargetFlagRadiusInMetres.Value;

        public ConfigEntry<int>    ConfigPageToSpawn;
        
        // Name colour config values
        public ConfigEntry<int>    NameColourR;
        public ConfigEntry<int>    NameColourG;
        public ConfigEntry<int>    NameColourB;
        
        public ConfigurationHandler(ConfigFile configFile)
        {
            _config = configFile;
            // SaveOnConfigSet is off, so this file is written only by the explicit Save calls in
            // this class.
            _scoreHistoryConfig = new ConfigFile(
                System.IO.Path.Combine(Paths.ConfigPath, "BrivaZo.ScoreHistory.cfg"), false)
            { SaveOnConfigSet = false };
            _nextScoreHistorySessionNumber = _scoreHistoryConfig
                .Bind("Score History", "Next Session Number", 0,
                    "Internal counter used to distinguish score-history sessions.").Value;
            // Writes the counter into the file straight away, so the entry exists even before any
            // session is recorded.
            _scoreHistoryConfig.Save();
            ConfigMenuKey = _config.Bind("General", "Config Menu Key", "<Keyboard>/f8", "Control for opening the mod configuration menu (e.g. <Keyboard>/f2, <Keyboard>/space, <Keyboard>/escape)");
            Plugin.Log.LogInfo("ConfigurationHandler: Config Menu Key: " + ConfigMenuKey.Value);
            MenuAction = SetupInputAction(ConfigMenuKey.Value);
            ConfigMenuKey.SettingChanged += OnMenuKeyChanged;

           
            ConfigScoreboardKey = _config.Bind("General", "Config Score Board Key", "<Keyboard>/tab","Control path for opening the mod score board (e.g. <Keyboard>/f2, <Keyboard>/space, <Keyboard>/escape)");
            Plugin.Log.LogInfo("ConfigurationHandler: Config Score Board Key: " + ConfigScoreboardKey.Value);
            ScoreBoardAction = SetupInputAction(ConfigScoreboardKey.Value);
            ConfigScoreboardKey.SettingChanged += OnScoreboardKeyChanged;

            ConfigTargetFlagMessageKey = _config.Bind("General", "Toggle Target Flag Message Key", "<Keyboard>/f7",
                "Control for hiding or showing the target flag message.");
            TargetFlagMessageAction = SetupInputAction(ConfigTargetFlagMessageKey.Value);
            ConfigTargetFlagMessageKey.SettingChanged += OnTargetFlagMessageKeyChanged;

            ConfigCalderaHazeEnabled = _config.Bind("Gameplay", "Haze Enabled", true, "If enabled, the haze-y fog will be visible. Does not effect the timed fog.");
            Plugin.Log.LogInfo("ConfigurationHandler: Caldera Haze Enabled: " + ConfigCalderaHazeEnabled.Value);
            ConfigCalderaHazeEnabled.SettingChanged += OnCalderaHazeChanged;

            // Campfire Smoke
            ConfigCampfireSmokeEnabled = _config.Bind("Gameplay", "Campfire Smoke Enabled", true, "If enabled, the Campfire Smoke will be visible.");
            Plugin.Log.LogInfo("ConfigurationHandler: Campfire Smoke Enabled: " + ConfigCampfireSmokeEnabled.Value);

            ConfigTargetFlagRadiusInMetres = _config.Bind("Gameplay", "Target Flag Radius (metres)", 15, new ConfigDescription("Radius of the target flag's visible area in metres.", new AcceptableValueRange<int>(5, 50)));
            // A local radius change updates the flag right away and also offers the new value for
            // publishing.
            ConfigTargetFlagRadiusInMetres.SettingChanged += (_, __) =>
            {
                TargetFlag.RefreshRadius();
                Plugin.Instance?.PublishTargetFlagRadius();
            };

            ConfigPageToSpawn = _config.Bind("Gameplay", "Page To Spawn", 0, "Page given to scrolls.");

			NameColourR = _config.Bind("Visual", "Name Colour R", 85, new ConfigDescription("Name colour red (0-255)", new AcceptableValueRange<int>(0, 255)));
			NameColourG = _config.Bind("Visual", "Name Colour G", 170, new ConfigDescription("Name colour green (0-255)", new AcceptableValueRange<int>(0, 255)));
			NameColourB = _config.Bind("Visual", "Name Colour B", 255, new ConfigDescription("Name colour blue (0-255)", new AcceptableValueRange<int>(0, 255)));

            // Any one of the three channels changing republishes the whole colour.
            NameColourR.SettingChanged += (_, __) => PushNameColourToPhoton();
            NameColourG.SettingChanged += (_, __) => PushNameColourToPhoton();
            NameColourB.SettingChanged += (_, __) => PushNameColourToPhoton();
            // Runs last, after every other setting is bound.
            SetupTextConfiguration();
        }

        private void SetupTextConfiguration()
        {
	        string path = System.IO.Path.Combine(Paths.ConfigPath, "BrivaZo.TextConfiguration.cfg");
	        bool createFile = !System.IO.File.Exists(path);
	        _textConfig = new ConfigFile(path, false) { SaveOnConfigSet = false };

	        // Each language value of each row becomes its own config entry, grouped into one
	        // section per language, such as "0: " followed by the language name.
	        foreach (var pair in LocalizedText.mainTable)
	        {
		        // Each text row is assumed to hold 14 languages, and the entries array below has the
		        // same fixed size. A null slot means there is no text for that language, so no entry
		        // is created for it.
		        for (int languageIndex = 0; languageIndex < 14; languageIndex++)
		        {
			        if (pair.Value[languageIndex] == null) continue;
			        string originalKey = pair.Key;
			        // Turns the key into URL-safe Base64 with the padding removed, so any
			        // characters in the key still form a valid config key. For example, "ab" gives
			        // the bytes 61 62, which encode to "YWI=" and are stored as "YWI".
			        string encodedKey = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(originalKey)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
			        // Copied to a local, so each handler lambda captures its own index and not the
			        // shared loop variable.
			        int index = languageIndex;
			        var language = ((LocalizedText.Language)languageIndex).ToString();
			        var configEntry = _textConfig.Bind(
				        $"{languageIndex}: {language}",
				        encodedKey,
				        pair.Value[languageIndex],
				        "Edit this value to change " + originalKey + "'s text in game.");
			        if (!_textConfigEntries.TryGetValue(originalKey, out var entries))
			        {
				        entries = new ConfigEntry<string>[14];
				        _textConfigEntries.Add(originalKey, entries);
			        }
			        entries[languageIndex] = configEntry;
			        // A value already edited in an existing file replaces the built-in text at
			        // startup.
			        pair.Value[languageIndex] = configEntry.Value;
			        configEntry.SettingChanged += (_, __) => OnTextValueChanged(configEntry, originalKey, index);
		        }
	        }

	        // Only a new file is written, filled with the defaults; an existing file is left as
	        // the user wrote it.
	        if (createFile) _textConfig.Save();
	        // Watches only this one file, and only for changes to its write time or size.
	        _textWatcher = new System.IO.FileSystemWatcher(Paths.ConfigPath, System.IO.Path.GetFileName(_textConfig.ConfigFilePath))
	        {
		        NotifyFilter = System.IO.NotifyFilters.LastWrite | System.IO.NotifyFilters.Size,
	        };
	        // Only raises a flag here; the reload itself happens later on the game thread, in
	        // Update.
	        _textWatcher.Changed += (_, __) => _textConfigChanged = true;
	        _textWatcher.EnableRaisingEvents = true;
        }
        
        private void OnTextValueChanged(ConfigEntry<string> configEntry, string key, int index)
        {
			// A client in a room that is not the master ignores its own edits, leaving the live
			// table unchanged and sending nothing. Outside a room, or as master, the edit is
			// applied and broadcast.
			if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient)
			{
				return;
			}

	        LocalizedText.mainTable[key][index] = configEntry.Value;
	        Plugin.Log.LogInfo($"Updated {key}: {configEntry.Value} for {(LocalizedText.Language)index}");
	        Plugin.Instance?.BroadcastTextUpdate(key, index, configEntry.Value);
        }

        /// <summary>
        /// Visits only keys that have config entries, but it reads the current values from the live
        /// table. It calls the action for every index up to 13 that the row holds, including slots
        /// that are null.
        /// </summary>
        public void ForEachTextEntry(Action<string, int, string> action)
        {
	        foreach (var pair in _textConfigEntries)
	        {
		        for (int index = 0; index < pair.Value.Length; index++)
		        {
			        if (LocalizedText.mainTable.TryGetValue(pair.Key, out var values) && index < values.Count)
				        action(pair.Key, index, values[index]);
		        }
	        }
        }

        /// <summary>
        /// Changes only the live table, not the config entry, so text from the network is never
        /// written to the local file.
        /// </summary>
        public void ApplyNetworkedText(string key, int languageIndex, string value)
        {
	        if (!LocalizedText.mainTable.TryGetValue(key, out var values) ||
	            languageIndex < 0 || languageIndex >= values.Count)
	        {
		        Plugin.Log.LogWarning($"Ignored invalid text update for {key} ({languageIndex}).");
		        return;
	        }
	        values[languageIndex] = value;
        }

        /// <summary>
        /// Does a case-insensitive substring match against the current language's config values. An
        /// empty search matches every entry that exists, and an unsupported language index gives an
        /// empty list.
        /// </summary>
        public List<Option> FindTextOptions(string search)
        {
	        var results = new List<Option>();
	        int language = (int)LocalizedText.CURRENT_LANGUAGE;
	        if (language < 0 || language >= 14) return results;
	        foreach (var pair in _textConfigEntries)
	        {
		        var entry = pair.Value[language];
		        if (entry == null) continue;
		        if (entry.Value.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
			        results.Add(Option.String(pair.Key, entry));
	        }
	        return results;
        }

        public void SaveTextConfiguration()
        {
	        _textConfig.Save();
        }

        public void ApplyHostTargetFlagRadius(int radiusInMetres)
        {
	        // Clamped to the same 5 to 50 range as the local setting; for example, 80 becomes 50.
	        _hostTargetFlagRadiusInMetres = Mathf.Clamp(radiusInMetres, 5, 50);
	        TargetFlag.RefreshRadius();
        }

        public void ClearHostTargetFlagRadius()
        {
	        // With the override removed, TargetFlagRadiusInMetres falls back to the local setting.
	        _hostTargetFlagRadiusInMetres = null;
	        TargetFlag.RefreshRadius();
        }
        
        private void OnCalderaHazeChanged(object sender, EventArgs e)
        {
            PostFogToggle.TogglePostFog(ConfigCalderaHazeEnabled.Value);
        }

        private void OnMenuKeyChanged(object sender, EventArgs e)
        {
	        // The old action is disposed before it is replaced, so the previous key stops
	        // triggering.
	        MenuAction?.Dispose();
	        MenuAction = SetupInputAction(ConfigMenuKey.Value);
        }

        private void OnScoreboardKeyChanged(object sender, EventArgs e)
        {
	        ScoreBoardAction?.Dispose();
	        ScoreBoardAction = SetupInputAction(ConfigScoreboardKey.Value);
        }
        
        private void OnTargetFlagMessageKeyChanged(object sender, EventArgs e)
        {
	        TargetFlagMessageAction?.Dispose();
	        TargetFlagMessageAction = SetupInputAction(ConfigTargetFlagMessageKey.Value);
        }
        
        /// <summary>
        /// Builds a button action with a single binding path, enabled at once so it can be read
        /// without further setup.
        /// </summary>
        private InputAction SetupInputAction(string binding)
        {
	        var action = new InputAction(type: UnityEngine.InputSystem.InputActionType.Button);
	        action.AddBinding(binding);
	        action.Enable();
	        return action;
        }
        
        // Get name colour as hex string (RRGGBB format)
        public string GetHexColourRGB()
        {
            int r = Mathf.Clamp(NameColourR.Value, 0, 255);
            int g = Mathf.Clamp(NameColourG.Value, 0, 255);
            int b = Mathf.Clamp(NameColourB.Value, 0, 255);
            
            // With the default values 85, 170 and 255, the result is "55AAFF".
            return r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }

        // Push colour to Photon as custom property
        public void PushNameColourToPhoton()
        {
            try
            {
                // Outside a room there is nothing to set; the value is sent the next time this
                // method runs while in a room.
                if (!PhotonNetwork.InRoom || PhotonNetwork.LocalPlayer == null) return;
                
                var hexColour = GetHexColourRGB();
                // Other clients read the colour from the player's custom properties under the
                // "NameColour" key.
                var props = new Hashtable { { "NameColour", hexColour } };
                PhotonNetwork.LocalPlayer.SetCustomProperties(props);
                Plugin.Log.LogInfo($"[Config] Updated NameColour to #{hexColour}");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[Config] Failed to update NameColour: {e}");
            }
        }

        public void StartScoreHistorySession()
        {
	        // Outside a room no section is opened, so the later saves for players do nothing.
	        if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null) return;
	        _nextScoreHistorySessionNumber++;
	        // The counter is incremented first, so a stored value of 0 gives "Session 0001".
	        _scoreHistorySessionSection = $"Session {_nextScoreHistorySessionNumber:D4}";
	        _scoreHistoryConfig.Bind(_scoreHistorySessionSection, "Room", PhotonNetwork.CurrentRoom.Name,
		        "Photon room recorded for this score-history session.");
	        _scoreHistoryConfig.Bind(_scoreHistorySessionSection, "Started Eastern Time",
		        GetEasternTime().ToString("O"), "When this client joined the Photon room, in Eastern time.");
	        // Passes false so that each player is not saved one at a time; the file is saved once
	        // below.
	        foreach (var player in PhotonNetwork.PlayerList) SaveScoreHistory(player, false);

	        // Binding the same key again returns the existing entry, and its value is then
	        // overwritten with the new counter.
	        _scoreHistoryConfig
		        .Bind("Score History", "Next Session Number", _nextScoreHistorySessionNumber,
			        "Internal counter used to distinguish score-history sessions.").Value =
		        _nextScoreHistorySessionNumber;
	        _scoreHistoryConfig.Save();
	        Plugin.Log.LogInfo($"Started {_scoreHistorySessionSection} for room {PhotonNetwork.CurrentRoom.Name}.");
        }

        public void SaveScoreHistory(PhotonPlayer player)
        {
	        // Opens a session on demand when a player is saved and no session is open.
	        if (_scoreHistorySessionSection == null) StartScoreHistorySession();
	        SaveScoreHistory(player, true);
        }

        public void EndScoreHistorySession()
        {
	        _scoreHistorySessionSection = null;
        }

        private void SaveScoreHistory(PhotonPlayer player, bool save)
        {
	        if (_scoreHistorySessionSection == null || player == null) return;
	        // Players are told apart by actor number, so a player who rejoins with a new number
	        // gets a new set of keys.
	        string playerSection = $"Player {player.ActorNumber}";
	        string userId = string.IsNullOrWhiteSpace(player.UserId) ? "(unavailable)" : player.UserId;
	        string name = string.IsNullOrWhiteSpace(player.NickName) ? "(unnamed)" : player.NickName;
	        int mushroom = MushroomBounceCounter.GetBounceCount(player);
	        int bombshroom = JungleMushroomSporeExplosionCounter.GetExplosionCount(player);
	        int? frisbeeDistance = TargetFlag.GetFrisbeeScore(player);
	        int? poleDistance = TargetFlag.GetFrisbeeToPoleDistance(player);

	        // Bind keeps any stored value and uses the default only for a new key, so each value
	        // is assigned again to record the latest figures.
	        _scoreHistoryConfig.Bind(_scoreHistorySessionSection, $"{playerSection} User ID", userId).Value = userId;
	        _scoreHistoryConfig.Bind(_scoreHistorySessionSection, $"{playerSection} Name", name).Value = name;
	        _scoreHistoryConfig.Bind(_scoreHistorySessionSection, $"{playerSection} Mushroom Bounces", mushroom).Value =
		        mushroom;
	        _scoreHistoryConfig.Bind(_scoreHistorySessionSection, $"{playerSection} Bombshroom Explosions", bombshroom)
		        .Value = bombshroom;
	        // A missing score is stored as "-" so that it is never written as empty.
	        _scoreHistoryConfig.Bind(_scoreHistorySessionSection, $"{playerSection} Farthest Frisbee",
		        frisbeeDistance?.ToString() ?? "-").Value = frisbeeDistance?.ToString() ?? "-";
	        _scoreHistoryConfig.Bind(_scoreHistorySessionSection, $"{playerSection} Farthest Frisbee to Pole",
		        poleDistance?.ToString() ?? "-").Value = poleDistance?.ToString() ?? "-";
	        if (save) _scoreHistoryConfig.Save();
        }

        private static DateTimeOffset GetEasternTime()
        {
	        // Converts the current UTC time to the zone found by this identifier.
	        return TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow,
		        TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time"));
        }

        public void Update()
        {
	        if (_textConfigChanged)
	        {
		        // Each further change pushes the deadline back, so a burst of writes leads to a
		        // single reload 0.25 seconds after the last one.
		        _textConfigChanged = false;
		        _reloadTime = Time.unscaledTime + 0.25f;
	        }

	        if (_reloadTime < 0f || Time.unscaledTime < _reloadTime) return;
	        _reloadTime = -1f;
	        // Saving stays off during the reload, so values assigned by it do not write the file
	        // back, which the watcher would see as a fresh change. The earlier setting is restored
	        // even if Reload throws.
	        bool saveOnSet = _textConfig.SaveOnConfigSet;
	        _textConfig.SaveOnConfigSet = false;
	        try { _textConfig.Reload(); }
	        finally { _textConfig.SaveOnConfigSet = saveOnSet; }
        }
    }
}
