/*
 * Tests how the plug-in turns a coloured checkpoint flag into the target flag and scores frisbees
 * thrown at it. ColourNewFlag builds a flag and calls the game's SetColor. Throw builds an item
 * with a throw distance and marks the local character as its thrower, and each test then calls
 * OnCollisionEnter to land it. The tests that score throws join their own room. Dispose destroys
 * every item TargetFlag tracks and its current flag, then the base class leaves any room and runs
 * a frame, and in that frame the destroys take effect.
 */
using Peak;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace BrivaZo.Tests
{
    public class FlagTests : PluginTest
    {
        /// <summary>
        /// A checkpoint flag at x that the game colours red.
        /// </summary>
        internal static GameObject ColourNewFlag(float x = 0)
        {
            var flag = new GameObject("Checkpoint Flag", typeof(CheckpointFlag), typeof(MeshRenderer));
            flag.transform.position = new Vector3(x, 0, 0);
            var checkpoint = flag.GetComponent<CheckpointFlag>();
            checkpoint.flagRenderer = flag.GetComponent<MeshRenderer>();
            // flagRenderer is set first because the first test reads the flag's colour back from
            // this renderer's property block.
            checkpoint.SetColor(new Color(1, 0, 0));
            return flag;
        }

        /// <summary>
        /// An item that the thrower threw, now at x.
        /// </summary>
        private static Frisbee Throw(string name, float throwDistance, float x)
        {
            var frisbee = new GameObject(name, typeof(Item), typeof(Frisbee)).GetComponent<Frisbee>();
            frisbee.transform.position = new Vector3(x, 0, 0);
            frisbee.throwDistance = throwDistance;
            // Records the local character, whose owner is PhotonNetwork.LocalPlayer, as the
            // thrower, so the tests read scores under that player.
            frisbee.item.RPC_SetThrownData(Game.Local);
            return frisbee;
        }

        public override void Dispose()
        {
            // Destroy returns at once on null, so this still works when no flag is current; the
            // destroys take effect in the frame that base.Dispose runs.
            TargetFlag.TrackedFrisbees.ForEach(item => Object.Destroy(item.gameObject));
            Object.Destroy(TargetFlag.CurrentFlag);
            base.Dispose();
        }

        [Fact]
        public void ColouredFlagBecomesTheWhiteTargetAndANewFlagReplacesIt()
        {
            var first = ColourNewFlag();
            var block = new MaterialPropertyBlock();
            first.GetComponent<MeshRenderer>().GetPropertyBlock(block);
            // The flag was coloured red, yet its block holds white, so the plug-in has replaced
            // the game's colour.
            Assert.Equal(Color.white, block.GetColor(CheckpointFlag.FlagColorPropertyId));
            // This uses == rather than Assert.Null because the destroyed component stays in the
            // list until the frame ends, so GetComponent still returns it, and only Unity's
            // operator makes it equal to null.
            Assert.True(first.GetComponent<CheckpointFlag>() == null);
            Assert.Same(first, TargetFlag.CurrentFlag);
            Assert.Equal(3, first.transform.localScale.x);
            Host.RunFrame();
            var column = GameObject.Find("VFX_InfiniteStamSphere_TargetFlag");
            // The stamina sphere in Game is 13 on every axis, so 30 by 1000 by 30 shows that the
            // copy is reshaped into a tall column.
            Assert.Equal(new[] { 30f, 1000f, 30f }, new[] { column.transform.localScale.x, column.transform.localScale.y, column.transform.localScale.z });
            Assert.Equal(new Color(0.2941f, 1f, 0, 0.86f), column.GetComponent<MeshRenderer>().material.color);

            LocalServer.JoinRoom("Flag Room");
            // The throw distance is 20 and the item lands 3 m from the flag at x 0, giving a score
            // of 20.
            Throw("Frisbee", 20, 3).OnCollisionEnter();
            Assert.Equal(20, TargetFlag.GetFrisbeeScore(PhotonNetwork.LocalPlayer));
            // The second coloured flag at x 40 takes over: after the frame the first flag is gone,
            // the score is cleared and the column stands at 40.
            var second = ColourNewFlag(40);
            Host.RunFrame();
            Assert.True(first == null);
            Assert.Same(second, TargetFlag.CurrentFlag);
            Assert.Null(TargetFlag.GetFrisbeeScore(PhotonNetwork.LocalPlayer));
            Assert.Equal(40, GameObject.Find("VFX_InfiniteStamSphere_TargetFlag").transform.position.x);
        }

        [Fact]
        public void HostPromptListsTrackedFrisbeesAndTheMessageKeyHidesIt()
        {
            LocalServer.JoinRoom("Prompt Room");
            ColourNewFlag();
            // This item is at x 12 and the flag at 0, hence 12 meters in the prompt; the Rope
            // thrown at 5 is not listed.
            var frisbee = Throw("Frisbee(Clone)", 0, 12);
            Throw("Rope", 0, 5);
            Host.RunFrame();
            var gui = GUIManager.instance;
            Assert.Equal("Local Player's frisbee: 12 meters<br>", gui.interactNameText.text);

            Object.Destroy(frisbee.gameObject);
            Host.RunFrame();
            Assert.Equal("", gui.interactNameText.text);
            // Game.Press presses and runs one frame, so each F7 press toggles the prompt once:
            // hidden, then shown again.
            Game.Press("<Keyboard>/f7");
            Assert.False(gui.interactName.activeSelf);
            Game.Press("<Keyboard>/f7");
            Assert.True(gui.interactName.activeSelf);
        }

        [Fact]
        public void FrisbeeLandingInsideTheRadiusKeepsTheThrowersLongestThrow()
        {
            LocalServer.JoinRoom("Frisbee Room");
            ColourNewFlag();
            string Land(string name, float throwDistance, float x)
            {
                Throw(name, throwDistance, x).OnCollisionEnter();
                return $"{TargetFlag.GetFrisbeeScore(PhotonNetwork.LocalPlayer)} at {TargetFlag.GetFrisbeeToPoleDistance(PhotonNetwork.LocalPlayer)}";
            }

            Assert.Equal("30 at 4", Land("Frisbee", 30, 4));
            // The first best throw is also written to the score history file in the config folder.
            Assert.Contains("Player 1 Farthest Frisbee = 30", Game.ReadConfig("BrivaZo.ScoreHistory.cfg"));
            // A shorter throw, 29, keeps the best at 30 even though it landed nearer, at 1.
            Assert.Equal("30 at 4", Land("Frisbee", 29, 1));
            // An equal throw that lands farther out, 6 against 4, changes nothing; the next one,
            // at 2, replaces the distance because it is nearer.
            Assert.Equal("30 at 4", Land("Frisbee", 30, 6));
            Assert.Equal("30 at 2", Land("Frisbee", 30, 2));
            // 60 at 16 is ignored while 35 at 15 counts, so the accepted landing distance reaches
            // 15 but not 16.
            Assert.Equal("30 at 2", Land("Frisbee", 60, 16));
            Assert.Equal("35 at 15", Land("Frisbee", 35, 15));
            // The Rope differs from the frisbees only in its name, and it is not scored, even at
            // the pole with 90.
            Assert.Equal("35 at 15", Land("Rope", 90, 0));
        }
    }
}
