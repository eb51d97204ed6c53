/*
 * Tests for buffs in scripted battles. Each test hands SkillTest's Play a local iterator, Act,
 * whose yielded lines such as "wait 2" are the script to run. Act fills captured locals as the
 * battle runs, and the test asserts on them after Play returns. Stat reads a named UnitData
 * property by reflection, so the cases can name the stat each buff changes.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

namespace Skills.Tests
{
    // The buffs the skills, items and unit data give, as the units carrying them show it.
    public class BuffTests : SkillTest
    {
        /// <summary>
        /// The boxed value is unboxed as float, so the named getter must exist and return a float,
        /// or the call throws.
        /// </summary>
        static float Stat(UnitController u, string getter) { return (float)typeof(UnitData).GetProperty(getter).GetValue(u.Data); }

        // on the caster (and its mates in reach, not the far one) for the buff's Life, its stat in UnitData's getter; then gone
        [Theory]
        [InlineData("P2", "Skill12", "BuffSoulShield", "DamageCut", false)]
        [InlineData("P4", "Skill16", "BuffIceShield", "DamageCut", false)]
        [InlineData("P5", "Skill31", "BuffLightningSword", "AnimSpeedMultiplier", false)]
        [InlineData("P1", "Skill37", "BuffLightningAwake", "DamageAddition", false)]
        [InlineData("P3", "Skill38", "BuffFireAwake", "AnimSpeedMultiplier", false)]
        [InlineData("P6", "Skill39", "BuffBloodAwake", "CDReduction", false)]
        [InlineData("E17", "Skill72", "BuffFireRecover", "DamageAddition", false)]
        [InlineData("E26", "Skill44", "BuffPowerupRed", "DamageAddition", true)]
        [InlineData("E7", "Skill73", "BuffPowerupGreen", "DamageCut", true)]
        public void SelfAndPartyBuffs_LastTheirLife_WithTheirStat(string caster, string skill, string buff, string getter, bool party)
        {
            var holders = new List<UnitController>();
            UnitController far = null;
            float stat = 0, buffed = 0, after = 0;
            bool held = false, gone = false;
            Play(caster, 15, Act, "E1 E4");
            Assert.True(held);
            Assert.True(buffed > stat);
            Assert.True(gone);
            Assert.Equal(stat, after);

            // Records the stat before the cast, checks after 2 s that every holder has the buff
            // and the far unit does not, then waits the buff's own Life plus 1 s before checking
            // that the buff is gone and the stat is back.
            IEnumerable<string> Act()
            {
                holders.Add(Caster);
                if (party)
                {
                    // In party cases, the caster's second mate is placed near the caster and the
                    // third is kept as the unit that must not receive the buff.
                    holders.Add(Battle.Party2[1]);
                    Place(holders[1], 0, 6);
                    far = Battle.Party2[2];
                }
                stat = Stat(Caster, getter);
                Cast(skill);
                yield return "wait 2";
                held = holders.All(u => u.Data.BuffMgr.HasBuff(buff)) && (far == null || !far.Data.BuffMgr.HasBuff(buff));
                buffed = Stat(Caster, getter);
                yield return Command("wait", Caster.Data.BuffMgr.GetBuff(buff).Life + 1);
                gone = holders.All(u => !u.Data.BuffMgr.HasBuff(buff));
                after = Stat(Caster, getter);
            }
        }

        // born buffs at level 3: the player's from its artifact, an enemy's from its unit data; on the holder's hits, or on
        // the hits it takes (the animators' hurt events of P1's and the enemies' first attack)
        [Theory]
        [InlineData("Item4", "BornBuffIronSkin")]
        [InlineData("Item5", "BornBuffLifeSteal")]
        [InlineData("Item6", "BornBuffReflection")]
        [InlineData("P18", "BornBuffAutoBlock")]
        [InlineData("E9", "BornBuffFireAdd")]
        [InlineData("E13", "BornBuffFrostAdd")]
        public void BornPassives_ActOnTheHitsOfTheirHolder(string holder, string buff)
        {
            // Item cases are played as P1 carrying the artifact. The defending buffs act on hits
            // their holder takes, so for those the opponent does the hitting.
            bool item = holder.StartsWith("Item"), defends = buff == "BornBuffIronSkin" || buff == "BornBuffReflection" || buff == "BornBuffAutoBlock";
            var states = new List<string>();
            int seen = 0, hits = 0;
            Play(item ? "P1" : holder, 6, Act, setup: () =>
            {
                UnitData player = GameManager.Instance.PlayerData.Player, enemy = GameManager.Instance.GetStage(1).Waves[0].Units[0];
                player.Level = item ? 40 : 20;
                enemy.Level = 20;
                if (item)
                {
                    player.ItemMgr.ItemList.Add(new ItemData { PrefId = holder, Level = 3 });
                }
                else
                {
                    // The enemy's unit data must already list this born buff, because Find returns
                    // null otherwise and setting Level would throw.
                    enemy.BuffMgr.BuffList.Find(b => b.PrefId == buff).Level = 3;
                }
            });
            // Iron skin passes if fewer hurt states are seen than hits that cost HP. Auto block
            // passes if an SAutoBlock state appears. Every other buff passes if its effect was
            // seen at least once.
            Assert.True(buff == "BornBuffIronSkin" ? states.Count(s => s == "SHurt") < hits
                : buff == "BornBuffAutoBlock" ? states.Contains("SAutoBlock") : seen > 0, seen + " " + hits);

            IEnumerable<string> Act()
            {
                UnitController enemy = Battle.Party2[0];
                UnitController h = item ? Player : enemy, o = item ? enemy : Player;
                UnitController hitter = defends ? o : h, hit = defends ? h : o;
                Player.Data.NoTakeDamage = !item && !defends;   // the enemy's fire and frost need no lost HP
                // Twenty rounds, each resetting positions and HP. The hitter is put at half HP so
                // life steal can raise it and reflection can lower it. The attack animation plays
                // from its start while Watch records the hit unit's states for 0.8 s.
                for (int i = 0; i < 20; i++)
                {
                    Place(Player, 0);
                    Place(enemy, 6);
                    hit.Data.CurHp = hit.Data.MaxHP;
                    hitter.Data.CurHp = hitter.Data.MaxHP / 2;
                    hitter.Visual.Animator.Play("Base Layer.Attacks.Attack1", 0, 0f);
                    foreach (string line in Watch(hit, states, new[] { "wait 0.8" }))
                    {
                        yield return line;
                    }
                    // A hit counts when the hit unit ends the round below its maximum HP.
                    hits += hit.Data.CurHp < hit.Data.MaxHP ? 1 : 0;
                    bool acted = buff == "BornBuffReflection" ? hitter.Data.CurHp < hitter.Data.MaxHP / 2
                        : buff == "BornBuffLifeSteal" ? hitter.Data.CurHp > hitter.Data.MaxHP / 2
                        : hit.Data.BuffMgr.HasBuff(buff == "BornBuffFireAdd" ? "BuffFire" : "BuffFreeze");
                    seen += acted ? 1 : 0;
                }
            }
        }

        // on the first enemy at half its HP, from the player
        [Theory]
        [InlineData("BuffPoison", -1)]
        [InlineData("BuffPoison2", -1)]
        [InlineData("BuffBleeding", -1)]
        [InlineData("BuffFire", -1)]
        [InlineData("BuffHealing", 1)]
        [InlineData("BuffFireRecover", 1)]
        [InlineData("BornBuffLifeRegeneration", 1)]
        public void DamageAndHealOverTime_MoveTheHolderHp(string buff, int sign)
        {
            int hp = 0;
            Play("P1", 10, Act, setup: () => GameManager.Instance.PlayerData.Player.Level = 30);
            Assert.Equal(sign, System.Math.Sign(Target.Data.CurHp - hp));

            IEnumerable<string> Act()
            {
                // The unit starts at half HP, so the 3.2 s wait can show either a loss or a gain,
                // and the sign of the change must match the case.
                Target.Data.CurHp = hp = Target.Data.MaxHP / 2;
                Target.Data.BuffMgr.AddBuff(buff, 0, Player);
                yield return "wait 3.2";
            }
        }

        // the spheres' buffs (bleeding and frost on the opponent, healing on the caster's mate) only while inside, until the sphere ends
        [Theory]
        [InlineData("E19", "Skill49", "BuffBleeding", false)]
        [InlineData("E28", "Skill76", "BuffFreezeSphere", false)]
        [InlineData("E19", "Skill48", "BuffHealing", true)]
        public void AuraBuffs_AreHeldOnlyInsideTheirSphere(string caster, string skill, string buff, bool mate)
        {
            var held = new List<bool>();
            Play(caster, 8, Act);
            Assert.Equal(new[] { true, false, true, false }, held);

            // The unit is placed inside at x = 8, then outside at 35, then inside again, checked
            // after 1.5 s each time. Waiting the skill's Param1 afterwards must leave the buff
            // gone, giving true, false, true, false.
            IEnumerable<string> Act()
            {
                UnitController u = mate ? Battle.Party2[1] : Target;
                Place(u, 8);
                Cast(skill);
                foreach (float x in new[] { 8f, 35f, 8f })
                {
                    Place(u, x);
                    yield return "wait 1.5";
                    held.Add(u.Data.BuffMgr.HasBuff(buff));
                }
                yield return Command("wait", Caster.Data.SkillMgr.GetSkillData(skill).Param1);
                held.Add(u.Data.BuffMgr.HasBuff(buff));
            }
        }

        // three blood balls link their spheres around the enemy; the blood strike then returns the enemy's blood to P6
        [Fact]
        public void TheBloodSphereStack_LinksAtThree_AndReturnsBlood()
        {
            var linked = new List<bool>();
            int hp = 0;
            Play("P6", 12, Act);
            Assert.Equal(new[] { false, false, true, false }, linked);
            Assert.True(Player.Data.CurHp > hp);

            // Three casts of Skill32 must leave the sphere unlinked after the first two and linked
            // after the third. The Skill33 strike then unlinks it and must raise P6's HP above the
            // half it was set to.
            IEnumerable<string> Act()
            {
                for (int i = 0; i < 3; i++)
                {
                    Target.Data.CurHp = Target.Data.MaxHP;
                    Cast("Skill32");
                    yield return "wait 1.5";
                    linked.Add(((BuffBloodSphere)Target.Data.BuffMgr.GetBuff("BuffBloodSphere").Impl).IsConnected);
                }
                Player.Data.CurHp = hp = Player.Data.MaxHP / 2;
                Cast("Skill33");
                yield return "wait 2";
                linked.Add(((BuffBloodSphere)Target.Data.BuffMgr.GetBuff("BuffBloodSphere").Impl).IsConnected);
            }
        }
    }
}
