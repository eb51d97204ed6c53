using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Host.Tests
{
    // The job of issue 5, through the host's own entry: the game starts from "Scenes/Home", its loading state machine
    // reaches its idle state, and `screen` shows the home screen; a click selects a character, an unlocked one is saved
    // (BattleUnit) and kept over a restart, a locked one shows Unlock/Try and saves nothing.
    // Names are those of the English localization table (P1 Volt, P2 Wraith, P3 Blaze, ... P6 Crimson; P3 costs 280 gems).
    public class HomeScreenTests : GameRun
    {
        const string List = "Home/Canvas/CharacterList/";
        const string Info = "Home/Canvas/HiTech/Info/";

        // one run of the game: the commands, then the end of the input
        string Play(params string[] commands)
        {
            return Run(commands);
        }

        // the lines of the last `screen` of a run
        static List<string> LastScreen(string output)
        {
            List<string> screen = Screens(output).LastOrDefault();
            Assert.True(screen != null, "no screen in:\n" + output);
            // The header reads "== SCENE …", so its second word must be Home.
            Assert.Equal("Home", screen[0].Split(' ')[1]);
            // The header line is left out of the returned lines.
            return screen.Skip(1).ToList();
        }

        // the selected character as the screen shows it: HiTech's name and level, and its list item in its selected state
        static void AssertSelected(List<string> screen, string id, string name)
        {
            Assert.Contains(Info + "TName: " + name, screen);
            Assert.Contains(Info + "TLevel: Lv. 1", screen);
            Assert.Contains(List + "Unit_" + id + "/TNameSelect: Lv. 1", screen);
        }

        [Fact]
        public void FreshStart_ShowsTheHomeScreen()
        {
            // Waiting 5 seconds lets the loading state machine reach idle before the screen is
            // printed.
            List<string> screen = LastScreen(Play("wait 5", "screen"));

            Assert.Contains("Home/Canvas/GemsBar/Gems: 0", screen);
            AssertSelected(screen, "P1", "Volt");
            Assert.Contains(Info + "TReborn: Reborn 0/3", screen);
            // the character list: one pressable item per unit, the others by name
            foreach (string id in new[] { "P1", "P2", "P3", "P4", "P5", "P6" })
            {
                Assert.Contains("[" + List + "Unit_" + id + "/" + id + "]", screen);
            }
            Assert.Contains(List + "Unit_P2/TNameNormal: Wraith", screen);
            Assert.Contains(List + "Unit_P6/TNameNormal: Crimson", screen);
            // the buttons: Play (P1 is unlocked), shop, options, credits; no Unlock
            foreach (string button in new[] { "ButtonNormal/Play", "Shop", "Option", "Credits" })
            {
                Assert.Contains("[Home/Canvas/" + button + "]", screen);
            }
            Assert.DoesNotContain("[Home/Canvas/ButtonLocked/Unlock]", screen);
            // the start selected the saved (first) unit and saved it
            Assert.Equal(0, Saved("BattleUnit", -1));
        }

        [Fact]
        public void ClickOnALockedCharacter_ShowsUnlockAndTry_AndSavesNothing()
        {
            Play("wait 5");
            // The start of the first run writes the save. After that, clicking a locked character
            // must leave the file byte for byte the same.
            byte[] started = File.ReadAllBytes(Path.Combine(Save, "config.db"));

            List<string> screen = LastScreen(Play("wait 5", "click P2", "wait 1", "screen"));

            Assert.Contains(Info + "TName: Wraith", screen);
            Assert.Contains("[Home/Canvas/ButtonLocked/Unlock]", screen);
            Assert.Contains("[Home/Canvas/ButtonLocked/Try]", screen);
            Assert.DoesNotContain("[Home/Canvas/ButtonNormal/Play]", screen);
            Assert.Equal(started, File.ReadAllBytes(Path.Combine(Save, "config.db")));

            // a restart shows the saved selection, not the locked one
            AssertSelected(LastScreen(Play("wait 5", "screen")), "P1", "Volt");
        }

        [Fact]
        public void SelectionOfAnUnlockedCharacter_IsSavedAndKeptOverARestart()
        {
            // 1000 gems minus P3's price of 280 leaves the 720 checked below.
            Store("Gems", 1000);
            // buy P3, then select P1 and P3 again: each selection of an unlocked unit saves it
            string output = Play("wait 5", "click P3", "wait 1", "click Unlock", "wait 1", "click BuyAsk/Yes", "wait 1",
                "click P1", "wait 1", "click P3", "wait 1", "screen");
            List<string> screen = LastScreen(output);

            Assert.Contains("Home/Canvas/GemsBar/Gems: 720", screen);
            AssertSelected(screen, "P3", "Blaze");
            Assert.Contains("[Home/Canvas/ButtonNormal/Play]", screen);
            Assert.DoesNotContain("[Home/Canvas/ButtonLocked/Unlock]", screen);
            // 2 is P3's index, counting P1 as 0.
            Assert.Equal(2, Saved("BattleUnit", -1));
            Assert.Equal(720, Saved("Gems", -1));

            screen = LastScreen(Play("wait 5", "screen"));

            AssertSelected(screen, "P3", "Blaze");
            Assert.Contains("Home/Canvas/GemsBar/Gems: 720", screen);
            Assert.Contains("[Home/Canvas/ButtonNormal/Play]", screen);
            Assert.Contains(List + "Unit_P1/TNameNormal: Volt", screen);
        }

        // the HiTech panel's dots and pots blink in one loop each: each choice of a character starts them afresh
        [Fact]
        public void EachChoiceOfACharacter_StartsTheHiTechBlinksAfresh()
        {
            var blinks = new List<Color[]>();
            // The colors are captured inside Steps, at the moment the host reads each line.
            Run(Steps());
            // Equal colors one frame after each choice show that both loops restarted at the same
            // point.
            Assert.Equal(blinks[0], blinks[1]);

            IEnumerable<string> Steps()
            {
                yield return "wait 5";
                foreach (string unit in new[] { "P2", "P3" })
                {
                    yield return "click " + unit;    // the choice and one frame of the blinks
                    // The object is looked up after each click, so the capture sees the panel as
                    // it is at that frame.
                    var hitech = (Game.UIHitech)UnityEngine.Object.FindObjectOfType(typeof(Game.UIHitech));
                    blinks.Add(hitech.Dots.Concat(hitech.Pots).Select(i => i.color).ToArray());
                    yield return "wait 1";
                }
            }
        }

        // a run to the home screen that then builds there a view of the units that no scene holds, as a scene would, and starts it
        void Build(Action build)
        {
            Run(Steps());

            IEnumerable<string> Steps()
            {
                yield return "wait 5";
                // This runs when the host asks for the line after "wait 5", so it happens on the
                // home screen; "wait 0.1" lets the new objects start.
                build();
                yield return "wait 0.1";
            }
        }

        [Fact]
        public void TheCharacterSelector_HasAnItemForEachUnit()
        {
            Game.CharacterSelector selector = null;
            Build(() =>
            {
                var go = new GameObject("Selector");
                // The object stays inactive while its fields are set; Awake does not run until
                // SetActive(true), so the component starts with everything assigned.
                go.SetActive(false);
                selector = go.AddComponent<Game.CharacterSelector>();
                selector.Grid = new GameObject("Grid").AddComponent<UIGrid>();
                selector.Center = selector.Grid.gameObject.AddComponent<UICenterOnChild>();
                selector.ItemPrefab = new GameObject("Item").AddComponent<Game.CharacterItem>();
                go.SetActive(true);
            });

            // There is one item for each of the six units, P1 to P6.
            Assert.Equal(6, selector.Grid.GetComponentsInChildren<Game.CharacterItem>().Length);
        }

        // the deploy view's models stand in a row from the ground that the cards' screen point shows: the cards in the middle
        // of an overlay canvas (no UI camera), the ground 50 before the model camera
        [Fact]
        public void TheDeployModels_StandOnTheGroundBelowTheCards()
        {
            Build(() =>
            {
                var deploy = new GameObject("Deploy");
                deploy.SetActive(false);
                var models = deploy.AddComponent<UIUnitDeployModels>();
                models.ModelCamera = new GameObject("ModelCamera").AddComponent<Camera>();
                // The camera stands at z −50. The box is centered at z 0.5 with depth 1, so its
                // front face at z 0 lies 50 before the camera.
                models.ModelCamera.transform.position = new Vector3(0, 1000, -50);
                var ground = new GameObject("Ground") { layer = Game.GameDef.GroundLayer }.AddComponent<BoxCollider>();
                ground.transform.position = new Vector3(0, 1000, 0.5f);
                ground.size = new Vector3(1000, 1000, 1);
                models.CardsRect = new GameObject("Cards", typeof(RectTransform)).GetComponent<RectTransform>();
                // With no UI camera, this position is read directly as the screen point.
                models.CardsRect.position = new Vector3(640, 360, 0);
                deploy.SetActive(true);
            });

            List<Vector3> at = UnityEngine.Object.FindObjectsOfType<Game.UnitVisual>().Select(v => v.transform.position).ToList();
            for (int i = 0; i < 6; i++)
            {
                // The six models stand 6 apart from x = −5, at −5, −11, … −35, all at y 990 and z
                // 30.
                Assert.Contains(new Vector3(-5 - 6 * i, 990, 30), at);
            }
        }

        [Fact]
        public void UnknownCommandsAndClicksOnNothing_SaySoAndTheGameGoesOn()
        {
            // The comment and the empty line are skipped silently. Unlock is inactive because P1
            // is unlocked, so that click finds no button.
            string output = Play("# a comment", "", "jump", "wait 5", "click Nothing", "click Unlock", "screen");

            Assert.Contains("unknown command: jump", output);
            Assert.Contains("click: no active button 'Nothing'", output);
            Assert.Contains("click: no active button 'Unlock'", output);
            AssertSelected(LastScreen(output), "P1", "Volt");
        }
    }
}
