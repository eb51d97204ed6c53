using System.Collections.Generic;
using Game;
using UnityEngine;
using Xunit;

namespace Battle.Tests
{
    // Job 2 of issue 11: a fresh save's stage 0 opens the dash tutorial ("TutorialUI"), stage 1 the awake tutorial; each
    // unlocks its skill, lets the waves come when done and saves its flag.
    public class InStageTutorialTests : BattleTest
    {
        /// <summary>
        /// The false passed to the base is also passed by TutorialBattleTests.
        /// </summary>
        public InStageTutorialTests() : base(false) { }

        static TutorialUIManager TUI { get { return TutorialUIManager.Instance; } }

        // from the home screen into the stage; taps through the info and the picture, then does the gesture shown
        IEnumerable<string> Tutorial(int stage, string state, System.Func<string[]> gesture)
        {
            yield return "wait 2";
            // CurStage is set before LoadBattle, so the player data already names the stage that
            // is being loaded.
            GameManager.Instance.PlayerData.Player.CurStage = stage;
            GameManager.Instance.LoadBattle(stage);
            // TUI is null until the stage has loaded, so it is checked before its state is read.
            // This wait has no cap.
            while (TUI == null || TUI.CurrentState != state)
            {
                yield return "wait 0.5";
            }
            // At most 40 rounds of about 1.2 s each. The loop ends once the tutorial leaves the
            // state, so a stuck tutorial fails the assertions instead of hanging.
            for (int i = 0; i < 40 && TUI.CurrentState == state; i++)
            {
                yield return "screen";
                // While the gesture hint is hidden, info and picture screens are dismissed with a
                // tap at (300, 300). The gesture is built only once the hint shows, so it uses the
                // player's position at that moment.
                foreach (string line in TUI.Guesture.gameObject.activeSelf ? gesture() : new[] { "tap 300 300" })
                {
                    yield return line;
                }
                yield return "wait 1.2";
            }
            yield return "wait 3";
        }

        [Fact]
        public void TheDashAndAwakeTutorials_UnlockTheirSkills_AndSaveTheirFlags()
        {
            string output = Run(Tutorial(0, "SDashTutorial", () =>
            {
                // A point 12 units to the player's right, in screen pixels. Two taps at the same
                // point make the double-tap.
                Vector3 p = Camera.main.WorldToScreenPoint(Player.transform.position + Vector3.right * 12);
                return new[] { Command("tap", p.x, p.y), Command("tap", p.x, p.y) };
            }));
            Assert.Contains("GameManager/CommonUI/Info/Text: New skill unlocked: Dash!", output);
            Assert.Contains("TutorialUI(Clone)/Pics/Info: Double-tap the ground to dash there.", output);
            Assert.False(Player.Data.SkillMgr.GetSkillData("Skill5", false).Locked);
            Assert.Equal("SBattle", Battle.StateProcess.CurrentState);
            Assert.True(Saved<bool>("TutorialDashFinished"));

            // The same player plays stage 1 next, so the dash skill from stage 0 stays unlocked.
            output = Run(Tutorial(1, "SAwakeTutorial", () => new[] { Tap(Player) }));
            Assert.Contains("TutorialUI(Clone)/Pics/Info: Tap your hero to awake.", output);
            Assert.False(Player.Data.SkillMgr.GetSkillData("Skill37", false).Locked);
            Assert.True(Saved<bool>("TutorialAwakeFinished"));
        }
    }
}
