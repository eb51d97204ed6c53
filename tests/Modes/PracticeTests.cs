using System.Collections.Generic;
using Game;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using Xunit;

namespace Battle.Tests
{
    // Job 3 of issue 11: Try on the home screen asks for a reward ad; the ad stand-in never finishes one by itself, so
    // only the test's call lets the tried (locked) unit fight the waves of "Scenes/Battle/Practice".
    public class PracticeTests : BattleTest
    {
        string _before;

        IEnumerable<string> TryP2()
        {
            yield return "wait 3";
            yield return "click P2";
            yield return "wait 1";
            // The ad is marked ready before Try is clicked, so the Try path finds an ad to show.
            Advertisement.Ready = true;
            yield return "click Try";
            yield return "wait 1";
            yield return "click Yes";
            yield return "wait 3";
            // This is read before the ad is finished. The scene must still be Home here, which
            // shows the battle opens only on the finish call.
            _before = SceneManager.GetActiveScene().name;
            // Only this call completes the ad. Without it the practice battle never loads.
            Advertisement.Finish(ShowResult.Finished);
            // Battle is null until the practice scene has loaded. The wait is capped at 40
            // half-second steps.
            for (int i = 0; i < 40 && (Battle == null || Battle.StateProcess.CurrentState != "SBattle"); i++)
            {
                yield return "wait 0.5";
            }
            yield return "screen";
        }

        [Fact]
        public void TryAfterAFinishedAd_PlaysThePracticeBattle_WithTheTriedUnit()
        {
            string output = Run(TryP2());
            Assert.Equal("Home", _before);
            Assert.Equal(new[] { "rewardedVideo" }, Advertisement.ShowRequests);
            Assert.Equal("Practice", SceneManager.GetActiveScene().name);
            Assert.Equal(EBattleMode.Practice, Battle.BattleMode);
            Assert.Equal("P2", Player.Data.PrefId);
            Assert.Equal(new[] { "E1", "E4" }, Battle.Party2.ConvertAll(u => u.Data.PrefId));
            Assert.Contains("BattleUI(Clone)/BattleOption/Wave: 1/2", output);
        }
    }
}
