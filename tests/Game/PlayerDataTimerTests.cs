/*
 * Checks PlayerData's three timers on a fresh component for each test. A call time is placed some
 * minutes in the past and ContinueTime picks it up. The Check call's result and its out wait are
 * then compared with the expected state. Fixture gives each test an empty save folder and resets
 * the engine before and after, and the nested groups share one xUnit collection so they never run
 * at the same time.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // PlayerData's cool-down timers: battery (6 min) and challenge (2 h) are available once their cool-down has passed,
    // the bought EXP x2 bonus runs for 1 h after the purchase. The out value is the time still to wait / still running.
    // A saved call time resumes through ContinueTime (as on start); the Reset*/Cancel* calls are those of the game's UI.
    public class PlayerDataTimerTests
    {
        /// <summary>
        /// Allowed drift between setting a time and reading the wait; five seconds covers the
        /// test's own running time.
        /// </summary>
        static readonly TimeSpan Slack = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The wait can only shrink while the test runs, so it must lie between expected minus
        /// Slack and expected itself. For example, a battery call 5 minutes ago expects 1 minute,
        /// so 55 to 60 seconds pass.
        /// </summary>
        static void AssertAbout(TimeSpan expected, TimeSpan actual)
        {
            Assert.InRange(actual, expected - Slack, expected);
        }

        // the groups share the engine and the save folder: one collection, so they run one after another
        public abstract class Fixture : IDisposable
        {
            /// <summary>
            /// xUnit builds a new instance for each test, so the fresh Guid gives every test its
            /// own empty save folder under the temp path.
            /// </summary>
            readonly string _saveFolder = Path.Combine(Path.GetTempPath(), "playerdata_" + Guid.NewGuid().ToString("N"));
            /// <summary>
            /// Field initializers run before the constructor body, so this captures the folder in
            /// use before ES2 is pointed at the temp folder, letting Dispose put it back.
            /// </summary>
            readonly string _oldFolder = ES2.Folder;
            protected readonly PlayerData Pd;

            protected Fixture()
            {
                // Resets the engine before the component is made, so state left by an earlier test
                // does not reach this one.
                Engine.Reset();
                ES2.Folder = _saveFolder;
                // A new GameObject for each test, so each test starts from PlayerData's initial
                // timers.
                Pd = new GameObject("PlayerData").AddComponent<PlayerData>();
            }

            public void Dispose()
            {
                Engine.Reset();
                ES2.Folder = _oldFolder;
                // Deleted only when it exists, since a test may never have written to it.
                if (Directory.Exists(_saveFolder))
                {
                    Directory.Delete(_saveFolder, true);
                }
            }
        }

        [Collection("PlayerDataTimers")]
        public class Battery : Fixture
        {
            [Fact]
            public void NeverCalled_IsAvailable()
            {
                // A battery never called reports available with nothing to wait.
                Assert.True(Pd.CheckBatteryAvailable(out var left));
                Assert.Equal(TimeSpan.Zero, left);
            }

            [Theory]
            [InlineData(5, false)]
            [InlineData(7, true)]
            public void AvailableOnlySixMinutesAfterTheCall(int minutesAgo, bool available)
            {
                // 5 minutes ago leaves 6 - 5 = 1 minute of cool-down and is unavailable; 7 minutes
                // ago is past the 6 minutes and available with zero wait.
                Pd.LastBatteryCallTime = DateTime.Now.AddMinutes(-minutesAgo);
                // Resumes the timer from the call time just set, as the game does on start.
                Pd.ContinueTime();

                Assert.Equal(available, Pd.CheckBatteryAvailable(out var left));
                AssertAbout(available ? TimeSpan.Zero : TimeSpan.FromMinutes(6 - minutesAgo), left);
            }

            [Fact]
            public void ResetBatteryTime_StartsTheCoolDown()
            {
                Pd.ResetBatteryTime();
                Assert.False(Pd.CheckBatteryAvailable(out var left));
                // Right after the reset the whole cool-down is still to wait, less the slack.
                AssertAbout(Pd.BatteryCD, left);
            }

            // UIBattery: watching an ad cancels the cool-down
            [Fact]
            public void CancelBatteryTime_MakesItAvailableAtOnce()
            {
                Pd.ResetBatteryTime();
                Pd.CancelBatteryTime();
                Assert.True(Pd.CheckBatteryAvailable(out var left));
                Assert.Equal(TimeSpan.Zero, left);
            }
        }

        [Collection("PlayerDataTimers")]
        public class Challenge : Fixture
        {
            [Fact]
            public void NeverPlayed_IsAvailable()
            {
                Assert.True(Pd.CheckChallengeAvailable(out var left));
                Assert.Equal(TimeSpan.Zero, left);
            }

            [Theory]
            [InlineData(119, false)]
            [InlineData(121, true)]
            public void AvailableOnlyTwoHoursAfterTheLastChallenge(int minutesAgo, bool available)
            {
                // 119 minutes ago leaves 120 - 119 = 1 minute; 121 minutes ago is past the
                // 120-minute cool-down, so the wait is zero.
                Pd.LastChallengeTime = DateTime.Now.AddMinutes(-minutesAgo);
                Pd.ContinueTime();

                Assert.Equal(available, Pd.CheckChallengeAvailable(out var left));
                AssertAbout(available ? TimeSpan.Zero : TimeSpan.FromMinutes(120 - minutesAgo), left);
            }

            // UIStageClear: a won challenge restarts the cool-down
            [Fact]
            public void ResetChallengeTime_StartsTheCoolDown()
            {
                Pd.ResetChallengeTime();
                Assert.False(Pd.CheckChallengeAvailable(out var left));
                // The full ChallengeCD is still to wait right after the reset, less the slack.
                AssertAbout(Pd.ChallengeCD, left);
            }
        }

        [Collection("PlayerDataTimers")]
        public class Exp2x : Fixture
        {
            [Fact]
            public void NeverBought_DoesNotRun()
            {
                // Here the meaning is inverted: true means the bonus is running, and left is how
                // long it still runs. Never bought gives false with zero.
                Assert.False(Pd.CheckExp2xAvailable(out var left));
                Assert.Equal(TimeSpan.Zero, left);
            }

            [Theory]
            [InlineData(59, true)]
            [InlineData(61, false)]
            public void RunsForOneHourAfterThePurchase(int minutesAgo, bool running)
            {
                // 59 minutes ago leaves 1 minute of bonus; 61 minutes ago it has run out, so the
                // result is false and zero.
                Pd.LastEXPCallTime = DateTime.Now.AddMinutes(-minutesAgo);
                Pd.ContinueTime();

                Assert.Equal(running, Pd.CheckExp2xAvailable(out var left));
                AssertAbout(running ? TimeSpan.FromMinutes(60 - minutesAgo) : TimeSpan.Zero, left);
            }

            // UIEXP2X: buying the bonus starts it
            [Fact]
            public void ResetExpTime_StartsTheBonus()
            {
                Pd.ResetExpTime();
                // A purchase made right now runs for the full EXPCD, less the slack.
                Assert.True(Pd.CheckExp2xAvailable(out var left));
                AssertAbout(Pd.EXPCD, left);
            }
        }
    }
}
