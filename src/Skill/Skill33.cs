/*
 * Strikes the current target with a blood burst. On entry it turns toward the target and plays the
 * attack clip. At the trigger time it spawns two blood effects and deals damage. If the target
 * carries a blood-sphere buff, part of that damage is fed back through the sphere. Unlike the
 * other exits, this exit waits on Flag(1) and sets CurBool[0] itself before returning to idle.
 */
using UnityEngine;
using PP;

namespace Game
{
    public class Skill33 : SkillBase
    {
        public Skill33(UnitController controller, StateProcess owner) : base(owner, controller, "Skill33")
        {
            _useAgi = true;
        }
        public const string ANIM = "Base Layer.Attacks.Attack4";
        public const float TRIGGER_TIME = 0.3f;
        public const float EXIT_TIME = 0.6f;
        protected PhantomParticle mEffect;

        public override void SStateEnter(string prevState)
        {
            // Reads CurTarget directly, so entry expects a target to be set.
            Vector3 pos = mC.CurTarget.transform.position;
            mC.LookAtPos(pos);
            mC.Visual.Animator.Play(ANIM, 0, 0.0f);
        }
        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo info = mC.Visual.CurStateInfo;
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                GameTool.ReleaseEffectAt("eft_blood_explode|Skill33", mC.CurTarget.Visual.CenterSlot.position);
                GameTool.ReleaseEffectAt("eft_hit_blood_ground_big|Skill33", mC.CurTarget.transform.position + Vector3.up * 0.1f, Quaternion.identity);
                int damage = Damage(mC.CurTarget);
                if (mC.CurTarget.Data.BuffMgr.HasBuff("BuffBloodSphere"))
                {
                    //absorb blood from sphere
                    BuffBloodSphere buff = mC.CurTarget.Data.BuffMgr.GetBuff("BuffBloodSphere").Impl as BuffBloodSphere;
                    // The cast truncates, so with damage 150 and param1 0.33 the sphere returns
                    // 49, not 49.5.
                    int blood = (int)(damage * buff.Data.param1);
                    buff.DoBloodReturn(blood);
                }
                mC.CurTarget.Hurt(mC, damage, mC.Visual.transform.forward, string.Empty, EHitDir.Forward);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
            {
                // Sets the bool that the other skills' exits wait on before this skill leaves for
                // idle.
                mC.State.CurBool[0] = true;
                return "SIdle";
            }
            return mStateName;
        }
    }

}
