/*
 * Drives the home screen's skill detail into the skill tutorial battle and reads back the help it
 * shows. Open clicks through to the battle and waits for its picture; Help condenses the visible
 * pins, picture text and gesture into one string that both tests compare.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Battle.Tests
{
    // Job 4 of issue 11: UISkillDetail's tutorial button opens "Scenes/Battle/Tutorial_Skill", the practice battle with
    // the help of the chosen skill (BattleManager.NeedSkillHelp): its pin highlighted, its picture and its gesture.
    public class SkillTutorialTests : BattleTest
    {
        static TutorialUIManager TUI { get { return TutorialUIManager.Instance; } }

        // the help shown: the highlighted pins, the picture's text, the gesture's animation
        static string Help()
        {
            var pins = BattleUIManager.Instance.UISkillBar.SkillPins;
            // FirstOrDefault yields null when the gesture is hidden or plays none of these four
            // states, and the concatenation below turns that null into nothing.
            string gesture = new[] { "Tap", "Tap2", "Swipe_Right", "Hold" }.FirstOrDefault(g =>
                TUI.Guesture.gameObject.activeSelf && TUI.Guesture.Animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer." + g));
            // Each pin with an active identifier adds its index, so a single highlighted second
            // pin gives "1" and the string reads "1 Slash across an enemy. Swipe_Right".
            return string.Concat(pins.Select((p, i) => p.SkillIdentifier.gameObject.activeSelf ? i.ToString() : "")) + " " +
                TUI.Pics.Info.text + " " + gesture;
        }

        IEnumerable<string> Open()
        {
            yield return "wait 3";
            yield return "click Skill1/Button";
            yield return "wait 1";
            yield return "click Tutorial";
            yield return "wait 1";
            yield return "click Yes";
            // Waiting on the picture as well as SBattle matters, since the help appears only after
            // the battle state starts.
            while (Battle == null || Battle.StateProcess.CurrentState != "SBattle" || !TUI.Pics.gameObject.activeSelf)
            {
                yield return "wait 0.5";
            }
            yield return "screen";
        }

        [Fact]
        public void TheTutorialButton_OpensThePracticeBattle_WithTheSkillsHelp()
        {
            string output = Run(Open());
            Assert.Equal("Tutorial_Skill", SceneManager.GetActiveScene().name);
            Assert.Equal(EBattleMode.Practice, Battle.BattleMode);
            Assert.Equal("1 Slash across an enemy. Swipe_Right", Help());
            Assert.Contains("TutorialUI(Clone)/Pics/Info: Slash across an enemy.", output);
        }

        [Fact]
        public void EachSkillIndex_HasItsOwnPinPictureAndGesture()
        {
            var help = new List<string>();
            // Each is lazy, so its resets run only once Open has reached the battle.
            Run(Open().Concat(Each()));
            Assert.Equal(new[] { "0 Tap an enemy to attack it. Tap", "1 Slash across an enemy. Swipe_Right",
                "2 Swipe on the ground toward the enemy. Swipe_Right", "3 Press and hold the ground. Hold",
                "4 Tap your hero to awake. Tap", "5 Double-tap the ground to dash there. Tap2" }, help);

            IEnumerable<string> Each()
            {
                for (int i = 0; i < 6; i++)
                {
                    // Each index gets a clean slate: picture, gesture and pin highlights cleared,
                    // then SBattle re-entered so the help for the new SkillTutorial index is shown
                    // again.
                    GameManager.Instance.SkillTutorial = i;
                    TUI.Pics.Deactivate();
                    TUI.Guesture.Reset();
                    BattleUIManager.Instance.UISkillBar.SkillPins.ForEach(p => p.SetIdentifier(false));
                    Battle.StateProcess.Reset("SBattle");
                    // The 0.6 s lets the re-entered state show its help before Help reads it.
                    yield return "wait 0.6";
                    help.Add(Help());
                }
            }
        }
    }
}
