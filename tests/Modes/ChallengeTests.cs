using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

namespace Battle.Tests
{
    // Job 5 of issue 11: from the menu's challenge panel (open from stage 6 on) "Scenes/Battle/Challenge" fights the three
    // boss waves of ChallengeData; a win gives GetReward(), counts the success and starts the cool-down, all saved.
    public class ChallengeTests : BattleTest
    {
        static bool Cleared { get { return BattleUIManager.Instance != null && BattleUIManager.Instance.StageClear.gameObject.activeSelf; } }

        // the debug console makes the hero strong enough, the menu's panel opens the challenge; win: tap the bosses
        IEnumerable<string> Challenge(bool win)
        {
            foreach (string line in new[] { "wait 3", "key D", "type Stage 6", "click SetStage", "type Level 99", "click SetLevel",
                "click Close", "click Play", "wait 8", "click Challenge", "wait 1", "click Go" })
            {
                yield return line;
            }
            while (Battle == null || Battle.Party2.Count == 0)
            {
                yield return "wait 0.5";
            }
            if (!win)
            {
                Player.Data.CurHp = 1;
                Player.Hurt(Battle.Party2[0], 100, Vector3.forward);
                yield return "wait 8";
            }
            for (int i = 0; i < 400 && win && !Cleared; i++)
            {
                UnitController boss = Battle.Party2.FirstOrDefault(u => !u.IsDead);
                yield return boss != null && CommonUIManager.Instance.InfoFinished() ? Tap(boss) : Tap(Player);
                yield return "wait 0.2";
            }
            yield return "wait 2";
            yield return "screen";
        }

        [Fact]
        public void AWonChallenge_GivesItsReward_CountsIt_AndStartsTheCoolDown()
        {
            string output = Run(Challenge(true), null, true);
            Assert.Contains("BattleUI(Clone)/StageClear/ClearPanel/Challenge/Num: 30", output);
            Assert.Equal(30, Saved<int>("Gems"));
            Assert.Equal(1, Saved<int>("ChallengeSuccessCount"));
            Assert.True((System.DateTime.Now - Saved<System.DateTime>("LastChallengeTime")).TotalMinutes < 5);
            System.TimeSpan left;
            Assert.False(GameManager.Instance.PlayerData.CheckChallengeAvailable(out left));
        }

        // a loss gives nothing and keeps the challenge open; the reward falls with the successes; the teams come in turn
        [Fact]
        public void ALostChallenge_GivesNothing_AndTheRewardAndTeamFollowTheSuccessCount()
        {
            Run(Challenge(false), null, true);
            PlayerData data = GameManager.Instance.PlayerData;
            System.TimeSpan left;
            Assert.Equal(0, (int)data.Gems);
            Assert.Equal(0, data.ChallengeSuccessCount);
            Assert.True(data.CheckChallengeAvailable(out left));
            Assert.Equal("Desert", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            var rewards = new List<int>();
            var teams = new List<string>();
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
                GameManager.Instance.ChallengeData.BuildData();
                teams.Add(string.Join(" ", GameManager.Instance.ChallengeData.Waves.Select(w => w.Units[0].PrefId)));
            }
            Assert.Equal(new[] { "P2 P3 P1", "E5 P4 E9" }, teams);
        }
    }
}
