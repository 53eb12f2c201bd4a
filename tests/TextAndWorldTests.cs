/*
 * Tests how game text is reloaded from its config file and shared over the network, plus the
 * plugin's world changes: fog, campfire smoke, the placed-item counter and scroll loot rarity.
 * Text travels as Photon events with code TextEvent, each carrying an object array whose first
 * byte gives the kind. A client sends the host [2], and a text change travels as [1, key, language
 * index, text]. The test host's RunFrame advances the game, and an optional argument gives the
 * frame time that timed steps see.
 */
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using Photon.Pun;
using UnityEngine;
using Xunit;
using PhotonPlayer = Photon.Realtime.Player;

namespace BrivaZo.Tests
{
    public class TextTests : PluginTest
    {
        private const byte TextEvent = 187;

        [Fact]
        public void SavedTextFileIsReloadedOnceQuietButAClientKeepsTheHostsText()
        {
            var path = Path.Combine(Paths.ConfigPath, "BrivaZo.TextConfiguration.cfg");
            // The original text is kept so the last Save can restore the Frisbee line exactly.
            var original = File.ReadAllText(path);
            var texts = LocalizedText.mainTable["NAME_FRISBEE"];
            void Save(string english)
            {
                File.WriteAllText(path, original.Replace("TkFNRV9GUklTQkVF = Frisbee", "TkFNRV9GUklTQkVF = " + english));
                // The pause and the frames that follow let the plugin see the changed file before
                // anything is checked.
                Thread.Sleep(300);
                Host.RunFrame();
                Host.RunFrame(0.2f);
            }

            Save("Disc");
            // After frames totalling 0.2 s the old text is still in place; one more 0.1 s frame
            // applies Disc, so the reload waits for the file to stay unchanged for a short time.
            Assert.Equal("Frisbee", texts[0]);
            Host.RunFrame(0.1f);
            Assert.Equal("Disc", texts[0]);

            LocalServer.JoinRoom("Text Room", new PhotonPlayer(1, "Host"));
            // As a client in a room with another host, a local file change is not applied, and the
            // text stays Disc.
            Save("Plate");
            Host.RunFrame(0.1f);
            Assert.Equal("Disc", texts[0]);
            LocalServer.LeaveRoom();
            // After leaving, the file applies again, and writing Frisbee back restores the
            // default.
            Save("Frisbee");
            Host.RunFrame(0.1f);
            Assert.Equal("Frisbee", texts[0]);
        }

        [Fact]
        public void HostAnswersTheAskerAloneAndSendsChangesToTheOthers()
        {
            LocalServer.JoinRoom("Sync Room");
            LocalServer.PlayerEnters(new PhotonPlayer(2, "Bob"));
            LocalServer.PlayerEnters(new PhotonPlayer(3, "Cleo"));
            // Bob, actor 2, sends the request; the host answers with 28 updates, all to Bob alone,
            // one of them carrying the French text.
            LocalServer.Receive(2, TextEvent, new object[] { (byte)2 });
            Assert.Equal(28, LocalServer.Sent.Count);
            Assert.All(LocalServer.Sent, sent => Assert.Equal(2, sent.ActorNumber));
            Assert.Contains(LocalServer.Sent, sent => ((object[])sent.Event.CustomData)[3] as string == "Texte Frisbee");

            LocalServer.Sent.Clear();
            // FindTextOptions matches entries by their text, and exactly one entry reads Frisbee.
            var entry = Plugin.ConfigurationHandler.FindTextOptions("Frisbee").Single().Text;
            entry.Value = "Disc";
            // A changed entry goes to each other player, in actor order, as kind 1, key, language
            // 0 and the new text.
            Assert.Equal(new[] { 2, 3 }, LocalServer.Sent.Select(sent => sent.ActorNumber));
            Assert.Equal(new object[] { (byte)1, "NAME_FRISBEE", 0, "Disc" }, (object[])LocalServer.Sent[0].Event.CustomData);
            entry.Value = "Frisbee";
        }

        [Fact]
        public void ClientAsksOnceAndAppliesOnlyWellFormedUpdatesFromTheHost()
        {
            LocalServer.JoinRoom("Sync Room", new PhotonPlayer(1, "Host"));
            Host.RunFrame();
            Host.RunFrame();
            // Two frames in the room produce one request, sent only to the host, actor 1.
            Assert.Equal(1, LocalServer.Sent.Single().ActorNumber);
            Assert.Equal(new object[] { (byte)2 }, (object[])LocalServer.Sent.Single().Event.CustomData);

            var texts = LocalizedText.mainTable["NAME_FRISBEE"];
            LocalServer.Receive(1, TextEvent, new object[] { (byte)1, "NAME_FRISBEE", 0, "Disc" });
            Assert.Equal("Disc", texts[0]);
            // Updates are ignored if they come from anyone but the host, lack the text, name an
            // unknown key, or use index 14, past the last of the 14 entries.
            LocalServer.Receive(3, TextEvent, new object[] { (byte)1, "NAME_FRISBEE", 0, "Bad" });
            LocalServer.Receive(1, TextEvent, new object[] { (byte)1, "NAME_FRISBEE", 0 });
            LocalServer.Receive(1, TextEvent, new object[] { (byte)1, "NAME_UNKNOWN", 0, "Bad" });
            LocalServer.Receive(1, TextEvent, new object[] { (byte)1, "NAME_FRISBEE", 14, "Bad" });
            Assert.Equal("Disc", texts[0]);
            Assert.Equal(14, texts.Count);
            Assert.False(LocalizedText.mainTable.ContainsKey("NAME_UNKNOWN"));

            // A new host sends all text to the room.
            LocalServer.Sent.Clear();
            LocalServer.SwitchMasterClient(PhotonNetwork.LocalPlayer);
            // On becoming master client, the local player sends all 28 updates to actor 1, who is
            // still in the room.
            Assert.Equal(28, LocalServer.Sent.Count(sent => sent.ActorNumber == 1));
            texts[0] = "Frisbee";
        }
    }

    public class WorldTests : PluginTest
    {
        [Fact]
        public void HazeSettingAndACharacterStartShowOrHideTheFog()
        {
            var haze = Plugin.ConfigurationHandler.ConfigCalderaHazeEnabled;
            haze.Value = false;
            Assert.False(Game.PostFog.activeSelf);
            // Turning the fog back on by hand, then starting a character and running a frame,
            // shows the hidden setting being applied again.
            Game.PostFog.SetActive(true);
            var character = Game.MakeCharacter("Newcomer", null);
            Host.RunFrame();
            Assert.False(Game.PostFog.activeSelf);
            haze.Value = true;
            Assert.True(Game.PostFog.activeSelf);
            Object.Destroy(character.gameObject);
        }

        [Fact]
        public void CampfireSmokeFollowsTheFireAndTheSetting()
        {
            Campfire MakeFire(Campfire.FireState state)
            {
                var fire = new GameObject("Campfire", typeof(Campfire)).GetComponent<Campfire>();
                fire.state = state;
                fire.smokeParticlesLit = new GameObject("Smoke Lit", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                fire.smokeParticlesOff = new GameObject("Smoke Off", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                return fire;
            }
            var fires = new[] { MakeFire(Campfire.FireState.Lit), MakeFire(Campfire.FireState.Off) };
            // The order is the lit fire's lit and off smoke, then the unlit fire's lit and off
            // smoke.
            bool[] Smoke() => fires.SelectMany(fire => new[] { fire.smokeParticlesLit.isPlaying, fire.smokeParticlesOff.isPlaying }).ToArray();

            Host.RunFrame();
            // With the setting on, each fire plays only the smoke that matches its state; with it
            // off, none plays.
            Assert.Equal(new[] { true, false, false, true }, Smoke());
            Plugin.ConfigurationHandler.ConfigCampfireSmokeEnabled.Value = false;
            Host.RunFrame();
            Assert.Equal(new[] { false, false, false, false }, Smoke());
            Plugin.ConfigurationHandler.ConfigCampfireSmokeEnabled.Value = true;
            foreach (var fire in fires) Object.Destroy(fire.gameObject);
        }

        [Fact]
        public void ItemPlacedInTheAirportIsNotCounted()
        {
            var placed = GameUtils.permanentItemsPlaced;
            Game.Local.inAirport = true;
            GameUtils.IncrementPermanentItemsPlaced();
            // While the local character is in the airport, the counter does not move; outside it
            // goes up by one.
            Assert.Equal(placed, GameUtils.permanentItemsPlaced);
            Game.Local.inAirport = false;
            GameUtils.IncrementPermanentItemsPlaced();
            Assert.Equal(placed + 1, GameUtils.permanentItemsPlaced);
        }

        [Fact]
        public void ScrollLootGetsTheConfiguredPage()
        {
            LootData Loot(string name) => new GameObject(name, typeof(Item), typeof(LootData)).GetComponent<LootData>();
            Plugin.ConfigurationHandler.ConfigPageToSpawn.Value = 3;
            var scroll = Loot("Scroll_Page");
            var rope = Loot("Rope");
            scroll.PopulateLootData();
            rope.PopulateLootData();
            // With page 3 configured, a Scroll_Page loot gets Epic rarity and Rope stays Common.
            Assert.Equal(Rarity.Epic, scroll.Rarity);
            Assert.Equal(Rarity.Common, rope.Rarity);

            var held = Loot("SCROLL");
            Game.Local.data.currentItem = held.GetComponent<Item>();
            // SetLootDataFromConfig works on the local character's held item: a held SCROLL
            // becomes Epic, while a held rope keeps its Rare.
            new LootDataSetter().SetLootDataFromConfig();
            Assert.Equal(Rarity.Epic, held.Rarity);
            rope.Rarity = Rarity.Rare;
            Game.Local.data.currentItem = rope.GetComponent<Item>();
            new LootDataSetter().SetLootDataFromConfig();
            Assert.Equal(Rarity.Rare, rope.Rarity);

            // Page 0 is set back as the default for the tests that follow.
            Plugin.ConfigurationHandler.ConfigPageToSpawn.Value = 0;
            foreach (var loot in new[] { scroll, rope, held }) Object.Destroy(loot.gameObject);
        }
    }
}
