/*
 * Grants the caster a lightning-sword buff. It plays the special-attack clip from the start, adds
 * the buff at the skill's level once the scaled trigger time passes, consumes the skill and
 * returns to idle after the exit time. Whether it can be interrupted is left to
 * SState.Interruptable.
 */
using UnityEngine;

namespace Game
{
    public class Skill31 : SkillBase
    {
        public Skill31(UnitController controller, StateProcess owner) : base(owner, controller, "Skill31")
        {
            _useAgi = true;
        }
        public const string ANIM = "Base Layer.Attacks.SpecialAttack1";
        public const float TRIGGER_TIME = 0.4f;
        public const float EXIT_TIME = 0.6f;
        public override void SSInterruptedExit(string goalState)
        {
        }
        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }
        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0.0f);
        }
        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                // The caster is both the receiver and the source of the buff.
                mC.Data.BuffMgr.AddBuff("BuffLightningSword", Data.Level, mC);
                // Consuming here means an interruption before 0.4 scaled seconds leaves the skill
                // unspent.
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.CurBool[0])
            {
                return "SIdle";
            }
            return mStateName;
        }
    }

}
