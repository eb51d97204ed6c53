/*
 * Plays the menu's panels through their buttons to check their rules. These cover refused
 * purchases, the artifact limit, sell-back, the stage map, reborn, the challenge gate, the
 * cleared-stage list and the language switch. Each nested group derives from MenuFixture, so a
 * test calls Menu with a PlayerData setup and a list of steps. It gets back, in order, the screens
 * its screen commands printed. Play fails on any unmatched click, so every click in a step list
 * must hit an active button, and Saved reads the save once the run is over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Xunit;

namespace Host.Tests.Menu
{
    // The rules the menu's panels rest on, played through their buttons.
    public class MenuRuleTests
    {
        /// <summary>
        /// Prefix of the text line of the shared info popup, where each refusal's message shows.
        /// </summary>
        const string Info = "GameManager/CommonUI/Info/Text: ";

        public class Spending : MenuFixture
        {
            // 100 EXP and 10 gems: short of every price (level 2: 140 EXP, a skill: 1500 EXP, a rare artifact: 100 gems,
            // a normal one: 1500 EXP, the EXP pack: 150 gems, EXP x2: 15 gems); nothing is bought, nothing spent
            [Fact]
            public void EachPurchase_IsRefusedWhenShort()
            {
                // Screens in order: s[0] the units panel after both upgrades, s[1] the rare buy,
                // s[2] the normal buy, s[3] the shop's EXP pack, s[4] EXP x2. CloseInfo after each
                // popup clears it before the next click.
                List<List<string>> s = Menu(d => { d.Exp = 100; d.Gems = 10; },
                    "click Units", "click StatusPanel/Upgrade", "click Skill0/Upgrade", "screen",
                    "click Artifacts", "click BuyRare", "click BuyAsk/Yes", "screen", CloseInfo,
                    "click BuyNormal", "click BuyAsk/Yes", "screen", CloseInfo,
                    "click Shop", "click ShopItemRow_Exp(Clone)/Buy", "screen", CloseInfo,
                    "click EXP2X", "click BuyAsk/Yes", "screen");

                Assert.Contains(UI + "UnitPanel/StatusPanel/Level: 1", s[0]);
                // Skill0 stays at level 0 of 3: the 1500 EXP skill upgrade was refused as well as
                // the level up.
                Assert.Contains(UI + "UnitPanel/SkillPanel/Skill0/TLevel: 0/3", s[0]);
                Assert.Contains(Info + "Not enough gems.", s[1]);
                Assert.Contains(Info + "Not enough EXP.", s[2]);
                Assert.Contains(UI + "ArtifactsPanel/Count: 0/3", s[2]);
                Assert.Contains(Info + "Not enough gems.", s[3]);
                // The shop's EXP pack is bought straight from its row, so its refusal comes
                // without a BuyAsk confirmation on screen.
                Assert.DoesNotContain(s[3], l => l.StartsWith("GameManager/CommonUI/BuyAsk"));
                Assert.Contains(Info + "Not enough gems.", s[4]);
                // The EXP x2 price still reads 15 after the refusal.
                Assert.Contains(UI + "EXP2X/Buy/Price: 15", s[4]);
                // Every screen shows the same 100 EXP and 10 gems, so no refused purchase took
                // anything.
                foreach (List<string> screen in s)
                {
                    Assert.Contains(UI + "Exp: 100", screen);
                    Assert.Contains(UI + "Gems: 10", screen);
                }
            }
        }

        public class Artifacts : MenuFixture
        {
            [Fact]
            public void AThirdArtifactIsBought_AFourthIsRefused()
            {
                // Two artifacts are carried before the purchase. One rare buy at 100 gems makes
                // 3/3 and leaves 300 - 100 = 200 gems. The second BuyRare is refused before any
                // confirmation.
                List<List<string>> s = Menu(d => { d.Gems = 300; d.Player.ItemMgr.AddItem("Item1"); d.Player.ItemMgr.AddItem("Item13"); },
                    "click Artifacts", "click BuyRare", "click BuyAsk/Yes", "wait 1", "screen", CloseInfo, "click BuyRare", "screen");

                Assert.Contains(UI + "ArtifactsPanel/Count: 3/3", s[0]);
                Assert.Contains(UI + "Gems: 200", s[0]);
                Assert.Contains(Info + "You cannot carry more artifacts.", s[1]);
                Assert.DoesNotContain(s[1], l => l.StartsWith("GameManager/CommonUI/BuyAsk"));
                Assert.Contains(UI + "Gems: 200", s[1]);
                // The save holds the three artifacts, not a fourth.
                Assert.Equal(3, Saved<UnitData>("P1").ItemMgr.ItemList.Count);
            }

            // a second artifact's popup, as the first, stays up through a tap in its first second
            [Fact]
            public void TheSecondArtifactsPopup_StaysUpForASecond()
            {
                // s[0] is taken after CloseInfo has closed the first popup. s[1] is taken after a
                // tap made at once on the second popup, which must still be up.
                List<List<string>> s = Menu(d => d.Gems = 300, "click Artifacts", "click BuyRare", "click BuyAsk/Yes", CloseInfo, "screen",
                    "click BuyRare", "click BuyAsk/Yes", "tap 5 5", "screen");

                Assert.DoesNotContain(s[0], l => l.StartsWith(UI + "ItemPopup/NoAnim/Title: "));
                Assert.Contains(s[1], l => l.StartsWith(UI + "ItemPopup/NoAnim/Title: "));
            }

            // half of the price and of the upgrades paid: a normal artifact at level 0 (1500 EXP) -> 750 EXP,
            // a rare one at level 2 (100 + 50 + 100 gems) -> 125 gems
            [Fact]
            public void Selling_GivesBackHalfOfWhatWasPaid()
            {
                // Item13 shows as the first row: 1500 EXP paid, 750 back. Item1 at level 2 paid
                // 100 + 50 + 100 = 250 gems, so 125 come back. After the first sale Item1 is the
                // only row left for the second Info click.
                List<List<string>> s = Menu(d =>
                    {
                        d.Player.ItemMgr.AddItem("Item13");
                        d.Player.ItemMgr.AddItem("Item1");
                        d.Player.ItemMgr.GetItem("Item1").Level = 2;
                    },
                    "click Artifacts", "click Row(Clone)/Info", "screen", "click Sell", "click Ask/Yes", "wait 1",
                    "click Row(Clone)/Info", "screen", "click Sell", "click Ask/Yes", "wait 1", "screen");

                Assert.Contains(UI + "ArtifactsPanel/DetailPanel/Sell/SellPrize: 750", s[0]);
                // No line of the detail panel keeps a raw '<#' tag.
                Assert.DoesNotContain(s[0], l => l.Contains("<#"));
                Assert.Contains(UI + "ArtifactsPanel/DetailPanel/Sell/SellPrize: 125", s[1]);
                // After both sales the refunds, 750 EXP and 125 gems, are what the player holds,
                // and no artifact is left either on screen or in the save.
                Assert.Contains(UI + "Exp: 750", s[2]);
                Assert.Contains(UI + "Gems: 125", s[2]);
                Assert.Contains(UI + "ArtifactsPanel/Count: 0/3", s[2]);
                Assert.Empty(Saved<UnitData>("P1").ItemMgr.ItemList);
            }
        }

        public class StageMap : MenuFixture
        {
            // the icons walk on a stage at each MoveNext (the menu's own, then one more): the next stage's icon comes in
            // grey at its right
            [Fact]
            public void EachStep_BringsInTheNextStage_Grey()
            {
                // read records the alpha of the right icon's level label, once before the extra
                // MoveNext and once a second after it.
                var right = new List<float>();
                Action read = () => right.Add(MenuUIManager.Instance.LevelIconC.Right.Level.color.a);
                List<string> s = Menu(d => { }, read, (Action)(() => MenuUIManager.Instance.LevelIconC.MoveNext()), "wait 1", read, "screen")[0];

                // Both reads give 0.7 to three decimals, so the incoming right icon is grey each
                // time.
                Assert.All(right, a => Assert.Equal(0.7f, a, 3));
                // The menu's own step brought in stage 1; the extra MoveNext brings in stage 2.
                Assert.Contains(UI + "Stage/Icons/Icon(Clone)/Level: 2", s);
            }
        }

        public class Reborn : MenuFixture
        {
            /// <summary>
            /// Level 59 with no reborn is below the level bar; level 60 with 3 reborns has used
            /// them all.
            /// </summary>
            [Theory]
            [InlineData(59, 0)]
            [InlineData(60, 3)]
            public void BelowLevel60_OrRebornThrice_IsRefused(int level, int reborn)
            {
                List<string> s = Menu(d => { d.Player.Level = level; d.Player.Reborn = reborn; },
                    "click Units", "click Reborn/Upgrade", "wait 1", "screen")[0];

                // A refusal opens no Ask confirmation and leaves the level as set.
                Assert.DoesNotContain(s, l => l.StartsWith("GameManager/CommonUI/Ask/"));
                Assert.Contains(UI + "UnitPanel/StatusPanel/Level: " + level, s);
            }

            [Fact]
            public void AtLevel60_TheHeroIsRebornAtLevel1_OnStage0_WithItsSkillsReset()
            {
                // Stage 3, level 60 and Skill0 at level 2 before the reborn. After Yes, wait 15
                // lets the game come back to the menu, where the hero starts City's stage 0 again.
                List<string> s = Menu(d => { d.Player.CurStage = 3; d.Player.Level = 60; d.Player.SkillMgr.SkillList[0].Level = 2; },
                    "click Units", "click Reborn/Upgrade", "click Ask/Yes", "wait 15", "click Units", "screen")[0];

                Assert.Equal("City", s[0].Split(' ')[1]);
                Assert.Contains(UI + "Stage/Progress: 0/3", s);
                Assert.Contains(UI + "UnitPanel/StatusPanel/Level: 1", s);
                Assert.Contains(UI + "UnitPanel/StatusPanel/Reborn: 1/3", s);
                Assert.Contains(UI + "UnitPanel/SkillPanel/Skill0/TLevel: 0/3", s);
                UnitData saved = Saved<UnitData>("P1");
                // Reborn, level, stage and Skill0 level of the saved unit are compared in one
                // array: 1, 1, 0, 0.
                Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { saved.Reborn, saved.Level, saved.CurStage, saved.SkillMgr.SkillList[0].Level });
            }
        }

        public class Challenge : MenuFixture
        {
            // the cards and the reward of the first challenge team (P2, P3, P1 in GameManager's ChallengeData)
            [Fact]
            public void FromStage6_GoLoadsTheChallenge()
            {
                // Stage 7 is past the stage-6 gate. The action reads the three enemy cards'
                // texture names off the panel before Go is clicked.
                List<string> s = Menu(d => d.Player.CurStage = 7, "click Challenge", "wait 1", "screen", (Action)(() =>
                    {
                        var panel = (UIChallengePanel)UnityEngine.Object.FindObjectOfType(typeof(UIChallengePanel));
                        Assert.Equal(new[] { "P2", "P3", "P1" }, new[] { panel.Enemy1, panel.Enemy2, panel.Enemy3 }.Select(c => c.Image.texture.name));
                    }),
                    "click ChallengePanel/Go", "wait 3", SceneIs("Scenes/Battle/Challenge"))[0];

                // The first team's reward shows 30 on the panel.
                Assert.Contains(UI + "ChallengePanel/Rewards/Num: 30", s);
            }

            [Theory]
            [InlineData(5, false)]
            [InlineData(7, true)]
            public void BeforeStage6_OrInItsCoolDown_GoDoesNothing(int stage, bool played)
            {
                // Stage 5 is short of the gate. Stage 7 passes it, but ResetChallengeTime starts
                // the two-hour cool-down first. Either way Go loads nothing and the Desert menu
                // stays.
                List<string> s = Menu(d => { d.Player.CurStage = stage; if (played) d.ResetChallengeTime(); },
                    "click Challenge", "click ChallengePanel/Go", "wait 3", "screen")[0];

                Assert.Equal("Desert", s[0].Split(' ')[1]);
                Assert.Contains("[" + UI + "ChallengePanel/Go]", s);
                // Only the cool-down case shows TimeLeft, reading 01 : 59 because the run takes
                // only seconds out of the two hours.
                Assert.Equal(played, s.Any(l => l.StartsWith(UI + "ChallengePanel/TimeLeft: 01 : 59")));
            }
        }

        public class PlayList : MenuFixture
        {
            static List<string> Stages(List<string> screen)
            {
                // The stage number of each row, taken as the last word of its Stage line, in
                // screen order.
                return screen.Where(l => l.StartsWith(UI + "PlayListPanel/Grid/Row(Clone)/Stage: ")).Select(l => l.Split(' ').Last()).ToList();
            }

            // twelve stages cleared (all done: the Final menu, whose Start opens the list): newest first, ten a page
            [Fact]
            public void TenClearedStagesAPage_NewestFirst()
            {
                // CurStage 12 means stages 0 to 11 are cleared. Page 1 holds 11 down to 2
                // (Range(2, 10) reversed) and page 2 holds 1 and 0. A Right on the last page keeps
                // that page, and Left goes back to page 1.
                List<List<string>> s = Menu(d => d.Player.CurStage = 12,
                    "click Start", "screen", "click Right", "screen", "click Right", "screen", "click Left", "screen");

                Assert.Equal("Final", s[0][0].Split(' ')[1]);
                Assert.Contains(UI + "PlayListPanel/Page: 1/2", s[0]);
                Assert.Equal(Enumerable.Range(2, 10).Reverse().Select(i => i.ToString()), Stages(s[0]));
                Assert.Contains(UI + "PlayListPanel/Page: 2/2", s[1]);
                Assert.Equal(new[] { "1", "0" }, Stages(s[1]));
                Assert.Equal(Stages(s[1]), Stages(s[2]));
                Assert.Equal(Stages(s[0]), Stages(s[3]));
            }

            [Fact]
            public void NoStageCleared_NoRow()
            {
                List<string> s = Menu(d => { }, "click PlayList", "screen")[0];

                // With no cleared stage the pager reads 0/0.
                Assert.Contains(UI + "PlayListPanel/Page: 0/0", s);
                Assert.Empty(Stages(s));
            }

            // the newest row: stage 7 loads its battle, the fifth row stage 3; stage 10 needs a partner: the select list first
            [Fact]
            public void ARow_PlaysItsStage_OneWithAPartner_AfterTheSelectList()
            {
                // CurStage 8 clears 0 to 7, so the first row is stage 7, a Desert battle. Play#5
                // takes the fifth row of 7, 6, 5, 4, 3, which is stage 3, in City.
                Menu(d => { d.Player.CurStage = 8; d.TutorialPartnerFinished = true; },
                    "click PlayList", "click Row(Clone)/Play", "wait 3", SceneIs("Scenes/Battle/Desert"));
                Menu(d => d.Player.CurStage = 8, "click PlayList", "click Row(Clone)/Play#5", "wait 3", SceneIs("Scenes/Battle/City"));

                // CurStage 11 puts the newest row at stage 10 in the Final menu. Its Play opens
                // the partner select list instead of a battle, so the scene stays Final.
                List<string> s = Menu(d => d.Player.CurStage = 11, "click Start", "click Row(Clone)/Play", "screen")[0];

                Assert.Contains(UI + "ContactsPanel/Title: Select", s);
                Assert.Equal("Final", s[0].Split(' ')[1]);
            }
        }

        public class Options : MenuFixture
        {
            // Japanese chosen in the menu's options: the menu reloads with its own labels in Japanese
            [Fact]
            public void Japanese_ReloadsTheMenuInJapanese()
            {
                // wait 10 gives the menu time to reload before its labels are read.
                List<string> s = Menu(d => { }, "click Option", "click Language", "click Japanese", "wait 10", "screen")[0];
                Assert.Contains(UI + "Start/Label: スタート", s);
                Assert.Contains(UI + "Menu/Units/Label: ユニット", s);
            }
        }
    }
}
