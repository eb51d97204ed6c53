using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Battle.Tests
{
    // Job 7 of issue 11: "Scenes/Battle/Continue" opened with --scene in a debug build, the auto-battle switch on: the hero
    // fights stage after stage by itself and BattleLog appends a line per stage to battle_logs.txt under
    // Application.dataPath, the folder GAME_DATA_DIR names.
    public class ContinueTests : BattleTest
    {
        [Fact]
        public void AContinueRun_AppendsALogLinePerStage()
        {
            string data = Path.Combine(Save, "data");
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            try
            {
                // a missile still flying when its stage ends reads its caster's freed visual (as in Unity): left alone
                Run(new[] { "wait 5", "click Switch", "wait 45" }, "Scenes/Battle/Continue", true, "MissileController.Update");
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", null);
            }
            string[] lines = File.ReadAllLines(Path.Combine(data, "battle_logs.txt")).Where(l => l != "").ToArray();
            // a win or a loss each (the fights' chances decide which), the first at stage 0
            Assert.True(lines.Length >= 2, string.Join("\n", lines));
            Assert.All(lines, l => Assert.Matches(@"^(\|Win|\*\*\*Defeat\*\*\*)\|STAGE:\d\|WAVE:\d\|Player:P1\|LEVEL:\d+\|REBORN:0\|TIME:[\d.]+$", l));
            Assert.Contains("|STAGE:0|", lines[0]);
        }
    }
}
