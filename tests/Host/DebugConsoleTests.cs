using System;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

namespace Host.Tests
{
    // Job 8 of issue 11, through the host's own entry: key D opens UIDebugConsole (prefab "DebugConsole") on the home
    // screen of a debug build only; its controls set the values of the chosen unit and save them.
    public class DebugConsoleTests : GameRun
    {
        string Play(bool debug, params string[] commands)
        {
            // No scene is given, so the host starts from its default.
            return Run(commands, null, debug);
        }

        [Fact]
        public void TheDebugConsole_SetsGemsInADebugBuild_AndStaysClosedInANormalOne()
        {
            // In a normal build key D opens nothing, so the console's name appears nowhere in the
            // output.
            Assert.DoesNotContain("DebugConsole", Play(false, "wait 3", "key D", "screen"));

            string output = Play(true, "wait 3", "key D", "screen", "type Gem 500", "click SetGem", "click Close", "screen");

            // The last home screen is the one printed after Close; the panel must appear before it
            // and nothing of the console after it.
            int closed = output.LastIndexOf("== Home");
            Assert.Contains("<DebugConsole(Clone)/Panel>", output.Substring(0, closed));
            Assert.Contains("[DebugConsole(Clone)/Panel/SetGem]", output);
            Assert.DoesNotContain("DebugConsole", output.Substring(closed));
            Assert.Equal(500, Saved<int>("Gems"));
            // A separate normal run shows the value read back from the save.
            Assert.Contains("Home/Canvas/GemsBar/Gems: 500", Play(false, "wait 3", "screen"));
        }

        [Fact]
        public void TheChosenUnit_IsSavedUnderItsOwnTag()
        {
            // Unit 2 selects P3, so its values land under the tag "P3"; typing 4 leaves Item4 as
            // the unit's only item.
            Play(true, "wait 3", "key D", "type Unit 2", "type Level 7", "click SetLevel", "type Stage 3", "click SetStage",
                "type Item2 4", "click SetItems");

            UnitData unit = Saved<UnitData>("P3");
            Assert.Equal(7, unit.Level);
            Assert.Equal(3, unit.CurStage);
            Assert.Equal("Item4", unit.ItemMgr.ItemList.Single().PrefId);
        }
    }
}
