using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

namespace Battle.Tests
{
    // The job of issue 9 through the host: stage 0 from the home screen, the player taps the nearest enemy until the
    // stage is cleared, the result screen shows the stage's EXP, Next goes to the menu of the next stage; a restart
    // finds the stage and the EXP saved.
    public class StageBattleTests : BattleTest
    {
        [Fact]
        public void TappingEnemies_ClearsTheStage_AndTheResultIsSaved()
        {
            string output = Run(Play());
            List<string> lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            const string UI = "BattleUI(Clone)/";

            // the start: the first of two waves, the skill bar with the gauges of P1's four unlocked skills
            Assert.Contains(UI + "BattleWave/Text: Wave 1/2", lines);
            Assert.Contains(UI + "BattleOption/Wave: 1/2", lines);
            // Only lines before the first BattleOption line are searched, which keeps the gauges
            // to the first screen; Take(4) keeps P1's four unlocked skills.
            Assert.Equal(new[] { "3", "2", "1", "1" }, lines.TakeWhile(l => !l.StartsWith(UI + "BattleOption"))
                .Where(l => l.StartsWith(UI + "SkillBar/")).Select(l => l.Split(": ")[1]).Take(4));
            // the enemies lost HP to the taps
            Assert.Contains(lines, l => l.StartsWith(UI + "HPNumbers/HPNumber/Number: -"));
            // the result: stage 0 cleared, its EXP, Next to the menu of the next stage
            List<string> result = Screens(output).Last();
            Assert.Contains(UI + "StageClear/ClearPanel/Title: Stage Clear", result);
            // Stage 0 is played, but its reward is GetStageExp(1), the same value the saved Exp
            // must hold after the restart.
            Assert.Contains(UI + "StageClear/ClearPanel/Stage/Reward: " + GameDef.GetStageExp(1), result);
            Assert.Equal(new[] { "Scenes/Battle/City", "Scenes/Menu/City" }, Loaded);

            // A second run of the host is a restart, so CurStage and Exp can only come from what
            // the first run saved.
            Run(new[] { "wait 1" });
            Assert.Equal(1, GameManager.Instance.PlayerData.CurStage);
            Assert.Equal(GameDef.GetStageExp(1), GameManager.Instance.PlayerData.Exp);
        }

        /// <summary>
        /// The host reads these lines one at a time as it runs, so each target is chosen against
        /// the battle as it stands at that moment.
        /// </summary>
        IEnumerable<string> Play()
        {
            foreach (string line in Fight(0))
            {
                yield return line;
            }
            UIStageClear clear = BattleUIManager.Instance.StageClear;
            // The loop is capped at 300 rounds, so a stage that never clears fails the assertions
            // instead of hanging the test.
            for (int i = 0; i < 300 && !clear.gameObject.activeSelf; i++)
            {
                // This picks the nearest living enemy by squared distance, which orders the same
                // as distance. With none alive, as between waves, the step waits instead.
                UnitController target = Battle.Party2.Where(u => !u.IsDead)
                    .OrderBy(u => (u.transform.position - Player.transform.position).sqrMagnitude).FirstOrDefault();
                yield return target != null ? Tap(target) : "wait 0.3";
                // A screen after every tap is what prints the HPNumber lines.
                yield return "screen";
            }
            yield return "wait 1";
            yield return "screen";
            yield return "click Next";
            yield return "wait 2";
        }
    }
}
