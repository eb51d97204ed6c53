/*
 * Holds a unit frozen for Duration seconds, 2 by default. Entry consumes any BuffFreeze buff,
 * zeroes movement, freezes the visual and zeroes the timer. The visual is unfrozen on both normal
 * expiry, which returns SIdle, and on interruption. Only SDead, SHurtContinuous and SStunned may
 * interrupt.
 */
using UnityEngine;
namespace Game
{

    public class SFreezed : SState
    {
        public const string ANIM_HURT = "Base Layer.Reactions.LightHit";
        protected float _elapsedTime = 0.0f;

        /// <summary>
        /// Public and read each update, so a caller can set it before entering or extend it while
        /// frozen.
        /// </summary>
        public float Duration = 2.0f;

        public SFreezed(UnitController controller, StateProcess owner)
            : base(owner, controller, "SFreezed")
        {


        }

        public override bool SStateReset()
        {
            // Reset restarts the timer only; it does not reapply Freeze or touch the buff.
            _elapsedTime = 0f;
            return true;
        }

        public override void SStateEnter(string prevState)
        {
            // Checking first means entry works the same whether or not the buff is present.
            if (mC.Data.BuffMgr.HasBuff("BuffFreeze"))
            {
                mC.Data.BuffMgr.RemoveBuff("BuffFreeze");
            }

            mC.Move(Vector3.zero);
            mC.Visual.Freeze(true);
            _elapsedTime = 0f;
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            if (goalState == "SDead" || goalState == "SHurtContinuous" || goalState == "SStunned")
            { 
                return true;
            }
            return false;
        }

        public override void SSInterruptedExit(string goalState)
        {
            mC.Visual.Freeze(false);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            _elapsedTime += Time.deltaTime;
            // The comparison is strict, so the unit stays frozen through the frame where the timer
            // exactly equals Duration.
            if (_elapsedTime > Duration)
            {
                mC.Visual.Freeze(false);
                return "SIdle";
            }

            return mStateName;
        }
    }
}
