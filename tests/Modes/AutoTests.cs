using System.Collections.Generic;
using System.Linq;
using Game;
using Xunit;

namespace Battle.Tests
{
    // Job 6 of issue 11: the auto action button makes each hero P1..P6 act by its own DoAutoP* (a skill or a chase);
    // the auto-battle switch (UIBattleAuto) shows in a debug build when GameManager.UseAutoMode, never in a normal one.
    public class AutoTests : BattleTest
    {
        readonly Dictionary<string, string> _acted = new Dictionary<string, string>();

        IEnumerable<string> Auto(int unit)
        {
            // The unit index picks the hero. _acted is keyed by the hero's PrefId, so indexes 0 to
            // 5 must reach P1 to P6.
            foreach (string line in Fight(0, () => GameManager.Instance.PlayerData.BattleUnit = unit))
            {
                yield return line;
            }
            var states = new HashSet<string>();
            for (int i = 0; i < 4; i++)
            {
                yield return "click AutoButton";
                yield return "wait 0.1";
                // Runs when the host asks for the next line, so the state is taken 0.1 s after
                // each click.
                states.Add(Player.State.CurrentState);
                yield return "wait 0.6";
            }
            // When no skill or chase state was seen, the states that were seen are kept, so the
            // failing assert shows them.
            _acted[Player.Data.PrefId] = states.Any(s => s.StartsWith("Skill") || s == "SChaseAttack") ? "acts" : string.Join(",", states);
        }

        [Fact]
        public void TheAutoActionButton_MakesEachHeroAct()
        {
            Run(Enumerable.Range(0, 6).SelectMany(Auto));
            Assert.Equal(new[] { "acts", "acts", "acts", "acts", "acts", "acts" }, new[] { "P1", "P2", "P3", "P4", "P5", "P6" }.Select(p => _acted[p]));
        }

        [Fact]
        public void TheAutoBattleSwitch_ShowsInADebugBuildOnly()
        {
            Assert.DoesNotContain("BattleAuto", Run(Fight(0)));
            // The third argument true makes this the debug-build run. The switch starts off.
            string output = Run(Fight(0), null, true);
            Assert.Contains("BattleUI(Clone)/BattleAuto/AutoOff: Auto battle: off (manual)", output);
            Assert.DoesNotContain("BattleAuto/AutoOn", output);
        }
    }
}
