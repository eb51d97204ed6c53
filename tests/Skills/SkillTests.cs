using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

namespace Skills.Tests
{
    // Each family of skills in a battle: the caster enters the skill, its opponent shows the result in its data.
    public class SkillTests : SkillTest
    {
        // the hurt events of the combos' animator states (the P4 soul's ice punches, P5's swords, the knight, the
        // berserker's fire punches, the brute, the joker's slashes, the enemies' swing and the archer's shot)
        [Theory]
        [InlineData("P1", "Skill6")]
        [InlineData("P3", "Skill18")]
        [InlineData("P5", "Skill28")]
        [InlineData("P4", "Skill42")]
        [InlineData("P18", "Skill58")]
        [InlineData("E20", "Skill69")]
        [InlineData("P21", "Skill77")]
        [InlineData("P22", "Skill80")]
        [InlineData("E1", "Skill9")]
        [InlineData("E8", "Skill59")]
        public void Combos_AndBasicAttacks_HurtThroughTheAnimatorsEvents(string caster, string skill)
        {
            Play(caster, 8, Act);
            Assert.True(Target.Data.CurHp < Hp);

            IEnumerable<string> Act()
            {
                // the joker's slashes cut at random heights: again until one hits
                for (int i = 0; i < 8 && Target.Data.CurHp == Hp; i++)
                {
                    Cast(skill);
                    yield return "wait 4";
                }
            }
        }

        // a combo stunned midway leaves the animator's Combo flag off, so no combo chains on afterwards
        [Theory]
        [InlineData("E20", "Skill69")]
        [InlineData("P21", "Skill77")]
        public void Combos_StunnedMidway_ChainNoMore(string caster, string skill)
        {
            Play(caster, 8, Act);
            // Half a second into a 2 s stun, the caster must still be stunned.
            Assert.Equal("SStunned", Caster.State.CurrentState);
            Assert.False(Caster.Visual.Animator.GetBool("Combo"));

            IEnumerable<string> Act()
            {
                Cast(skill);
                yield return "wait 0.3";
                Caster.Stun(Target, 2, 0, Vector3.forward);
                yield return "wait 0.5";
            }
        }

        // the first enemy in the missile's way is hit and gets its buff; the one behind only if the missile flies through
        [Theory]
        [InlineData("P4", "Skill14", "BuffFreeze", false)]
        [InlineData("P3", "Skill20", "BuffFire", true)]
        public void Projectiles_HitTheFirstEnemyInTheirWay_AndAddTheirBuff(string caster, string skill, string buff, bool through)
        {
            UnitController behind = null;
            int behindHp = 0;
            // The hero's wave E1 E4 gives E1 as the target at 12 and E4 as the unit behind it.
            Play(caster, 12, Act, "E1 E4");
            Assert.True(Target.Data.CurHp < Hp);
            Assert.True(Target.Data.BuffMgr.HasBuff(buff));
            Assert.Equal(through, behind.Data.CurHp < behindHp);

            IEnumerable<string> Act()
            {
                behind = Battle.Party2[1];
                Place(behind, 24);
                behindHp = behind.Data.CurHp;
                Cast(skill);
                yield return "wait 1.5";
            }
        }

        // a missile that ends on its hit (P4's ice missile) hurts one enemy only: not one beside the target in the same
        // frame, nor one behind the target it kills
        [Theory]
        [InlineData(12, 2, false)]
        [InlineData(24, 0, true)]
        public void AMissileThatEndsOnItsHit_HurtsOneEnemyOnly(float x, float z, bool kill)
        {
            UnitController other = null;
            int otherHp = 0;
            Play("P4", 12, Act, "E1 E4");
            Assert.True(kill ? Target.IsDead : Target.Data.CurHp < Hp);
            Assert.Equal(otherHp, other.Data.CurHp);

            IEnumerable<string> Act()
            {
                other = Battle.Party2[1];
                Place(other, x, z);
                otherHp = other.Data.CurHp;
                // One HP makes the missile's hit a kill.
                Target.Data.CurHp = kill ? 1 : Hp;
                Cast("Skill14");
                yield return "wait 1.5";
            }
        }

        // a missile flies as far in a time at 60 frames a second as at the host's 30 (a little further later, speeding up)
        [Fact]
        public void AMissile_FliesAsFastAtAnyFrameRate()
        {
            var moved = new List<float>();
            Play("P4", 12, Act);
            // Both legs cover 0.2 s. The second leg comes later, so the missile's speeding up lets
            // it go up to 30 % further.
            Assert.InRange(moved[1] / moved[0], 1f, 1.3f);

            IEnumerable<string> Act()
            {
                Cast("Skill14");
                // The target is put behind the caster so the missile flies on without hitting it.
                Place(Target, -20);
                yield return "wait 1.5";
                // Single throws unless exactly one missile is in the scene.
                Transform missile = Object.FindObjectsOfType<MissileController>().Single().transform;
                foreach (int frames in new[] { 6, 12 })
                {
                    Vector3 from = missile.position;
                    // Six steps of 1/30 s, then twelve steps of 1/60 s.
                    for (int i = 0; i < frames; i++) Engine.Step(0.2f / frames);
                    moved.Add((missile.position - from).magnitude);
                }
            }
        }

        [Theory]
        [InlineData("P2", "Skill2")]
        [InlineData("P6", "Skill33")]
        [InlineData("E17", "Skill40")]
        [InlineData("E29", "Skill63")]
        public void InstantStrikes_HurtTheTarget(string caster, string skill)
        {
            // The wait is given only when the skill was entered; a refused cast leaves the HP
            // unchanged and fails.
            Play(caster, 20, () => new[] { Cast(skill) ? "wait 2" : "" });
            Assert.True(Target.Data.CurHp < Hp);
        }

        // the lightning ring (Skill63) of a caster slowed (frozen) below 0.8 still explodes and stuns
        [Fact]
        public void Skill63_OfASlowedCaster_StillStuns()
        {
            var states = new List<string>();
            Play("E29", 20, Act);
            Assert.Contains("SStunned", states);

            IEnumerable<string> Act()
            {
                // A level 1 freeze from the target slows the caster.
                Caster.Data.BuffMgr.AddBuff("BuffFreeze", 1, Target);
                Cast("Skill63");
                return Watch(Target, states, new[] { "wait 3" });
            }
        }

        // around the caster (or in front of it): the opponent is stunned, frozen or poisoned
        [Theory]
        [InlineData("E34", "Skill43", "SStunned")]
        [InlineData("E34", "Skill22", "SStunned")]
        [InlineData("P21", "Skill79", "SStunned")]
        [InlineData("E26", "Skill56", "SStunned")]
        [InlineData("E13", "Skill54", "SFreezed")]
        [InlineData("E2", "Skill26", "BuffPoison")]
        [InlineData("E6", "Skill51", "BuffPoison2")]
        public void AreaBursts_StunFreezeOrPoisonTheOpponent(string caster, string skill, string status)
        {
            var states = new List<string>();
            bool buffed = false;
            Play(caster, 8, Act);
            Assert.True(Target.Data.CurHp < Hp);
            // Statuses named Buff… are checked on the target's buffs; the others among the states
            // seen while watching.
            Assert.True(status.StartsWith("Buff") ? buffed : states.Contains(status), string.Join(" ", states));

            IEnumerable<string> Act()
            {
                Cast(skill);
                foreach (string line in Watch(Target, states, new[] { "wait 1.5" }))
                {
                    yield return line;
                }
                buffed = Target.Data.BuffMgr.HasBuff(status);
            }
        }

        // P5's circle slash (Skill7) at close range: each enemy in the circle takes the damage of its own damage cut
        [Fact]
        public void Skill7_HurtsEachEnemyInItsCircleByItsOwnDamageCut()
        {
            UnitController other = null;
            int otherHp = 0, damage = 0;
            Play("P5", 8, Act, "E1 E4");
            Assert.Equal(damage, otherHp - other.Data.CurHp);

            IEnumerable<string> Act()
            {
                other = Battle.Party2[1];
                Place(other, 0, 8);
                // The green power-up raises the other enemy's damage cut, so its damage differs
                // from that of an unbuffed unit.
                other.Data.BuffMgr.AddBuff("BuffPowerupGreen", 1, other);
                otherHp = other.Data.CurHp;
                // The expected damage is worked out with the buff already on, before the cast.
                damage = Caster.Data.SkillMgr.GetSkillData("Skill7").CalculateDamage(other);
                Cast("Skill7");
                yield return "wait 1";
            }
        }

        // the opponent in the line is hurt, an enemy beside the caster is not
        [Theory]
        [InlineData("P2", "Skill3")]
        [InlineData("P6", "Skill34")]
        [InlineData("P4", "Skill15")]
        [InlineData("P2", "Skill4")]
        [InlineData("P2", "Skill30")]
        [InlineData("E2", "Skill23")]
        [InlineData("E30", "Skill46")]
        [InlineData("E13", "Skill52")]
        public void LinesAndLasers_HurtWhatIsInTheirLine(string caster, string skill)
        {
            UnitController beside = null;
            int besideHp = 0;
            Play(caster, 15, Act, "E1 E4");
            Assert.True(Target.Data.CurHp < Hp);
            Assert.Equal(besideHp, beside.Data.CurHp);

            IEnumerable<string> Act()
            {
                // With a hero caster this is E4. With an enemy caster, whose wave is the caster,
                // E1 and E4, it is E1.
                beside = Battle.Party2.First(u => u != Caster && u != Target);
                // (0, 20) stands beside the caster, off the line toward the target at (15, 0).
                Place(beside, 0, 20);
                besideHp = beside.Data.CurHp;
                Cast(skill);
                yield return "wait 3";
            }
        }

        // the ice wave (Skill52) stunned before its trigger (no effect of its own yet) is stunned all the same
        [Fact]
        public void Skill52_StunnedBeforeItsTrigger_IsStunned()
        {
            Play("E13", 15, Act);
            Assert.Equal("SStunned", Caster.State.CurrentState);

            IEnumerable<string> Act()
            {
                Cast("Skill52");
                // One tenth of a second, before the wave's trigger.
                yield return "wait 0.1";
                Caster.Stun(Target, 2, 0, Vector3.forward);
                yield return "wait 0.5";
            }
        }

        // P2's ground slash (Skill3) shows its sword at the middle of its line (Cast's line is centred on the target)
        [Fact]
        public void Skill3_ShowsItsSwordAtTheLinesMiddle()
        {
            Vector3 at = Vector3.zero;
            Play("P2", 15, Act);
            // Within 1 of the target, since Cast's line is centred on it.
            Assert.True((at - Target.transform.position).magnitude < 1, at.ToString());

            IEnumerable<string> Act()
            {
                Cast("Skill3");
                yield return "wait 0.4";
                at = Object.FindObjectsOfType<PP.PhantomParticle>().Single(p => p.name == "eft_slash_sword").transform.position;
            }
        }

        // the auto button's ground slash (P2's only skill left) cuts along a line across the enemy, 4 above the ground
        [Fact]
        public void TheAutoButtonsGroundSlash_HitsTheEnemyOnItsLine()
        {
            Play("P2", 15, Act);
            Assert.True(Target.Data.CurHp < Hp);

            IEnumerable<string> Act()
            {
                // Every other skill is drained to an empty gauge; this loops until Consume brings
                // each one to 0.
                Player.Data.SkillMgr.SkillList.ForEach(s => { while (s.PrefId != "Skill3" && s.CurGauge > 0) s.Consume(); });
                // The paused target stands still where it was placed.
                Target.Data.AIPaused = true;
                Target.SetMode(UnitController.EMode.Auto);     // the auto button picks no unit that stands out of play
                yield return "click AutoButton";
                yield return "wait 1";
            }
        }

        [Theory]
        [InlineData("P1", "Skill5")]
        [InlineData("P22", "Skill17")]
        [InlineData("P1", "Skill8")]
        [InlineData("P1", "Skill11")]
        [InlineData("P5", "Skill29")]
        [InlineData("E24", "Skill61")]
        [InlineData("P3", "Skill70")]
        [InlineData("P21", "Skill78")]
        public void DashesAndBlinks_MoveTheCaster(string caster, string skill)
        {
            Play(caster, 15, () => new[] { Cast(skill) ? "wait 2" : "" });
            // The caster started at the origin, so more than 5 away means it moved.
            Assert.True(Caster.transform.position.magnitude > 5, Caster.transform.position.ToString());
        }

        // P1's lightning dash (Skill8) of a slowed (frozen) caster sets off from where it stands: no frame carries it a
        // quarter of its way
        [Fact]
        public void Skill8_OfASlowedCaster_DashesFromWhereItStands()
        {
            var at = new List<Vector3>();
            Play("P1", 15, Act);
            float way = (at.Last() - at.First()).magnitude;
            Assert.True(way > 30, way.ToString());
            // No step between two recorded frames may be a quarter or more of the whole way.
            Assert.All(at.Zip(at.Skip(1), (a, b) => (b - a).magnitude), step => Assert.True(step < way / 4, step + " of " + way));

            IEnumerable<string> Act()
            {
                Caster.Data.BuffMgr.AddBuff("BuffFreeze", 1, Target);
                Cast("Skill8");
                System.Action look = () => at.Add(Caster.Visual.transform.position);
                // The position is recorded before each frame. The handler is removed afterwards so
                // it does not stay on Engine's BeforeFrame event.
                Engine.BeforeFrame += look;
                yield return "wait 2";
                Engine.BeforeFrame -= look;
            }
        }

        // the caster keeps spinning (hurting the opponent) or recovering (healing itself) for seconds
        [Theory]
        [InlineData("E20", "Skill53")]
        [InlineData("E31", "Skill66")]
        [InlineData("E13", "Skill55")]
        public void Channels_LastAndWorkWhileTheyLast(string caster, string skill)
        {
            string state = null;
            int hp = 0;
            Play(caster, 8, Act);
            Assert.Equal(skill, state);
            // Skill55 heals the caster from half HP; the others must hurt the target.
            Assert.True(skill == "Skill55" ? Caster.Data.CurHp > hp : Target.Data.CurHp < Hp);

            IEnumerable<string> Act()
            {
                // Half HP leaves room for the heal to show.
                Caster.Data.CurHp = hp = Caster.Data.MaxHP / 2;
                Cast(skill);
                yield return "wait 3";
                state = Caster.State.CurrentState;
            }
        }

        // the controllers the skills leave in the field: the sword cyclone, the fire and lightning storms (their
        // particles' collision), the lightning field, the fire crack; the time distortion of all the enemies
        [Theory]
        [InlineData("P5", "Skill27")]
        [InlineData("E9", "Skill36")]
        [InlineData("E30", "Skill62")]
        [InlineData("E30", "Skill64")]
        [InlineData("E20", "Skill71")]
        [InlineData("P6", "Skill35")]
        public void ZoneControllers_HurtTheOpponentInTheirZone(string caster, string skill)
        {
            Play(caster, 8, () => new[] { Cast(skill) ? "wait 6" : "" });
            // The time distortion must be on every unit of the enemy party, not on the target
            // alone.
            Assert.True(skill == "Skill35" ? Battle.Party2.All(u => u.Data.BuffMgr.HasBuff("BuffTimeDistortion")) : Target.Data.CurHp < Hp);
        }

        // the summoned units join the caster's party and fight; no more than the skill's cap stand at once
        [Theory]
        [InlineData("E5", "Skill25", "unit_e3_worm")]
        [InlineData("E15", "Skill41", "_zombie")]
        [InlineData("E7", "Skill50", "unit_e6_snake")]
        [InlineData("P22", "Skill57", "_bunny")]
        [InlineData("P18", "Skill74", "unit_p19_phantomking")]
        public void Summons_JoinTheCastersParty_UpToTheirCap(string caster, string skill, string unit)
        {
            bool last = true;
            int cap = 0;
            Play(caster, 15, Act);
            List<UnitController> summoned = Battle.Party2.Where(u => u.name.Contains(unit)).ToList();
            Assert.Equal(cap, summoned.Count);
            // One cast more than the cap was made, and that last one must be refused.
            Assert.False(last);
            // The summons fight on the caster's side, against the player.
            Assert.All(summoned, u => Assert.Same(Player, u.Enemy));

            IEnumerable<string> Act()
            {
                // The player cannot die while the summons keep attacking it.
                Player.Data.NoTakeDamage = true;
                // Param1 is read as the cap, truncated to a whole number.
                cap = (int)Caster.Data.SkillMgr.GetSkillData(skill).Param1;
                for (int i = 0; i <= cap; i++)
                {
                    last = Cast(skill);
                    yield return "wait 3";
                }
            }
        }

        // the joker's slashes (Skill80) cut through the target and leave its own party standing there unhurt
        [Fact]
        public void Skill80_LeavesTheCastersOwnPartyUnhurt()
        {
            UnitController ally = null;
            int hp = 0;
            Play("P22", 8, Act);
            Assert.True(Target.Data.CurHp < Hp);
            Assert.Equal(hp, ally.Data.CurHp);

            IEnumerable<string> Act()
            {
                ally = Battle.Party2[1];
                // The ally stands on the target's spot, in the slashes' way.
                Place(ally, 8);
                hp = ally.Data.CurHp;
                for (int i = 0; i < 8 && Target.Data.CurHp == Hp; i++)
                {
                    Cast("Skill80");
                    yield return "wait 4";
                }
            }
        }

        // the joker's passive: the first hit finds it gone elsewhere, the next one lands
        [Fact]
        public void Skill81_DodgesAHit_ThenTheNextLands()
        {
            int hp = 0;
            // Setup locks the wave's skills, so they are unlocked again for the joker's passive to
            // work.
            Play("P1", 8, Act, "P22", () => GameManager.Instance.GetStage(1).Waves[0].Units[0].SkillMgr.SkillList.ForEach(s => s.Locked = false));
            // The first hit must leave the joker's HP untouched.
            Assert.Equal(Hp, hp);
            Assert.True(Target.Data.CurHp < Hp);

            IEnumerable<string> Act()
            {
                Cast("Skill6");
                yield return "wait 1";
                hp = Target.Data.CurHp;
                Assert.NotEqual(new Vector3(8, 0, 0), Target.transform.position);
                // The joker is put back in reach for the second hit.
                Place(Target, 8);
                yield return "wait 1";
                Cast("Skill6");
                yield return "wait 1";
            }
        }
    }
}
