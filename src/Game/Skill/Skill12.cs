/*
 * Casts a soul shield on the unit itself. The clip starts partway in, the buff is added at the
 * skill's level at the scaled trigger time and the skill is consumed. The state returns to idle
 * after the scaled exit time.
 */
using UnityEngine;

namespace Game
{
	public class Skill12 : SkillBase
	{
        public const string ANIM = "Base Layer.Attacks.SpecialAttack1";
        public const float TRIGGER_TIME = 0.1f;
        public const float EXIT_TIME = 0.8f;

        public Skill12(UnitController controller, StateProcess owner) : base(owner, controller, "Skill12")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            // The third argument is a normalized start time, so the clip begins a fifth of the way
            // through.
            mC.Visual.Animator.Play(ANIM, 0, 0.2f);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo animState = mC.Visual.CurStateInfo;
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                mC.Data.BuffMgr.AddBuff("BuffSoulShield", Data.Level, mC);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
