/*
 * Throws one crescent missile straight ahead. Entering the state faces the goal position and plays
 * the attack. At the scaled trigger time, one of two missile prefabs is chosen by unit prefab id,
 * placed at the center slot facing forward, and set to collide with the enemy party. It is then
 * activated with this skill's data and the skill is consumed. Leaving the state depends only on
 * the scaled exit time.
 */
using UnityEngine;

namespace Game
{
    /// <summary>
    /// 嗜血弦月
    /// </summary>
    public class Skill67 : SkillBase
    {
        public const string ANIM_ATTACK1 = "Base Layer.Attacks.Attack2";

        public const float TRIGGER_TIME = 0.4f;
        /// <summary>
        /// Both times are divided by FixedAnimTime. At speed 1 the missile leaves at 0.4s and the
        /// state ends at 1s.
        /// </summary>
        public const float EXIT_TIME = 1f;

        public Skill67(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill67")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);

            mC.Visual.Animator.Play(ANIM_ATTACK1);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime &&
                owner.Flag(0))
            {
                MissileController missile = null;
                // Prefab E31 gets the first missile and every other prefab gets the second.
                if (mC.Data.PrefId == "E31")
                {
                    missile = ResourceCache.Pool.GetObject(
                        "eft_blood_moon_missile|Skill67", true).GetComponent<MissileController>();
                }
                else
                {
                    missile = ResourceCache.Pool.GetObject(
                        "eft_blood_moon_missile2|Skill67", true).GetComponent<MissileController>();
                }

                // The forward offset is multiplied by 0, so the missile starts exactly at the
                // center slot.
                missile.transform.position = mC.Visual.CenterSlot.position + 
                    mC.Visual.transform.forward * 0f;
                missile.CollisionParty = mC.EnemyTag;
                missile.transform.rotation = Quaternion.LookRotation(mC.Visual.transform.forward);

                // The second argument to GetSkillData is false here, as in the other missile
                // skills.
                missile.Activate(mC.Data.SkillMgr.GetSkillData(mStateName, false), true);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            // Unlike Skill62, 64, 65 and 68, there is no CurBool[0] check, so time alone ends the
            // state.
            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
