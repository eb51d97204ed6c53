/*
 * Casts a timed lightning ring on the current target. Entering the state spends the skill, plays
 * the attack clip, and spawns a ring on the target and a warm-up effect on the caster, both with
 * playback set to FixedAnimTime. Each update keeps the ring on the target's visual and raises the
 * target's WarningFlag just before the blast. At the blast it stuns and damages the target and
 * shakes the camera, then it returns to SIdle. DoExit is shared by the normal finish and by
 * interruption, so the effects are wound down and the flag cleared on either path.
 */
using UnityEngine;

namespace Game
{
    /// <summary>
    /// 绝对领域
    /// </summary>
    public class Skill63 : SkillBase
    {
        public const string ANIM_ATTACK = "Base Layer.Attacks.SpecialAttack1";
        public const float TRIGGER_TIME = 1.2f;
        public const float EXIT_TIME = 1.5f;

        protected PP.PhantomParticle _effect;
        protected PP.PhantomParticle _warmEffect;

        public Skill63(UnitController controller, StateProcess owner):
            base(owner, controller, "Skill63")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);

            mC.LookAtPos(mC.CurTarget.transform.position);
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0f);

            _effect = GameTool.ReleaseEffectAt(
                "eft_lightning_ring_warm|Skill63", mC.CurTarget.transform.position);
            // Effects run at the same rate the state timings are divided by, which keeps them in
            // step with the animation.
            _effect.PlaybackTime_RunMode = FixedAnimTime;

            _warmEffect = GameTool.ReleaseEffectAt(
                "eft_lightning_ring_warm_self|Skill63", mC.transform.position);
            _warmEffect.PlaybackTime_RunMode = FixedAnimTime;

            mC.CurTarget.WarningFlag = false;
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            DoExit();
        }

        void DoExit()
        {
            _effect.StopSmoothly(0.2f);
            // Restores normal playback speed on both effects once the scaled run is over.
            _effect.PlaybackTime_RunMode = 1f;
            _warmEffect.PlaybackTime_RunMode = 1f;

            mC.CurTarget.WarningFlag = false;
        }

        public override string SStateUpdate(StateProcess owner)
        {
            _effect.transform.position = mC.CurTarget.Visual.transform.position;

            // Example: with FixedAnimTime 2 the warning starts after 0.4 s, the blast lands at 0.6
            // s and the exit comes at 0.75 s; the 0.2 s lead before the blast is not scaled.
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime - 0.2f &&
                owner.Flag(1))
            {
                mC.CurTarget.WarningFlag = true;
            }

            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime &&
                owner.Flag(0))
            {
                GameTool.ReleaseEffectAt( "eft_lightning_ring_explode|Skill63",
                    mC.CurTarget.Visual.transform.position);

                mC.CurTarget.Stun(mC, Data.Param1, Damage(mC.CurTarget), Vector3.forward,
                    "eft_hit_blood|Battle", EHitDir.Left, -1f, 0.4f);

                EZCameraShake.CameraShaker.Instance.StartShake(EXIT_TIME, 16f, 0f, 0f, 1f);

                mC.CurTarget.WarningFlag = false;
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
            {
                DoExit();
                return "SIdle";
            }

            return mStateName;
        }
    }
}
