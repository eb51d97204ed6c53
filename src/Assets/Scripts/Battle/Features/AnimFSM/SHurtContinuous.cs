/*
 * Holds a unit in a sustained hurt pose for ContinuousTime seconds. Entry stops movement, plays
 * the hit clip and detaches the visual from the controller. It also starts a DOTween position
 * shake and spawns ContinuousEffect at the body centre. Updates pause the animator once the clip
 * is 30% through. When time runs out, DoExit unpauses, reattaches the visual and fades the effect,
 * then SIdle follows. Only SDead, SStunned and SFreezed may interrupt, and that path also kills
 * the shake.
 */
using DG.Tweening;
using PP;
using UnityEngine;
namespace Game
{

    public class SHurtContinuous : SState
    {
        /// <summary>
        /// Effect key read on entry, so it must be set before this state is entered.
        /// </summary>
        public string ContinuousEffect;

        public const string ANIM_HURT = "Base Layer.Reactions.LightHit";
        protected float _elapsedTime = 0.0f;

        /// <summary>
        /// Sets both the state's length and the shake duration, so the tween normally ends as the
        /// state does.
        /// </summary>
        public float ContinuousTime = 0.5f;
        protected PhantomParticle _continuousEffect;
        protected Tweener _shake;

        public SHurtContinuous(UnitController controller, StateProcess owner)
            : base(owner, controller, "SHurtContinuous")
        {


        }

        public override bool SStateReset()
        {
            mC.Visual.Animator.Play(ANIM_HURT, 0, 0f);
            _elapsedTime = 0f;
            return true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Move(Vector3.zero);

            mC.Visual.Animator.Play(ANIM_HURT, 0, 0f);

            mC.Visual.SyncToController = false;

            // The shake moves only on X and Z at strength 1, with vibrato 60 and randomness 90, no
            // snapping and a fade-out. It runs on the detached visual, which is why syncing is
            // turned off above.
            _shake = mC.Visual.transform.DOShakePosition(ContinuousTime, new Vector3(1f, 0f, 1f),
                60, 90, false, true);

            _continuousEffect = GameTool.ReleaseEffectAt(ContinuousEffect, mC.Visual.CenterSlot.position);
            _elapsedTime = 0f;
        }

        private void DoExit()
        {
            mC.Visual.PauseAnimation(false);
            mC.Visual.SyncToController = true;
            // The effect is stopped only when the release returned an instance.
            if (_continuousEffect != null)
            {
                _continuousEffect.StopSmoothly(0.3f);
            }
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            if (goalState == "SDead" || goalState == "SStunned" || goalState == "SFreezed")
            {
                return true;
            }
            return false;
        }

        public override void SSInterruptedExit(string goalState)
        {
            // An interruption can arrive before the tween ends. Killing it stops it from moving
            // the visual after sync is restored.
            _shake.Kill();
            DoExit();
        }

        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo info = mC.Visual.CurStateInfo;
            _elapsedTime += Time.deltaTime;
            // Both conditions are needed: the clip must be the hurt clip and past 30%. The pause
            // then holds that frame until DoExit unpauses.
            if (info.IsName(ANIM_HURT) && info.normalizedTime > 0.3f)
            {
                mC.Visual.PauseAnimation(true);
            }
            if (_elapsedTime > ContinuousTime)
            {
                DoExit();
                return "SIdle";
            }
            return mStateName;
        }
    }
}
