/*
 * Holds a unit stunned for Duration seconds. Entry plays the hit reaction, sets the animator's
 * Stunned bool, shows a stun status icon and plays a sound. The update counts frame time; once
 * past Duration it clears the bool, hides the icon and returns to idle.
 */
using UnityEngine;

namespace Game
{
	public class SStunned : SState
	{
        public const string ANIM_HURT = "Base Layer.Reactions.LightHit";
        protected float _elapsedTime = 0f;
        protected UIStatus _uiStatus;

        public float Duration = 4f;

        public SStunned(UnitController controller, StateProcess owner)
            : base (owner, controller, "SStunned")
        {
        }

        /// <summary>
        /// Being stunned again restarts the clip and the full duration without taking a new status
        /// icon.
        /// </summary>
        public override bool SStateReset()
        {
            mC.Visual.Animator.Play(ANIM_HURT, 0, 0f);
            mC.Visual.Animator.SetBool("Stunned", true);
            _elapsedTime = 0f;
            return true;
        }

		public override void SStateEnter(string prevState)
        {
            _elapsedTime = 0f;
            mC.Visual.Animator.Play(ANIM_HURT, 0, 0f);
            mC.Visual.Animator.SetBool("Stunned", true);
            _uiStatus = BattleUIManager.Instance.StatusCache.GetObject("stun|none", true).GetComponent<UIStatus>();
            _uiStatus.Activate(mC, true);            
            SoundManager.Play("audio_stun|Battle");
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            // Only death and the other forced states can cut a stun short. SSInterruptedExit then
            // clears the bool and the icon that entry set.
            if (goalState == "SDead" || goalState == "SHurtContinuous" || goalState == "SFreezed" || goalState == "SStunned")
            {
                return true;
            }

            return false;
        }

        public override void SSInterruptedExit(string goalState)
        {
            mC.Visual.Animator.SetBool("Stunned", false);
            _uiStatus.Deactivate();
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // Time.deltaTime isn't divided by FixedAnimTime, so a 4 s stun lasts 4 s at any
            // animation speed.
            _elapsedTime += Time.deltaTime;
            if (_elapsedTime > Duration)
            {
                mC.Visual.Animator.SetBool("Stunned", false);
                _uiStatus.Deactivate();

                return "SIdle";
            }

            return mStateName;
        }
    }
}
