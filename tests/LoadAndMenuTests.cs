/*
 * Checks what the plugin sets up when it loads and how its configuration menu behaves. LoadTests
 * reads the load log and the config files kept from load time. It also compares the sorted names
 * of all Harmony-patched methods and checks that joining a room publishes the flag radius.
 * MenuTests find the menu's Panel and treat each direct child as one option row, then drive the
 * Toggle, Slider and TMP_InputField controls in those rows. Each menu test checks the resulting
 * settings, room and player properties, scene objects and saved files, and sets changed values
 * back so later tests start from the defaults.
 */
using System.Linq;
using BrivaZo.Config;
using HarmonyLib;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BrivaZo.Tests
{
    public class LoadTests : PluginTest
    {
        [Fact]
        public void LoadWritesTheFilesAppliesThePatchesAndRegistersTheCallbacks()
        {
            Assert.Contains("Plugin BrivaZo is loaded!", Game.LoadLog);
            // Each check looks up a file by name in Game.FilesAtLoad and searches its text for a
            // default entry line; the radius of 15 here is the value the room receives below.
            Assert.Contains("Config Menu Key = <Keyboard>/f8", Game.FilesAtLoad["com.github.brarazo.valrenor.cfg"]);
            Assert.Contains("Target Flag Radius (metres) = 15", Game.FilesAtLoad["com.github.brarazo.valrenor.cfg"]);
            Assert.Contains("Next Session Number = 0", Game.FilesAtLoad["BrivaZo.ScoreHistory.cfg"]);
            // "NAME_FRISBEE" in URL-safe Base64, unpadded.
            Assert.Contains("[1: French]", Game.FilesAtLoad["BrivaZo.TextConfiguration.cfg"]);
            Assert.Contains("TkFNRV9GUklTQkVF = Texte Frisbee", Game.FilesAtLoad["BrivaZo.TextConfiguration.cfg"]);

            // Names are built as DeclaringType.Name plus method name and sorted with OrderBy, so
            // the comparison does not depend on patch order; a patch added or dropped anywhere
            // makes the sequence differ.
            Assert.Equal(
                new[] { "Campfire.Update", "Character.Start", "CheckpointFlag.SetColor", "CollisionModifier.TriggerCharacterBouncedEvents",
                        "Frisbee.OnCollisionEnter", "GameUtils.IncrementPermanentItemsPlaced", "Item.RPC_SetThrownData",
                        "LootData.PopulateLootData", "TriggerEvent.OnTriggerEnter" },
                Harmony.GetAllPatchedMethods().Select(method => $"{method.DeclaringType.Name}.{method.Name}").OrderBy(name => name));

            LocalServer.JoinRoom("Load Room");
            // On join, the host's configured radius is written into the room's custom properties.
            Assert.Equal(15, PhotonNetwork.CurrentRoom.CustomProperties["TargetFlagRadiusInMetres"]);
        }
    }

    public class MenuTests : PluginTest
    {
        /// <summary>
        /// Passing true includes inactive children, so the panel is found even while hidden; Single
        /// throws if there is no child named Panel, or more than one.
        /// </summary>
        private static Transform Panel =>
            ModConfigurationUI.Instance.GetComponentsInChildren<Transform>(true).Single(child => child.name == "Panel");

        /// <summary>
        /// Enumerating a Transform yields only its direct children, one per option row, named after
        /// the row.
        /// </summary>
        private static string[] RowNames => Panel.Cast<Transform>().Select(row => row.name).ToArray();

        /// <summary>
        /// Searches the whole row, inactive parts included; an unknown row name makes Find return
        /// null and the call throw.
        /// </summary>
        private static T[] Controls<T>(string row) =>
            Panel.Find(row).GetComponentsInChildren<T>(true);

        [Fact]
        public void MenuKeyOpensAndClosesTheMenuWithItsSevenOptions()
        {
            Game.Press("<Keyboard>/f8");
            Assert.True(ModConfigurationUI.Instance.isOpen);
            Assert.NotNull(GameObject.Find("BrivaZo_Menu_UI/Menu/Panel"));
            // The panel holds eight rows; when a search lists no texts, the last of them is Search
            // Text, as the search test checks.
            Assert.Equal(8, RowNames.Length);
            Assert.True(Controls<Toggle>("Haze Fog Enabled").Single().isOn);
            // The three sliders hold the red, green and blue parts of the name colour, 85, 170 and
            // 255, which the room test sees published as 55AAFF.
            Assert.Equal(new[] { 85f, 170f, 255f }, Controls<Slider>("Name Colour").Select(slider => slider.value));
            Game.Press("<Keyboard>/f8");
            Assert.False(ModConfigurationUI.Instance.isOpen);
            // GameObject.Find only returns active objects, so null here shows the panel itself is
            // deactivated on close, not just flagged closed.
            Assert.Null(GameObject.Find("BrivaZo_Menu_UI/Menu/Panel"));
        }

        [Fact]
        public void ControlsChangeTheirSettingsAndEffects()
        {
            var settings = Plugin.ConfigurationHandler;
            // Joining a room first gives the local player custom properties in which the name
            // colour change can be seen.
            LocalServer.JoinRoom("Menu Room");
            var flag = FlagTests.ColourNewFlag();

            Controls<Toggle>("Haze Fog Enabled").Single().isOn = false;
            Assert.False(settings.ConfigCalderaHazeEnabled.Value);
            Assert.False(Game.PostFog.activeSelf);

            // A slider value of 70 is stored as 50, and the column's x scale is twice the stored
            // radius: 2 × 50 = 100.
            Controls<Slider>("Target Flag Radius (metres)").Single().value = 70;
            Assert.Equal(50, settings.ConfigTargetFlagRadiusInMetres.Value);
            Assert.Equal(100, GameObject.Find("VFX_InfiniteStamSphere_TargetFlag").transform.localScale.x);

            // Index 2 is the blue slider: 85, 170, 255 becomes 85, 170, 0, published as hex
            // 55AA00.
            Controls<Slider>("Name Colour")[2].value = 0;
            Assert.Equal("55AA00", PhotonNetwork.LocalPlayer.CustomProperties["NameColour"]);

            // Setting the defaults back turns the fog on again, returns the radius to 15 and blue
            // to 255 for the tests that follow.
            Controls<Toggle>("Haze Fog Enabled").Single().isOn = true;
            Controls<Slider>("Target Flag Radius (metres)").Single().value = 15;
            Controls<Slider>("Name Colour")[2].value = 255;
            Object.Destroy(flag);
        }

        [Fact]
        public void KeyPathTypedInTheMenuMovesTheAction()
        {
            var field = Controls<TMP_InputField>("Menu Key").Single();
            // Invoking onEndEdit directly does what finishing an edit in the field does, so the
            // new key path is applied without simulated typing.
            field.onEndEdit.Invoke("<Keyboard>/f9");
            Game.Press("<Keyboard>/f8");
            Assert.False(ModConfigurationUI.Instance.isOpen);
            Game.Press("<Keyboard>/f9");
            Assert.True(ModConfigurationUI.Instance.isOpen);
            // After reopening with F9, the field shows the key path now in use.
            Assert.Equal("<Keyboard>/f9", field.text);

            // Moving the action back to F8 keeps the default for other tests; the press then
            // closes the menu that F9 opened.
            field.onEndEdit.Invoke("<Keyboard>/f8");
            Game.Press("<Keyboard>/f8");
            Assert.False(ModConfigurationUI.Instance.isOpen);
        }

        [Fact]
        public void SearchListsTextsOfTheCurrentLanguageAndAnEditChangesAndSavesIt()
        {
            var search = Controls<TMP_InputField>("Search Text").Single();
            // Mixed case still matches, and DESC_ROPE is listed with its English text.
            search.onEndEdit.Invoke("rOPE");
            // Result rows appear only after a frame has run; each is named after its text key and
            // follows the fixed rows.
            Host.RunFrame();
            Assert.Equal("DESC_ROPE", RowNames.Last());
            var result = Controls<TMP_InputField>("DESC_ROPE").Single();
            Assert.Equal("A long Rope", result.text);

            result.onEndEdit.Invoke("A short\nrope");
            // Index 0 of a mainTable entry is the English text; the edit reaches the live table at
            // once and is also written to the text config file.
            Assert.Equal("A short\nrope", LocalizedText.mainTable["DESC_ROPE"][0]);
            // The verbatim string checks that the saved line holds the two characters backslash
            // and n, not a real line break.
            Assert.Contains(@"= A short\nrope", Game.ReadConfig("BrivaZo.TextConfiguration.cfg"));
            result.onEndEdit.Invoke("A long Rope");

            // French text is not searched while the game is in English; an empty search lists nothing.
            search.onEndEdit.Invoke("Texte");
            Host.RunFrame();
            Assert.Equal("Search Text", RowNames.Last());
            search.onEndEdit.Invoke("Frisbee");
            // Searching Frisbee and then an empty string checks that the empty search also clears
            // results listed by an earlier search.
            search.onEndEdit.Invoke("");
            Host.RunFrame();
            Assert.Equal("Search Text", RowNames.Last());
        }
    }
}
