using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Game;
using Xunit;

namespace Battle.Tests
{
    // Job 7 of issue 11: "Scenes/Battle/Continue" opened with --scene in a debug build, the auto-battle switch on: the hero
    // fights stage after stage by itself and BattleLog appends a line per stage to battle_logs.txt under
    // Application.dataPath, the folder GAME_DATA_DIR names. Issue 15: from a fresh save the run wins every stage with no
    // reborn, each at a hero level no higher than its stage number + 5.
    public class ContinueTests : BattleTest
    {
        [Fact]
        public void AContinueRun_WinsEveryStage_AtALevelNoHigherThanItsStagePlusFive()
        {
            // The log goes to a folder in this test's save dir, and GAME_DATA_DIR points the game
            // there.
            string data = Path.Combine(Save, "data");
            Directory.CreateDirectory(data);
            string file = Path.Combine(data, "battle_logs.txt");
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            try
            {
                // Done when the last stage, StageCount - 1, has a Win line.
                Func<bool> lastWon = () => File.Exists(file)
                    && File.ReadAllText(file).Contains("|Win|STAGE:" + (GameManager.Instance.StageCount - 1) + "|");
                // a missile, a buff sphere or a ranged unit's KeepInDist still reading a unit that is gone throw (as in
                // Unity): left alone
                Run(Until(lastWon), "Scenes/Battle/Continue", true,
                    "(Missile|BuffSphere)Controller.Update|UnitController.KeepInDist");
            }
            finally
            {
                // Cleared even on failure, so later runs don't read the variable.
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", null);
            }
            int stages = GameManager.Instance.StageCount;
            string[] lines = File.ReadAllLines(file).Where(l => l != "").ToArray();
            string log = string.Join("\n", lines);
            // Every line, won or lost, says REBORN:0.
            Assert.All(lines, l => Assert.Matches(@"^(\|Win|\*\*\*Defeat\*\*\*)\|STAGE:\d+\|WAVE:\d\|Player:P1\|LEVEL:\d+\|REBORN:0[|-]", l));
            var wins = lines.Where(l => l.StartsWith("|Win")).Select(l => Regex.Match(l, @"STAGE:(\d+)\|.*LEVEL:(\d+)\|"))
                .Select(m => new[] { int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value) }).ToList();
            Assert.True(stages >= 11, log);
            // Each stage is won once, in order. Defeats may fall between wins.
            Assert.Equal(Enumerable.Range(0, stages), wins.Select(w => w[0]));
            // For example, stage 3 must be won at level 8 or lower.
            Assert.All(wins, w => Assert.True(w[1] <= w[0] + 5, log));
        }

        static IEnumerable<string> Until(Func<bool> done)
        {
            yield return "wait 5";
            yield return "click Switch";
            // At most 200 waits of 5 seconds.
            for (int i = 0; i < 200 && !done(); i++)
            {
                yield return "wait 5";
            }
        }
    }
}
