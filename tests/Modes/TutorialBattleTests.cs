/*
 * Plays the tutorial battle by reading the tutorial manager's state each step and answering with
 * the input that state asks for. Play loops observe, record, act and wait, logging each new state
 * with its pin pattern to _steps, which the tests check alongside screen output, saved flags and
 * scenes. Some tests hand Play a stop condition and then append their own commands or a local
 * iterator that forces states directly.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Battle.Tests
{
    // Job 1 of issue 11 through the host: "Scenes/Battle/Tutorial" opened with --scene plays TutorialUIManager's chain as
    // a player follows it (the taps, slashes and holds each step asks for), unlocking the skill bar's pins step by step,
    // until the boss wins, the cut scene runs, TutorialBattleFinished is saved and "Scenes/Logo_Connect" opens.
    public class TutorialBattleTests : BattleTest
    {
        public TutorialBattleTests() : base(false) { }

        static TutorialUIManager TUI { get { return TutorialUIManager.Instance; } }
        /// <summary>
        /// Each entry is "state:pins", one character per skill bar pin: "-" hidden, "*"
        /// highlighted, "o" shown but plain.
        /// </summary>
        readonly List<string> _steps = new List<string>();

        /// <summary>
        /// Turns a world point into a screen command; an extra argument such as " 1.5" can be
        /// appended to the result.
        /// </summary>
        static string At(Vector3 world, string command = "tap")
        {
            Vector3 p = Camera.main.WorldToScreenPoint(world);
            return Command(command, p.x, p.y);
        }

        /// <summary>
        /// Only live, active units named "unit_" count; null when none remain, which the step
        /// actions treat as waiting.
        /// </summary>
        static UnitController Nearest()
        {
            return Battle.Party2.Where(u => !u.IsDead && u.gameObject.activeSelf && u.name.StartsWith("unit_"))
                .OrderBy(u => (u.transform.position - Player.transform.position).sqrMagnitude).FirstOrDefault();
        }

        static string Slash(Vector3 from, Vector3 to)
        {
            Vector3 a = Camera.main.WorldToScreenPoint(from), b = Camera.main.WorldToScreenPoint(to);
            return Command("slash", a.x, a.y, b.x, b.y);
        }

        // what a player does at each step
        static string Act(string state)
        {
            // Dialogs come first: the ask box, then the Next confirm, then tapping the hero to
            // advance unfinished info text or an open picture; only after these does the state's
            // gesture run.
            if (CommonUIManager.Instance.AskC.gameObject.activeSelf) return "click Yes";
            if (TUI.Confirm.gameObject.activeSelf) return "click Next";
            if (!CommonUIManager.Instance.InfoFinished() || TUI.Pics.gameObject.activeSelf) return Tap(Player);
            UnitController e = Nearest();
            // With no enemy the hero aims to the right, so the ground steps still have a
            // direction.
            Vector3 p = Player.transform.position, toward = e != null ? (e.transform.position - p).normalized : Vector3.right;
            switch (state)
            {
                // The move step uses its first target while it is shown and the second one after.
                case "SMoveTutorial": return At((TUI.MoveTarget.gameObject.activeSelf ? TUI.MoveTarget : TUI.MoveTarget2).transform.position);
                case "SAutoActionTutorial": return e != null ? "click AutoButton" : "wait 0.3";
                case "SAttackTutorial": case "SKillEnemy2": return e != null ? Tap(e) : "wait 0.3";
                case "SSlashTutorial": case "SKillEnemy1":
                    if (e == null) return "wait 0.3";
                    Vector3 s = OnScreen(e);
                    // A horizontal slash from 300 px left to 500 px right of the enemy's screen
                    // point.
                    return Command("slash", s.x - 300, s.y, s.x + 500, s.y);
                case "STapGroundTutorial": return Slash(Player.Visual.CenterSlot.position, p + toward * 14);
                // "hold" 8 units toward the enemy, held for 1.5 s.
                case "SHoldTutorial": return At(p + toward * 8, "hold") + " 1.5";
                // Heads 20 units toward the guide's third target rather than tapping the target
                // itself.
                case "SGuide": return At(p + (TUI.MoveTarget3.transform.position - p).normalized * 20);
                case "STraining": return "click Skip";
            }
            return "wait 1";
        }

        // plays the tutorial until "until" holds
        IEnumerable<string> Play(System.Func<bool> until)
        {
            yield return "wait 3";
            // At most 300 steps of about 0.4 s plus the action, whether or not until holds.
            for (int i = 0; i < 300 && !until(); i++)
            {
                // With the hero's first four pins shown and the second highlighted this reads
                // "SSlashTutorial:o*oo--".
                string step = TUI.CurrentState + ":" + string.Concat(BattleUIManager.Instance.UISkillBar.SkillPins.Select(pin => !pin.gameObject.activeSelf ? "-" : pin.SkillIdentifier.gameObject.activeSelf ? "*" : "o"));
                // A step is logged and captured when it changes, and on every pass while a picture
                // is open, so consecutive pictures are all captured.
                if (_steps.Count == 0 || _steps[_steps.Count - 1] != step || TUI.Pics.gameObject.activeSelf)
                {
                    _steps.Add(step);
                    yield return "screen";
                }
                yield return Act(TUI.CurrentState);
                yield return "wait 0.4";
            }
            yield return "wait 3";
            yield return "screen";
        }

        [Fact]
        public void TheTutorialBattle_RunsItsChainToTheCutScene_SavesItsFlag_AndOpensLogoConnect()
        {
            string output = Run(Play(() => SceneManager.GetActiveScene().name == "Logo_Connect"), "Scenes/Battle/Tutorial");
            // the chain in order, the pins unlocked at its start and highlighted in turn
            string[] expected = { "SIntro:------", "SMoveTutorial:------", "SAutoActionTutorial:oooo--", "SSummonEnemy:oooo--",
                "SAttackTutorial:*ooo--", "SSlashTutorial:o*oo--", "SKillEnemy1:oooo--", "STapGroundTutorial:oo*o--",
                "SHoldTutorial:ooo*--", "SKillEnemy2:oooo--", "SGuide:oooo--", "SBossBattle:oooo--", "SCutScene:oooo--" };
            // Intersect keeps expected's order and drops what never appeared, so this checks that
            // every listed step was reached.
            Assert.Equal(expected, expected.Intersect(_steps));
            Assert.Contains("TutorialUI(Clone)/Pics/Info: Tap the ground to move there.", output);
            Assert.Contains("GameManager/CommonUI/Ask/Text: Learn the attacks too?", output);
            Assert.True(Saved<bool>("TutorialBattleFinished"));
            // Only output after the last Logo_Connect header is searched, so the Play button must
            // be on that scene's screen.
            Assert.Contains("[Home/Canvas/ButtonNormal/Play]", output.Substring(output.LastIndexOf("== Logo_Connect")));
        }

        [Fact]
        public void Skip_JumpsToTheGuide_AndTakesTheTrainingEnemyAway()
        {
            // Play stops at the attack step once Skip is visible; the appended Skip and screen
            // capture the result.
            string output = Run(Play(() => TUI.CurrentState == "SAttackTutorial" && TUI.SkipButton.activeSelf).Append("click Skip").Append("wait 1")
                .Append("screen"), "Scenes/Battle/Tutorial");
            Assert.Equal("SGuide", TUI.CurrentState);
            Assert.Equal(new[] { "CE9(Clone)" }, Battle.Party2.Select(u => u.name));
            Assert.False(TUI.Pics.gameObject.activeSelf);
            // The final screen dump must list no E1 unit.
            Assert.DoesNotContain(Screens(output).Last(), l => l.StartsWith("unit E1 "));
        }

        // a replay answered No: the endless training, whose Skip leads through the guide and the boss to the end
        [Fact]
        public void AReplayAnsweredNo_TrainsUntilSkip_ThenEndsInLogoConnect()
        {
            // A saved finished flag makes the tutorial ask to replay.
            Store("TutorialBattleFinished", true);
            // The first Play stops at the ask box and answers No; the second continues in the same
            // test, so _steps collects both.
            Run(Play(() => CommonUIManager.Instance.AskC.gameObject.activeSelf).Append("click No")
                .Concat(Play(() => SceneManager.GetActiveScene().name == "Logo_Connect")), "Scenes/Battle/Tutorial");
            Assert.Contains(_steps, s => s.StartsWith("STraining"));
            Assert.Equal("Logo_Connect", SceneManager.GetActiveScene().name);
        }

        // the attack step's second picture (the cool-down) is closed before its Next comes up
        [Fact]
        public void TheAttackStepsSecondPicture_ComesBeforeItsNext()
        {
            bool nextWithPicture = true;
            // Play stops once the picture shows the localized cool-down text; Close then runs.
            Run(Play(() => TUI.Pics.gameObject.activeSelf && TUI.Pics.Info.text == LOCTABLE.GetString("tutorial_cd")).Concat(Close()),
                "Scenes/Battle/Tutorial");
            Assert.False(nextWithPicture);
            Assert.True(TUI.Confirm.gameObject.activeSelf);

            IEnumerable<string> Close()
            {
                // Recorded before the tap: true would mean Next was already up while the picture
                // was open.
                nextWithPicture = TUI.Confirm.gameObject.activeSelf;
                yield return Tap(Player);
                yield return "wait 0.5";
            }
        }

        // the auto-action step's zombie, its fixed HP lowered
        [Fact]
        public void TheAutoActionStepsZombie_StartsAtItsMaximumHP()
        {
            // Stops as soon as the zombie exists, before any attack can lower its HP.
            Run(Play(() => TUI.CurrentState == "SAutoActionTutorial" && Nearest() != null), "Scenes/Battle/Tutorial");
            Assert.Equal(Nearest().Data.MaxHP, Nearest().Data.CurHp);
        }

        // SkillManager.CheckDoSkill in the tutorial battle: each step lets through only the gesture it teaches
        [Fact]
        public void EachTutorialStep_LetsOnlyItsOwnTriggerFire()
        {
            var fired = new Dictionary<string, string>();
            ESkillTrigger[] triggers = { ESkillTrigger.ShortAttack, ESkillTrigger.EnemySlash, ESkillTrigger.GroundClick, ESkillTrigger.Hold };
            string[] states = { "SMoveTutorial", "SAttackTutorial", "SSlashTutorial", "SKillEnemy1", "STapGroundTutorial", "SHoldTutorial",
                "SDashTutorial", "SGuide", "SBattle" };
            // Play stops at the move step once its gesture shows; then Gates forces each state in
            // turn.
            Run(Play(() => TUI.CurrentState == "SMoveTutorial" && TUI.Guesture.gameObject.activeSelf).Concat(Gates()), "Scenes/Battle/Tutorial");
            Assert.Equal(new[] { "", "Skill6", "Skill11", "Skill6 Skill11", "Skill19", "Skill8", "", "Skill6 Skill11 Skill19 Skill8", "" },
                states.Select(s => fired[s]));

            IEnumerable<string> Gates()
            {
                foreach (string state in states)
                {
                    // SBattle has no tutorial state of its own, so the guide state stands in while
                    // the battle state is SBattle.
                    TUI.Activate(state == "SBattle" ? "SGuide" : state);
                    Battle.StateProcess.Reset(state == "SBattle" ? "SBattle" : "STutorial");    // the battle past its tutorial
                    // Each trigger is tried once; non-empty names are joined, so a state letting
                    // two through reads "Skill6 Skill11".
                    fired[state] = string.Join(" ", triggers.Select(t => Player.Data.SkillMgr.CheckDoSkill(t)).Where(n => n != ""));
                }
                // yield break makes Gates an iterator, so its body runs only after Play has
                // finished.
                yield break;
            }
        }
    }
}
