/*
 * Applies a fire-awakening buff to the caster. Entry plays the clip, spawns an aura effect whose
 * playback runs at FixedAnimTime, flashes the caster and spends the skill. The buff is added after
 * the scaled trigger time. On both normal exit and interrupt, the effect stops emitting and its
 * playback rate returns to 1.
 */
using PP;
using UnityEngine;

namespace Game
{
    public class Skill38 : SkillBase
    {
        public Skill38(UnitController controller, StateProcess owner) : base(owner, controller, "Skill38")
        {
            _useAgi = true;
        }
        public const string ANIM = "Base Layer.Attacks.SpecialAttack2";
        public const float TRIGGER_TIME = 1.0f;
        public const float EXIT_TIME = 1.4f;
        protected PhantomParticle _effect;

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }
        public override void SSInterruptedExit(string goalState)
        {
            _effect.StopEmit();
            _effect.PlaybackTime_RunMode = 1f;
        }
        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0f);
            _effect = GameTool.ReleaseEffectAt("eft_fire_awake|Skill38", mC.Visual.transform.position);
            // Matching the effect's rate to FixedAnimTime keeps it in step with the scaled
            // animation.
            _effect.PlaybackTime_RunMode = FixedAnimTime;
            mC.Visual.DoBrightShine(2, 0.3f);
            // Spending at entry means an interrupt before the buff lands still uses the skill.
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
        }
        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                mC.Data.BuffMgr.AddBuff("BuffFireAwake", Data.Level, mC);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.CurBool[0])
            {
                // The rate is reset to 1 because the effect object persists after this state ends.
                _effect.StopEmit();
                _effect.PlaybackTime_RunMode = 1f;
                return "SIdle";
            }
            return mStateName;
        }
    }

}
