using System.Collections.Generic;
using Game;
using Xunit;

namespace Host.Tests.Menu
{
    // The job of issue 8: Play on the home screen leads to the level menu of the saved stage (the loading overlay gone,
    // the stage icons walked to, gems and EXP shown); the units panel levels the hero up with the EXP the save gives,
    // and the new level is saved and kept over a restart.
    public class MenuJobTests : MenuFixture
    {
        [Fact]
        public void Play_ShowsTheStageMap_ALevelUpSpendsTheSavedExp_AndIsKept()
        {
            // The save holds 1000 EXP before the game starts, so the menu reads it from there.
            Store("Exp", 1000);

            List<List<string>> screens = Play("wait 3", "click Play", "wait 12", "screen", "click Units", "click StatusPanel/Upgrade", "screen");

            List<string> menu = screens[0];
            // A screen's first line is its "==" header, and its second word is the scene name.
            Assert.Equal("City", menu[0].Split(' ')[1]);
            Assert.DoesNotContain(menu, l => l.StartsWith("GameManager/LoadingManager"));
            // stage 0 of the four City stages, its icon and the next one's
            Assert.Contains(UI + "Stage/Progress: 0/3", menu);
            Assert.Contains(UI + "Stage/Icons/Icon(Clone)/Level: 0", menu);
            Assert.Contains(UI + "Stage/Icons/Icon(Clone)/Level: 1", menu);
            Assert.Contains(UI + "Gems: 0", menu);
            Assert.Contains(UI + "Exp: 1000", menu);
            foreach (string button in new[] { "Start", "Home", "Option", "Battery", "EXP2X", "Menu/Units", "Menu/Artifacts", "Menu/Challenge", "Menu/Shop", "Menu/PlayList" })
            {
                Assert.Contains("[" + UI + button + "]", menu);
            }
            // the level up: 140 EXP for level 2
            Assert.Contains(UI + "UnitPanel/StatusPanel/Level: 2", screens[1]);
            // 1000 - 140 = 860.
            Assert.Contains(UI + "Exp: 860", screens[1]);
            Assert.Equal(2, Saved<UnitData>("P1").Level);
            Assert.Equal(860, Saved<int>("Exp"));

            // This is a new run on the same save, so level 2 and 860 EXP can only come from what
            // the first run saved.
            List<string> again = Play("wait 3", "click Play", "wait 12", "click Units", "screen")[0];

            Assert.Contains(UI + "UnitPanel/StatusPanel/Level: 2", again);
            Assert.Contains(UI + "Exp: 860", again);
        }
    }
}
