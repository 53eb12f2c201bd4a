using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Peak;
using Photon.Pun;
using UnityEngine;
using Xunit;
using PhotonPlayer = Photon.Realtime.Player;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivaZo.Tests
{
    /// <summary>
    /// Does the host's part once for the whole run, since the plug-in's patches and static state allow
    /// one load: the config folder, two game texts, the fog, the HUD and the local character (with the
    /// stamina sphere that a target flag copies), then the plug-in loaded as BepInEx loads it.
    /// </summary>
    internal static class Game
    {
        public static readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "BrivaZo.Tests", Guid.NewGuid().ToString("N"));
        public static readonly string LoadLog;
        public static readonly Dictionary<string, string> FilesAtLoad;
        public static readonly GameObject PostFog = new GameObject("Post Fog");
        public static readonly Character Local;

        static Game()
        {
            Paths.ConfigPath = ConfigPath;
            foreach (var (key, english) in new[] { ("NAME_FRISBEE", "Frisbee"), ("DESC_ROPE", "A long Rope") })
            {
                var texts = Enumerable.Repeat<string>(null, 14).ToList();
                texts[0] = english;
                texts[1] = "Texte " + english;
                LocalizedText.mainTable[key] = texts;
            }
            new GameObject("GUIManager", typeof(GUIManager));
            Local = MakeCharacter("Local Player", PhotonNetwork.LocalPlayer);
            var sphere = new GameObject("VFX_InfiniteStamSphere", typeof(MeshRenderer), typeof(InfiniteStamSphere));
            sphere.transform.localScale = new Vector3(13, 13, 13);
            new GameObject("Inverse", typeof(MeshRenderer)).transform.SetParent(sphere.transform, false);
            Local.refs.infiniteStamSphere = sphere.GetComponent<InfiniteStamSphere>();
            Character.localCharacter = Local;

            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Console.SetOut(console);
            LoadLog = log.ToString();
            FilesAtLoad = Directory.GetFiles(ConfigPath).ToDictionary(Path.GetFileName, File.ReadAllText);
        }

        public static void Load() { }

        public static Character MakeCharacter(string name, PhotonPlayer owner)
        {
            var character = new GameObject(name, typeof(Character), typeof(PhotonView)).GetComponent<Character>();
            character.characterName = name;
            character.photonView = character.GetComponent<PhotonView>();
            character.photonView.Owner = owner;
            return character;
        }

        /// <summary>
        /// The game's player object for a player in the room, as the scoreboard lists them.
        /// </summary>
        public static Player MakePlayer(Character character)
        {
            var player = character.gameObject.AddComponent<Player>();
            player.character = character;
            player.view = character.photonView;
            return player;
        }

        public static void Press(string controlPath)
        {
            Host.Press(controlPath);
            Host.RunFrame();
        }

        public static string ReadConfig(string name) => File.ReadAllText(Path.Combine(Paths.ConfigPath, name));
    }

    /// <summary>
    /// Each test starts with the plug-in loaded and outside a room, and leaves no room open.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected PluginTest()
        {
            Game.Load();
            LocalServer.Sent.Clear();
        }

        public virtual void Dispose()
        {
            if (PhotonNetwork.InRoom) LocalServer.LeaveRoom();
            Host.RunFrame();
        }
    }
}
