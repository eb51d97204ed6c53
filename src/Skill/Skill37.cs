/*
 * Grants the caster a lightning-awakening buff at the skill's level after the scaled trigger time,
 * then consumes the skill. It returns to idle after the scaled exit time while CurBool[0] holds.
 * Interruption needs no cleanup.
 */
using UnityEngine;

namespace Game
{
    public class Skill37 : SkillBase
    {
        public Skill37(UnitController controller, StateProcess owner) : base(owner, controller, "Skill37")
        {
            _useAgi = true;
        }
        public const string ANIM = "Base Layer.Attacks.SpecialAttack2";
        public const float TRIGGER_TIME = 0.26f;
        public const float EXIT_TIME = 0.6f;
        
        public override void SSInterruptedExit(string goalState)
        {
        }
        public override void SStateEnter(string prevState)
        {
            // Units with SoulId S8 play the Skill1 clip instead of ANIM. The trigger and exit
            // timings are the same for both.
            if (mC.Data.SoulId == "S8")
            {
                mC.Visual.Animator.Play("Base Layer.Attacks.Skill1", 0, 0f);
            }
            else
            {
                mC.Visual.Animator.Play(ANIM, 0, 0f);
            }
        }
        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                mC.Data.BuffMgr.AddBuff("BuffLightningAwake", Data.Level, mC);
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
