/*
 * Links the caster and its current target with a pair of curse buffs. Entering the state faces the
 * target, plays the animation and shows the provoke emotion. A warm effect appears on the caster
 * 0.3 before the trigger. At the trigger the skill is consumed, both buffs are added at the
 * skill's level with the caster as source, and the effect is repeated on the target. The exit
 * needs the scaled exit time and slot 0 of owner.CurBool.
 */
using UnityEngine;
using PP;

namespace Game
{
    /// <summary>
    /// 关联 诅咒
    /// </summary>
    public class Skill65 : SkillBase
    {
        public const string ANIM = "Base Layer.Attacks.Skill";
        public const float TRIGGER_TIME = 0.4f;
        public const float EXIT_TIME = 1.0f;

        PhantomParticle _effect;

        public Skill65(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill65")
        {
            _useAgi = true;
        }

        public override void SSInterruptedExit(string goalState)
        {
            
        }

        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.CurTarget.VisualPos);

            mC.Visual.Animator.Play(ANIM, 0, 0);

            mC.Visual.ShowEmotion(UnitVisual.EEmotion.Provoke, true, true);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // Fires at (0.4 - 0.3) / FixedAnimTime, which is 0.1s at speed 1, under flag index 1,
            // separate from the trigger's index 0.
            if (owner.CurStateElapsedTime > (TRIGGER_TIME - 0.3f) / FixedAnimTime &&
               owner.Flag(1))
            {
                GameTool.ReleaseEffectAt("eft_connect_evil_warm|Skill65", mC.Visual.CenterSlot.position);
            }

            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime &&
                owner.Flag(0))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
                // The target receives the curse buff and the caster receives the sender buff. Both
                // use Data.Level and name the caster as source, so each buff can refer back to the
                // other side.
                mC.CurTarget.Data.BuffMgr.AddBuff("BuffConnectEvil", Data.Level, mC);
                mC.Data.BuffMgr.AddBuff("BuffConnectSender", Data.Level, mC);

                // Same effect as the wind-up, now on the target, showing the link has landed.
                GameTool.ReleaseEffectAt("eft_connect_evil_warm|Skill65", mC.CurTarget.Visual.CenterSlot.position);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime &&
                owner.CurBool[0])
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
