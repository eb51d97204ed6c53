/*
 * Drives stage battles through script lines: each test builds a local iterator, Lines, that first
 * yields Fight's lines to enter a stage, then places units, yields commands such as "wait", "tap"
 * or "click Battery", and stores what it reads in locals captured from the test. Run pulls these
 * lines, so the code after the Fight loop runs during Run, and the captured locals are set before
 * the asserts that follow Run read them. Watch records a unit's state names into _states. Each
 * test starts from the state that Engine.Reset and the base class leave.
 */
using System;
using System.Collections.Generic;
using Game;
using UnityEngine;
using Xunit;

namespace Battle.Tests
{
    // What the stage battle rests on: the animators' hurt events, the gestures' skills, the status states, the AI
    // scripts, and the end of a stage. Stage 1's first wave holds two enemies.
    public class BattleRuleTests : BattleTest
    {
        /// <summary>
        /// Watch fills this list with the state names a unit passes through. xUnit makes a new
        /// instance for each test, so the list starts empty in every test.
        /// </summary>
        readonly List<string> _states = new List<string>();

        /// <summary>
        /// Gives the unit and its Visual the same position and facing; setting only one of them
        /// would leave the two apart.
        /// </summary>
        static void Place(UnitController u, Vector3 pos, Vector3 forward)
        {
            u.transform.position = u.Visual.transform.position = pos;
            u.transform.rotation = u.Visual.transform.rotation = Quaternion.LookRotation(forward);
        }

        [Fact]
        public void AHurtEventOfTheAnimator_DealsTheSkillsDamage_ToEnemiesInTheArcOnly()
        {
            // These locals are assigned inside Lines, which runs only while Run pulls its lines,
            // so they hold the placed units and their HP by the time the asserts run.
            UnitController front = null, side = null;
            int frontHp = 0, sideHp = 0, expected = 0;
            Run(Lines());
            Assert.Equal(frontHp - expected, front.Data.CurHp);
            Assert.Equal(sideHp, side.Data.CurHp);

            IEnumerable<string> Lines()
            {
                foreach (string line in Fight(1, calm: true))
                {
                    yield return line;
                }
                front = Battle.Party2[0];
                side = Battle.Party2[1];
                // The player stands at the origin facing +x. front is 8 units straight ahead. side
                // is 8 units along z, a right angle off the facing, so it lies outside the arc and
                // keeps its HP.
                Place(Player, Vector3.zero, Vector3.right);
                Place(front, new Vector3(8, 0, 0), Vector3.left);
                Place(side, new Vector3(0, 0, 8), Vector3.back);
                frontHp = front.Data.CurHp;
                sideHp = side.Data.CurHp;
                // Ninja_Hurt1 at Attack1's swing: Skill6's damage times 0.8
                expected = (int)(Player.Data.SkillMgr.GetSkillData("Skill6").CalculateDamage(front) * 0.8f);
                // Plays Attack1 on layer 0 from normalized time 0. The 0.4 s wait lets the swing
                // reach its hurt event.
                Player.Visual.Animator.Play("Base Layer.Attacks.Attack1", 0, 0f);
                yield return "wait 0.4";
            }
        }

        [Fact]
        public void TapSlashHoldAndDoubleTap_EachPickTheSkillOfTheirTrigger()
        {
            // Starts at -1, so a run that never reaches the read fails the assert against 1.
            int holdGauge = -1;
            Run(Lines());
            // Keeps the skill states in order (names starting with S, with SIdle left out), one
            // for each gesture: tap, slash, hold, the run's SMove, the double tap, then the
            // self-click.
            Assert.Equal(new[] { "Skill6", "Skill11", "Skill8", "SMove", "Skill5", "Skill37" }, _states.FindAll(s => s.StartsWith("S") && s != "SIdle"));
            Assert.Equal(1, holdGauge);

            IEnumerable<string> Lines()
            {
                // Before the fight, every skill in the player's SkillMgr is unlocked, so each
                // gesture can pick its own skill.
                foreach (string line in Fight(1, () => GameManager.Instance.PlayerData.Player.SkillMgr.SkillList.ForEach(s => s.Locked = false), true))
                {
                    yield return line;
                }
                foreach (string line in Watch(Player, _states, Gestures()))
                {
                    yield return line;
                }
            }

            IEnumerable<string> Gestures()
            {
                UnitController enemy = Battle.Party2[0];
                // The target takes no damage, so it survives every gesture that follows.
                enemy.Data.NoTakeDamage = true;
                Place(Player, Vector3.zero, Vector3.right);
                Place(enemy, new Vector3(8, 0, 0), Vector3.left);
                // The second enemy is placed far off, away from the taps and the slash aimed at
                // the first enemy.
                Place(Battle.Party2[1], new Vector3(30, 0, 25), Vector3.left);
                yield return "wait 1";                                          // the camera follows the player there
                yield return Tap(enemy);                                        // ShortAttack
                yield return "wait 2";
                Vector3 e = OnScreen(enemy);
                yield return Command("slash", e.x - 300, e.y, e.x + 500, e.y);  // EnemySlash through the enemy
                yield return "wait 2";
                Vector3 ground = Camera.main.WorldToScreenPoint(Player.transform.position + new Vector3(0, 0, -10));
                yield return Command("hold", ground.x, ground.y, 0.4f);          // Hold, let go before its warm-up ends
                // The gauge is read right after the hold is let go; the assert expects 1.
                holdGauge = Player.Data.SkillMgr.GetSkillData("Skill8").CurGauge;
                yield return "wait 1";
                ground = Camera.main.WorldToScreenPoint(Player.transform.position + new Vector3(-15, 0, 0));
                yield return Command("tap", ground.x, ground.y);                 // a run there, then PlayerDash: a double tap
                yield return Command("tap", ground.x, ground.y);
                while (!Player.Data.SkillMgr.CheckSkill("Skill37"))             // the awake skill charges first
                {
                    yield return "wait 0.5";
                }
                yield return Tap(Player);                                       // SelfClick
                yield return "wait 1";
            }
        }

        // a fast slash across two enemies away from the origin picks the one nearest the slash's middle on the ground
        [Fact]
        public void ASlashAcrossTwoEnemies_PicksTheOneNearItsMiddle()
        {
            UnitController far = null;
            Run(Lines());
            // After Run, the current touch's slashed unit must be the far enemy, not the near one.
            Assert.Same(far, BattleInputManager.CurTouch().SlashedParty2Unit);

            IEnumerable<string> Lines()
            {
                foreach (string line in Fight(1, calm: true))
                {
                    yield return line;
                }
                UnitController near = Battle.Party2[0];
                far = Battle.Party2[1];
                // The player stands off the origin, midway in x between the two enemies (8 and 28)
                // and 12 units toward the camera side in z.
                Place(Player, new Vector3(18, 0, -12), Vector3.forward);
                Place(near, new Vector3(8, 0, 0), Vector3.back);
                Place(far, new Vector3(28, 0, 0), Vector3.back);
                yield return "wait 1";
                Vector3 a = OnScreen(near), b = OnScreen(far);
                float step = (b.x - a.x) / 2;                                   // the slash's five moves touch both
                // The slash runs from a.x - step to b.x + 2*step, so its middle is three quarters
                // of the way from near to far. With a.x = 100 and b.x = 300: step = 100, the slash
                // runs from 0 to 500, and its middle is 250, nearer far's 300 than near's 100.
                yield return Command("slash", a.x - step, a.y, b.x + 2 * step, b.y);
            }
        }

        // a tap on one enemy after a tap on another: the touch's last clicked object is the first enemy
        [Fact]
        public void ATapAfterATap_KnowsTheObjectClickedBefore()
        {
            UnitController first = null;
            Run(Lines());
            // The clicked object is the enemy's Visual game object, not the UnitController's.
            Assert.Same(first.Visual.gameObject, BattleInputManager.CurTouch().LastClickedObj);

            IEnumerable<string> Lines()
            {
                foreach (string line in Fight(1, calm: true))
                {
                    yield return line;
                }
                first = Battle.Party2[0];
                yield return Tap(first);
                yield return "wait 1";
                yield return Tap(Battle.Party2[1]);
            }
        }

        // the offer comes when the battery is ready and the player's skills run low; taking it starts the cool-down
        [Fact]
        public void TheBatteryBonus_IsOfferedWhenSkillsRunLow_AndTakingItStartsTheCoolDown()
        {
            var offered = new List<bool>();
            // Defined before Run because it runs twice; each call to Lines() makes a fresh
            // iterator with a new fight.
            IEnumerable<string> Lines()
            {
                foreach (string line in Fight(0, calm: true))
                {
                    yield return line;
                }
                // Records whether the bonus is shown before the skills are spent and again after,
                // giving the [false, true] pair.
                offered.Add(BattleUIManager.Instance.BattleBonus.gameObject.activeSelf);
                Player.Data.SkillMgr.ConsumeSkill("Skill19");
                Player.Data.SkillMgr.ConsumeSkill("Skill8");
                yield return "wait 0.5";
                offered.Add(BattleUIManager.Instance.BattleBonus.gameObject.activeSelf);
                // Taking the offer must make Skill8 available again and give the player
                // BuffBatteryBonus.
                yield return "click Battery";
            }
            Run(Lines());
            Assert.Equal(new[] { false, true }, offered);
            Assert.True(Player.Data.SkillMgr.CheckSkill("Skill8"));
            Assert.True(Player.Data.BuffMgr.HasBuff("BuffBatteryBonus"));

            // a new battle while the battery charges: no offer
            offered.Clear();
            // offered was cleared, so this pair describes only the second battle; the bonus stays
            // hidden both times.
            Run(Lines());
            Assert.Equal(new[] { false, false }, offered);
        }

        // the battery was ready as the battle began: the offer of a later wave refreshes the skills too
        [Fact]
        public void TheBatteryBonus_OfferedAgainInALaterWave_RefreshesTheSkills()
        {
            Run(Lines());
            Assert.True(Player.Data.SkillMgr.CheckSkill("Skill8"));

            IEnumerable<string> Lines()
            {
                foreach (string line in Fight(0, calm: true))
                {
                    yield return line;
                }
                // In round 0 the offer is taken, every enemy is killed and 5 s pass for the next
                // wave. In round 1 the skills are spent again and the Battery is clicked again;
                // the test then expects Skill8 to be available.
                for (int wave = 0; wave < 2; wave++)
                {
                    Player.Data.SkillMgr.ConsumeSkill("Skill19");
                    Player.Data.SkillMgr.ConsumeSkill("Skill8");
                    yield return "wait 0.5";
                    yield return "click Battery";
                    if (wave == 0)
                    {
                        // Iterates a copy, so the loop is not upset if Party2 changes as units
                        // die.
                        foreach (UnitController u in Battle.Party2.ToArray())
                        {
                            // Damage equal to MaxHP is enough to kill each enemy.
                            u.Hurt(Player, u.Data.MaxHP, Vector3.forward);
                        }
                        yield return "wait 5";
                    }
                }
            }
        }

        [Fact]
        public void StunAndFreeze_HoldAUnit_ForTheirDuration()
        {
            var seen = new List<string>();
            Run(Lines());
            Assert.Equal(new[] { "SStunned stun", "SStunned stun", "free", "SFreezed", "SFreezed", "free" }, seen);

            IEnumerable<string> Lines()
            {
                foreach (string line in Fight(1))
                {
                    yield return line;
                }
                UnitController enemy = Battle.Party2[0];
                // The player can't be hurt while the enemy's states are sampled.
                Player.Data.NoTakeDamage = true;
                Transform status = BattleUIManager.Instance.StatusCache.transform;
                string held = "SStunned";
                // look gives "free" when the enemy has left the held state. Otherwise it gives the
                // state name, plus " stun" when the first child of StatusCache is active. The
                // lambda captures the variable held, so setting it later changes what look
                // compares.
                Action look = () => seen.Add(enemy.State.CurrentState != held ? "free"
                    : held + (status.childCount > 0 && status.GetChild(0).gameObject.activeSelf ? " stun" : ""));
                enemy.Stun(Player, 1f, 0, Vector3.forward);
                // The waits add up to 0.1, 0.9 and 1.2 s against a 1 s hold, giving held, held,
                // free. The same holds for the freeze, where the expected entries carry no "
                // stun".
                foreach (float t in new[] { 0.1f, 0.8f, 0.3f })
                {
                    yield return Command("wait", t);
                    look();
                }
                enemy.Freeze(0, Player, 1f);
                // Set after Freeze, so the next three samples compare against SFreezed.
                held = "SFreezed";
                foreach (float t in new[] { 0.1f, 0.8f, 0.3f })
                {
                    yield return Command("wait", t);
                    look();
                }
            }
        }

        [Fact]
        public void TheAIScript_PicksTheEnemyAndHitsIt()
        {
            UnitController enemy = null;
            int hp = 0;
            Run(Lines());
            Assert.Same(Player, enemy.Enemy);
            Assert.Contains("Skill9", _states);
            Assert.True(Player.Data.CurHp < hp);

            IEnumerable<string> Lines()
            {
                foreach (string line in Fight(0))
                {
                    yield return line;
                }
                enemy = Battle.Party2[0];
                hp = Player.Data.CurHp;
                // The enemy is placed 30 units along +x from the player, facing away. Within the 6
                // s watch, its AI must pick the player as Enemy, use Skill9 and lower the player's
                // HP.
                Place(enemy, Player.transform.position + new Vector3(30, 0, 0), Vector3.right);
                foreach (string line in Watch(enemy, _states, new[] { "wait 6" }))
                {
                    yield return line;
                }
            }
        }

        // with EXP x2 running; a replay of a cleared stage gives its EXP again but leaves the current stage
        [Fact]
        public void ClearingTheLastWave_WinsTheStage()
        {
            // The setup's ResetExpTime turns on EXP x2, so one win gives twice the stage's EXP. If
            // GetStageExp(1) were 50, the test would expect 100 after the first run and 200 after
            // the replay.
            int exp = 2 * GameDef.GetStageExp(1);
            Run(Lines());
            Assert.Equal(GameManager.EBattleResult.Win, GameManager.Instance.LastBattleResult);
            Assert.True(BattleUIManager.Instance.StageClear.gameObject.activeSelf);
            // The wave label shows the last of the stage's two waves.
            Assert.Equal("2/2", BattleUIManager.Instance.BattleOption.Wave.text);
            Assert.Equal(1, GameManager.Instance.PlayerData.CurStage);
            Assert.Equal(exp, GameManager.Instance.PlayerData.Exp);

            Run(Lines());
            Assert.Equal(1, GameManager.Instance.PlayerData.CurStage);
            Assert.Equal(2 * exp, GameManager.Instance.PlayerData.Exp);

            IEnumerable<string> Lines()
            {
                foreach (string line in Fight(0, () => GameManager.Instance.PlayerData.ResetExpTime()))
                {
                    yield return line;
                }
                for (int wave = 0; wave < 2; wave++)
                {
                    // StageClear must still be hidden at the start of each wave, before that
                    // wave's enemies are killed.
                    Assert.False(BattleUIManager.Instance.StageClear.gameObject.activeSelf);
                    foreach (UnitController u in Battle.Party2.ToArray())
                    {
                        u.Hurt(Player, u.Data.MaxHP, Vector3.forward);
                    }
                    yield return "wait 5";
                }
            }
        }

        [Fact]
        public void LosingTheParty_LosesTheStage()
        {
            Run(Lines());
            Assert.Equal(GameManager.EBattleResult.Lose, GameManager.Instance.LastBattleResult);
            // Loaded lists scenes in load order; after the loss the last one is the menu. One more
            // second must pass before CurStageFailed is set and CurStage reads 0.
            Assert.Equal("Scenes/Menu/Space", Loaded[Loaded.Count - 1]);
            Run(new[] { "wait 1" });
            Assert.True(GameManager.Instance.PlayerData.Player.CurStageFailed);
            Assert.Equal(0, GameManager.Instance.PlayerData.CurStage);

            IEnumerable<string> Lines()
            {
                foreach (string line in Fight(0))
                {
                    yield return line;
                }
                // The first enemy deals the player's full MaxHP.
                Player.Hurt(Battle.Party2[0], Player.Data.MaxHP, Vector3.forward);
                yield return "wait 1.5";
                // After 1.5 s the game-over animator is shown, and the wave label still reads the
                // first of two waves.
                Assert.True(BattleUIManager.Instance.GameOver.Animator.gameObject.activeSelf);
                Assert.Equal("1/2", BattleUIManager.Instance.BattleOption.Wave.text);
                yield return "wait 2";
            }
        }

        // a stage whose music is also one of the battle's sounds, or whose enemy's AI level is beyond its controller's
        // scripts (it takes the last), still loads and fights
        [Fact]
        public void AStageWhoseMusicIsABattleSound_StillLoads()
        {
            // The stage's BGM is changed before the fight starts; the battle must still reach the
            // SBattle state.
            Run(Fight(0, () => GameManager.Instance.GetStage(0).BGM = "audio_title"));
            Assert.Equal("SBattle", Battle.StateProcess.CurrentState);
        }

        [Fact]
        public void AnEnemyWhoseAILevelIsBeyondItsScripts_StillFights()
        {
            // The first unit of wave 0 gets AILevel 5; it must still fight and carry a
            // PandaBehaviour.
            Run(Fight(0, () => GameManager.Instance.GetStage(0).Waves[0].Units[0].AILevel = 5));
            Assert.Equal("SBattle", Battle.StateProcess.CurrentState);
            Assert.NotNull(Battle.Party2[0].GetComponent<Panda.PandaBehaviour>());
        }

        // the arena's walls (GameObstacle): a run for a ground point beyond them stops at the wall
        [Fact]
        public void TheArenaWalls_KeepAUnitInside()
        {
            Run(Lines());

            IEnumerable<string> Lines()
            {
                foreach (string line in Fight(0, calm: true))
                {
                    yield return line;
                }
                // The player stands at x = 50 facing +x. The tap targets the ground point at x =
                // 75, and after 2 s the player's x must equal the bound's max.x exactly.
                Place(Player, new Vector3(50, 0, 0), Vector3.right);
                yield return "wait 1";
                Vector3 beyond = Camera.main.WorldToScreenPoint(new Vector3(75, 0, 0));
                yield return Command("tap", beyond.x, beyond.y);
                yield return "wait 2";
                Assert.Equal(Battle.Bounds.WorldBound.max.x, Player.transform.position.x);
            }
        }

        [Fact]
        public void TheExitButton_AsksThenGoesBackToTheMenu()
        {
            // Run returns the printed output, which includes the ask dialog's text shown by the
            // "screen" line. Loaded lists the battle scene, then the menu scene reached after
            // "click Yes".
            string output = Run(Lines());
            Assert.Contains("GameManager/CommonUI/Ask/Text: Leave the battle? This stage will not be cleared.", output);
            Assert.Equal(new[] { "Scenes/Battle/City", "Scenes/Menu/City" }, Loaded);

            IEnumerable<string> Lines()
            {
                foreach (string line in Fight(0))
                {
                    yield return line;
                }
                yield return "click Exit";
                yield return "screen";
                yield return "click Yes";
                yield return "wait 2";
            }
        }
    }
}
