using System;
using System.Collections.Generic;
using System.Linq;
using Battle.Tests;
using Game;
using UnityEngine;

namespace Skills.Tests
{
    // A stage-1 battle of a caster against its opponent, everyone standing still: a hero caster is the player against the
    // first enemy of the wave; an enemy kind caster heads the wave (its controller's data, its skills locked to its own AI)
    // against the player (P1). A skill is entered as the AI's CheckDoSkill and the auto button enter it: the target's
    // position as the goal, the target itself, a slash line across it, the dash toward it.
    public abstract class SkillTest : BattleTest
    {
        /// <summary>
        /// The order matters: a hero's index here becomes PlayerData.BattleUnit.
        /// </summary>
        static readonly string[] Heroes = { "P1", "P2", "P3", "P4", "P5", "P6" };
        protected UnitController Caster, Target;
        protected int Hp;   // the target's HP when the battle is set

        // the caster (level 1) at the centre facing the target (level 30) `distance` away; the other enemies far aside; then `act`
        protected void Play(string caster, float distance, Func<IEnumerable<string>> act, string wave = "E1", Action setup = null)
        {
            bool hero = Heroes.Contains(caster);
            Run(Lines());

            IEnumerable<string> Lines()
            {
                // A hero caster at level 1 meets a level 30 wave. An enemy caster heads the wave
                // at level 1 against P1 at level 30.
                foreach (string line in Fight(1, () => Setup(hero ? caster : "P1", hero ? wave : caster + " " + wave, hero ? 1 : 30, hero ? 30 : 1, setup), true))
                {
                    yield return line;
                }
                // Caster and Target are set only once the battle has loaded.
                Caster = hero ? Player : Battle.Party2[0];
                Target = hero ? Battle.Party2[0] : Player;
                for (int i = 0; i < Battle.Party2.Count; i++)
                {
                    // The wave is first spread out at z = 30 (x = -20, -10, 0, …) before the
                    // caster and the target are moved in.
                    Place(Battle.Party2[i], 10 * i - 20, 30);
                }
                Place(Caster, 0, 0);
                Place(Target, distance, 0);
                // Hp is read after placing, before act changes anything.
                Hp = Target.Data.CurHp;
                foreach (string line in act())
                {
                    yield return line;
                }
            }
        }

        static void Setup(string hero, string wave, int heroLevel, int level, Action more)
        {
            PlayerData data = GameManager.Instance.PlayerData;
            data.BattleUnit = Array.IndexOf(Heroes, hero);
            data.Player.Level = heroLevel;
            // Every one of the player's skills is unlocked so Cast can enter any of them.
            data.Player.SkillMgr.SkillList.ForEach(s => s.Locked = false);
            GameManager.Instance.GetStage(1).Waves[0].Units = wave.Split(' ').Select(kind =>
            {
                // A missing prefab makes Resources.Load return null, and Instantiate then throws.
                UnitData unit = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Controllers/C" + kind))).GetComponent<ControllerSlot>().Data;
                unit.Level = level;
                unit.SkillMgr.SkillList.ForEach(skill => skill.Locked = true);  // no skill of the AI's own as the battle loads
                return unit;
            }).ToList();
            // The extra setup runs last so it can override the levels and locks set here.
            more?.Invoke();
        }

        // at (x, 0, z) facing the centre (the centre itself faces +x)
        protected static void Place(UnitController u, float x, float z = 0)
        {
            var pos = new Vector3(x, 0, z);
            u.transform.position = u.Visual.transform.position = pos;
            // Looking along -pos faces the origin. A zero look direction has no rotation, hence +x
            // at the centre.
            u.transform.rotation = u.Visual.transform.rotation = Quaternion.LookRotation(pos == Vector3.zero ? Vector3.right : -pos);
        }

        // the caster enters the skill on the target; false: it could not
        protected bool Cast(string skill)
        {
            Vector3 to = Target.transform.position - Caster.transform.position;
            // This gives a horizontal line across the caster-target line, 28 long and centred on
            // the target. With the target at (15,0,0) it runs from (15,0,-14) to (15,0,14).
            Vector3 across = Vector3.Cross(Vector3.up, to).normalized * 14f;
            var state = (SkillBase)Caster.GetState(skill);
            state.StartPos = Target.transform.position + across;
            state.EndPos = Target.transform.position - across;
            state.Targets = new List<UnitController> { Target };
            state.Dir = to;
            state.IsAutoAction = true;
            Caster.GoalPos = Target.transform.position;
            Caster.CurTarget = Target;
            // False means the state machine refused the skill; the fields set above stay set on
            // the state.
            return Caster.ChangeStateImmediately(skill);
        }
    }
}
