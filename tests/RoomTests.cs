/*
 * Tests the multiplayer side of the plugin: the host's scoreboard, the counting of mushroom
 * bounces and spore explosions, sharing of the flag radius and name colour, and score history
 * sessions. Each test joins a room through LocalServer, adds Photon players and makes characters
 * with Game. It then checks room and player custom properties, the board's cells and the
 * ScoreHistory config file. Per-player counters are room properties named with the actor number,
 * such as MushroomBounces_2 for actor 2. Section cuts one bracketed section out of the history
 * file so the checks see only that section's lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using BrivaZo.Config;
using BrivaZo.Scoreboard;
using ExitGames.Client.Photon;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using PhotonPlayer = Photon.Realtime.Player;

namespace BrivaZo.Tests
{
    public class ScoreboardTests : PluginTest
    {
        /// <summary>
        /// The board's cells below the headers, left to right and top to bottom.
        /// </summary>
        internal static TextMeshProUGUI[] Cells =>
            ScoreboardUI.Instance.GetComponentsInChildren<TextMeshProUGUI>(true).Where(text => text != null && text.name == "Cell").ToArray();

        [Fact]
        public void HostBoardShowsARowPerPlayerInItsNameColour()
        {
            LocalServer.JoinRoom("Board Room");
            var bob = new PhotonPlayer(2, "Bob");
            bob.CustomProperties["NameColour"] = "FF0000";
            var cleo = new PhotonPlayer(3, "Cleo");
            // "red" is not a hex colour, and Cleo's name cell is expected in white.
            cleo.CustomProperties["NameColour"] = "red";
            LocalServer.PlayerEnters(bob);
            LocalServer.PlayerEnters(cleo);
            var players = new[] { Game.MakePlayer(Game.MakeCharacter("Bob", bob)), Game.MakePlayer(Game.MakeCharacter("Cleo", cleo)) };
            // The room counter for actor 2 appears as Bob's second cell, 3; counters never set
            // show 0.
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { "MushroomBounces_2", 3 } });

            Game.Press("<Keyboard>/tab");
            Assert.True(ScoreboardUI.Instance.isOpen);
            Assert.Equal(new[] { "Bob", "3", "0", "-", "Cleo", "0", "0", "-" }, Cells.Select(cell => cell.text));
            // Cells[0] is Bob's name cell and Cells[4] is Cleo's, the first of her row of four.
            Assert.Equal(new Color(1, 0, 0), Cells[0].color);
            Assert.Equal(Color.white, Cells[4].color);
            // The open board follows later player property changes, recolouring Bob's name to
            // green.
            bob.SetCustomProperties(new Hashtable { { "NameColour", "00FF00" } });
            Assert.Equal(new Color(0, 1, 0), Cells[0].color);

            Game.Press("<Keyboard>/tab");
            Assert.False(ScoreboardUI.Instance.isOpen);
            foreach (var player in players) Object.Destroy(player.gameObject);
        }

        [Fact]
        public void ClientBoardStaysClosedAndLosingHostClosesIt()
        {
            var bob = new PhotonPlayer(2, "Bob");
            LocalServer.JoinRoom("Board Room");
            LocalServer.PlayerEnters(bob);
            Game.Press("<Keyboard>/tab");
            Assert.True(ScoreboardUI.Instance.isOpen);
            // While host, the local player can open the board; once Bob becomes master client it
            // closes, and Tab no longer opens it.
            LocalServer.SwitchMasterClient(bob);
            Assert.False(ScoreboardUI.Instance.isOpen);
            Game.Press("<Keyboard>/tab");
            Assert.False(ScoreboardUI.Instance.isOpen);
        }
    }

    public class MushroomTests : PluginTest
    {
        /// <summary>
        /// A mushroom whose cap and stem are red where the game's shader has a base colour, grey
        /// where it has a tint.
        /// </summary>
        private static (CollisionModifier Mushroom, Material Cap, Material Stem) MakeMushroom()
        {
            var mushroom = new GameObject("Shroom", typeof(CollisionModifier));
            Material Part(string name)
            {
                var part = new GameObject(name);
                part.transform.SetParent(mushroom.transform, false);
                var lod = new GameObject("sourceName_LOD_0", typeof(MeshRenderer));
                lod.transform.SetParent(part.transform, false);
                // The same Material is kept and returned, so the test reads the colours the plugin
                // sets on this renderer; only Top Mush is expected to change, and Stem is compared
                // to show it does not.
                var material = lod.GetComponent<MeshRenderer>().material = new Material(new Shader("W/Peak_Standard"));
                material.SetColor("_BaseColor", new Color(1, 0, 0, 0.5f));
                material.SetColor("_Tint", new Color(0.5f, 0.5f, 0.5f));
                return material;
            }
            return (mushroom.GetComponent<CollisionModifier>(), Part("Top Mush"), Part("Stem"));
        }

        [Fact]
        public void FirstBounceCountsOnceForTheOwnerAndTurnsTheRedCapsGreen()
        {
            LocalServer.JoinRoom("Bounce Room");
            var room = PhotonNetwork.CurrentRoom.CustomProperties;
            // Joining creates the local player's bounce counter at 0.
            Assert.Equal(0, room["MushroomBounces_1"]);

            var (mushroom, cap, stem) = MakeMushroom();
            mushroom.TriggerCharacterBouncedEvents(Game.Local);
            // A second bounce on the same mushroom does not count again, so the total stays 1 and
            // the history file records 1.
            mushroom.TriggerCharacterBouncedEvents(Game.Local);
            Assert.Equal(1, room["MushroomBounces_1"]);
            Assert.Contains("Player 1 Mushroom Bounces = 1", Game.ReadConfig("BrivaZo.ScoreHistory.cfg"));
            var green = cap.GetColor("_BaseColor");
            // Channels are rounded to three places before comparing; red 1, 0, 0 turns into green
            // 0, 1, 0, and alpha 0.5 is kept.
            Assert.Equal(new[] { 0f, 1f, 0f, 0.5f }, new[] { green.r, green.g, green.b, green.a }.Select(channel => MathF.Round(channel, 3)));
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f), cap.GetColor("_Tint"));
            Assert.Equal(new Color(1, 0, 0, 0.5f), stem.GetColor("_BaseColor"));

            var bob = new PhotonPlayer(2, "Bob");
            LocalServer.PlayerEnters(bob);
            // A bounce by Bob's character on a new mushroom changes neither the local count nor
            // creates a counter for actor 2.
            MakeMushroom().Mushroom.TriggerCharacterBouncedEvents(Game.MakeCharacter("Bob", bob));
            Assert.Equal(1, room["MushroomBounces_1"]);
            Assert.False(room.ContainsKey("MushroomBounces_2"));
        }

        [Fact]
        public void LocalSporeMushroomThatExplodesCountsForTheOwnerOnTheBoardAndInTheHistory()
        {
            LocalServer.JoinRoom("Spore Room");
            var player = Game.MakePlayer(Game.Local);
            Game.Press("<Keyboard>/tab");
            var body = new GameObject("Body", typeof(Collider));
            // The collider is a child of the local character, so a trigger entered with it is
            // entered by that character.
            body.transform.SetParent(Game.Local.transform, false);
            void Enter(PhotonPlayer owner)
            {
                // The spore object's name and its PhotonView owner are what the trigger handling
                // sees; each spore is entered twice to check that a repeat entry is not counted.
                var spore = new GameObject("Jungle_SporeMushroomExplo", typeof(PhotonView), typeof(TriggerEvent)).GetComponent<TriggerEvent>();
                spore.GetComponent<PhotonView>().Owner = owner;
                spore.OnTriggerEnter(body.GetComponent<Collider>());
                spore.OnTriggerEnter(body.GetComponent<Collider>());
            }

            Enter(null);
            var bob = new PhotonPlayer(2, "Bob");
            LocalServer.PlayerEnters(bob);
            Enter(bob);
            // Across both spores, one explosion is counted in total for actor 1.
            Assert.Equal(1, PhotonNetwork.CurrentRoom.CustomProperties["SporeExplosions_1"]);
            // With the board open, the local row reads name, 0 bounces, 1 explosion and -.
            Assert.Equal(new[] { "Local Player", "0", "1", "-" }, ScoreboardTests.Cells.Select(cell => cell.text));
            Assert.Contains("Player 1 Bombshroom Explosions = 1", Game.ReadConfig("BrivaZo.ScoreHistory.cfg"));

            Game.Press("<Keyboard>/tab");
            Object.Destroy(player);
            Object.Destroy(body);
        }
    }

    public class RoomTests : PluginTest
    {
        [Fact]
        public void HostPublishesItsRadiusAndAClientUsesTheRoomsUntilItLeaves()
        {
            var settings = Plugin.ConfigurationHandler;
            LocalServer.JoinRoom("Host Room");
            // While host, a changed setting is republished to the room at once.
            settings.ConfigTargetFlagRadiusInMetres.Value = 20;
            Assert.Equal(20, PhotonNetwork.CurrentRoom.CustomProperties["TargetFlagRadiusInMetres"]);
            settings.ConfigTargetFlagRadiusInMetres.Value = 15;
            LocalServer.LeaveRoom();

            var host = new PhotonPlayer(1, "Host");
            var flag = FlagTests.ColourNewFlag();
            var column = GameObject.Find("VFX_InfiniteStamSphere_TargetFlag").transform;
            // Joining as a client, the room's 60 is used but capped at 50, so the column scale is
            // 2 × 50 = 100.
            LocalServer.JoinRoom("Client Room", host, new Hashtable { { "TargetFlagRadiusInMetres", 60 } });
            Assert.Equal(2 * 50, column.localScale.x);
            // A later change to the room property applies at once: 2 × 8 = 16.
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { "TargetFlagRadiusInMetres", 8 } });
            Assert.Equal(2 * 8, column.localScale.x);
            // After leaving, the local setting of 15 applies again: 2 × 15 = 30.
            LocalServer.LeaveRoom();
            Assert.Equal(2 * 15, column.localScale.x);
            Object.Destroy(flag);

            LocalServer.JoinRoom("Client Room", host, new Hashtable { { "TargetFlagRadiusInMetres", 60 } });
            // On becoming master client, the local 15 replaces the room's 60 both as the radius in
            // use and in the room property.
            LocalServer.SwitchMasterClient(PhotonNetwork.LocalPlayer);
            Assert.Equal(15, settings.TargetFlagRadiusInMetres);
            Assert.Equal(15, PhotonNetwork.CurrentRoom.CustomProperties["TargetFlagRadiusInMetres"]);
        }

        [Fact]
        public void NameColourSettingsArePushedAsHex()
        {
            LocalServer.JoinRoom("Colour Room");
            Host.RunFrame();
            // R 85, G 170, B 255 give 55AAFF; the value is pushed after a frame has run in the
            // room.
            Assert.Equal("55AAFF", PhotonNetwork.LocalPlayer.CustomProperties["NameColour"]);
            // 300 is published as FF, the same as 255, then the red value is set back to 85.
            Plugin.ConfigurationHandler.NameColourR.Value = 300;
            Assert.Equal("FFAAFF", PhotonNetwork.LocalPlayer.CustomProperties["NameColour"]);
            Plugin.ConfigurationHandler.NameColourR.Value = 85;
        }

        private static string Section(string name)
        {
            var history = Game.ReadConfig("BrivaZo.ScoreHistory.cfg");
            var start = history.IndexOf($"[{name}]");
            Assert.True(start >= 0, name);
            // The section ends before the next line that starts with [, or at the end of the file
            // for the last section.
            var end = history.IndexOf("\n[", start);
            return end < 0 ? history[start..] : history[start..end];
        }

        [Fact]
        public void EachRoomStartsTheNextSessionAndRecordsItsPlayers()
        {
            LocalServer.JoinRoom("First Room");
            // The number read is the next session number, and this room's session is written under
            // it, padded by D4 so that 3 gives Session 0003.
            var number = int.Parse(Regex.Match(Section("Score History"), @"Next Session Number = (\d+)").Groups[1].Value);
            Assert.Contains("Room = First Room", Section($"Session {number:D4}"));
            // The start time carries an offset of -04:00 or -05:00, the two offsets of US Eastern
            // time.
            Assert.Matches(@"Started Eastern Time = \S+-0[45]:00", Section($"Session {number:D4}"));

            var bob = new PhotonPlayer(2, "Bob", "bob-id");
            LocalServer.PlayerEnters(bob);
            // A player who has already left is still recorded in the session, and - marks a
            // farthest frisbee distance with no value.
            LocalServer.PlayerLeaves(bob);
            var session = Section($"Session {number:D4}");
            Assert.Contains("Player 2 User ID = bob-id", session);
            Assert.Contains("Player 2 Name = Bob", session);
            Assert.Contains("Player 2 Farthest Frisbee to Pole = -", session);

            // Leaving and joining another room starts the following session number.
            LocalServer.LeaveRoom();
            LocalServer.JoinRoom("Second Room");
            Assert.Contains("Room = Second Room", Section($"Session {number + 1:D4}"));
        }

        [Fact]
        public void SessionNumberGoesOnAfterARestart()
        {
            // Moving the config path to a subfolder gives this test its own history file; the
            // finally block restores the path even if an assertion fails.
            var configPath = Paths.ConfigPath;
            Paths.ConfigPath = Path.Combine(configPath, "restart");
            try
            {
                LocalServer.JoinRoom("Restart Room");
                foreach (var number in new[] { 1, 2 })
                {
                    // Each new handler opens its own ConfigFile in that folder; the stored next
                    // number goes up by one with each start, and each session records the room
                    // still joined.
                    new ConfigurationHandler(new ConfigFile(Path.Combine(Paths.ConfigPath, "restart.cfg"), false)).StartScoreHistorySession();
                    Assert.Contains($"Next Session Number = {number}", Section("Score History"));
                }
                Assert.Contains("Room = Restart Room", Section("Session 0001"));
                Assert.Contains("Room = Restart Room", Section("Session 0002"));
            }
            finally
            {
                Paths.ConfigPath = configPath;
            }
        }
    }
}
