using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

namespace Battle.Tests
{
    // Job 5 of issue 11: from the menu's challenge panel (open from stage 6 on) "Scenes/Battle/Challenge" fights the three
    // boss waves of ChallengeData; a win gives GetReward(), counts the success and starts the cool-down, all saved. Issue 15:
    // the hero wins it at the bosses' own level, no boss hit taking half its HP.
    public class ChallengeTests : BattleTest
    {
        /// <summary>
        /// Instance is null between scenes, before the battle UI exists.
        /// </summary>
        static bool Cleared { get { return BattleUIManager.Instance != null && BattleUIManager.Instance.StageClear.gameObject.activeSelf; } }

        static readonly string[] Go = { "click Play", "wait 8", "click Challenge", "wait 1", "click Go" };

        // the debug console: the challenge open (stage 6), the hero at the level
        static string[] ConsoleLines(int level)
        {
            return new[] { "wait 3", "key D", "type Stage 6", "click SetStage", "type Level " + level, "click SetLevel", "click Close" };
        }

        // the hero falls to the first boss
        IEnumerable<string> Lost()
        {
            foreach (string line in ConsoleLines(99).Concat(Go))
            {
                yield return line;
            }
            // The hero is hurt only once the battle exists and its enemy party is filled.
            while (Battle == null || Battle.Party2.Count == 0)
            {
                yield return "wait 0.5";
            }
            // With 1 HP left, a 100 hit from the first boss is enough to kill the hero.
            Player.Data.CurHp = 1;
            Player.Hurt(Battle.Party2[0], 100, Vector3.forward);
            yield return "wait 8";
        }

        // as a player: the save holds the hero at level 6 when the game starts, so the bosses are built at that level; the
        // auto-battle switch fights the three waves; the largest share of the hero's HP one frame took is kept
        IEnumerable<string> Won(float[] biggest)
        {
            // No console here: level 6 comes from the save that the test's first run left.
            foreach (string line in new[] { "wait 3" }.Concat(Go))
            {
                yield return line;
            }
            // The switch is clicked only once the battle state is SBattle.
            while (Battle == null || Battle.StateProcess.CurrentState != "SBattle")
            {
                yield return "wait 0.5";
            }
            yield return "click Switch";
            int last = Player.Data.CurHp;
            Action watch = () =>
            {
                // Share of max HP lost since the last frame. With MaxHP 1000 and HP going from 600
                // to 540, that is 0.06.
                biggest[0] = Mathf.Max(biggest[0], (last - Player.Data.CurHp) / (float)Player.Data.MaxHP);
                last = Player.Data.CurHp;
            };
            // Removed in finally, so the handler also goes when the run stops early and the
            // iterator is disposed.
            Engine.BeforeFrame += watch;
            try
            {
                // Stops at a clear, at the hero's death, or after 300 seconds.
                for (int i = 0; i < 300 && !Cleared && !Player.IsDead; i++)
                {
                    yield return "wait 1";
                }
            }
            finally
            {
                Engine.BeforeFrame -= watch;
            }
            yield return "wait 2";
            yield return "screen";
        }

        [Fact]
        public void AWonChallenge_GivesItsReward_CountsIt_AndStartsTheCoolDown()
        {
            // The first run only sets stage 6 and level 6 through the console. The second starts
            // from that save.
            Run(ConsoleLines(6).Append("wait 1"), null, true);
            var biggest = new float[1];
            string output = Run(Won(biggest), null, true);
            Assert.All(GameManager.Instance.ChallengeData.Waves, w => Assert.Equal(6, w.Units[0].Level));
            Assert.True(biggest[0] < 0.5f, "a boss hit took " + biggest[0] + " of the hero's HP");
            Assert.Contains("BattleUI(Clone)/StageClear/ClearPanel/Challenge/Num: 30", output);
            Assert.Equal(30, Saved<int>("Gems"));
            Assert.Equal(1, Saved<int>("ChallengeSuccessCount"));
            // The cool-down started within the last five minutes.
            Assert.True((System.DateTime.Now - Saved<System.DateTime>("LastChallengeTime")).TotalMinutes < 5);
            System.TimeSpan left;
            Assert.False(GameManager.Instance.PlayerData.CheckChallengeAvailable(out left));
        }

        // a loss gives nothing and keeps the challenge open; the reward falls with the successes; the teams come in turn
        [Fact]
        public void ALostChallenge_GivesNothing_AndTheRewardAndTeamFollowTheSuccessCount()
        {
            Run(Lost(), null, true);
            PlayerData data = GameManager.Instance.PlayerData;
            System.TimeSpan left;
            Assert.Equal(0, (int)data.Gems);
            Assert.Equal(0, data.ChallengeSuccessCount);
            Assert.True(data.CheckChallengeAvailable(out left));
            Assert.Equal("Desert", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            var rewards = new List<int>();
            var teams = new List<string>();
            // The edges of each band: 0–4 gives 30, 5–9 gives 15, 10–14 gives 10, and 15 gives 5.
            foreach (int n in new[] { 0, 4, 5, 9, 10, 14, 15 })
            {
                data.ChallengeSuccessCount = n;
                ChallengeData.Reward r = GameManager.Instance.ChallengeData.GetReward();
                Assert.Equal(ChallengeData.EReward.Gem, r.Type);
                rewards.Add(r.Num);
            }
            Assert.Equal(new[] { 30, 30, 15, 15, 10, 10, 5 }, rewards);
            foreach (int n in new[] { 0, 1 })
            {
                data.ChallengeSuccessCount = n;
                // The teams are built again for each count. Count 0 and count 1 give different
                // teams.
                GameManager.Instance.ChallengeData.BuildData();
                teams.Add(string.Join(" ", GameManager.Instance.ChallengeData.Waves.Select(w => w.Units[0].PrefId)));
            }
            Assert.Equal(new[] { "P2 P3 P1", "E5 P4 E9" }, teams);
        }
    }
}
