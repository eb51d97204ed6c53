/*
 * Plays a block hit-reaction on a unit and holds it for a short timed window. Entering and
 * resetting both restart the clip and zero the timer. Only entering also shows the weapon and
 * plays the block sound. Each update adds the frame delta to the timer, keeps the unit facing its
 * current attacker and returns SIdle once more than 0.3 seconds have passed. SCanBeInterrupt
 * refuses other states until a brief lock-in has passed.
 */
using UnityEngine;
namespace Game
{
    public class SAutoBlock : SState
    {
        public const string ANIM_BLOCK = "Base Layer.Block.BlockHitReact";
        protected float _elapsedTime = 0.0f;

        public SAutoBlock(UnitController controller, StateProcess owner)
            : base(owner, controller, "SAutoBlock")
        {

        }

        public override bool SCanBeInterrupt(string goalState)
        {
            // Units whose PrefId is P11 are locked in for 0.14 s, all others for 0.1 s. Both
            // checks are strict, so at exactly 0.1 s the block still refuses.
            if (mC.Data.PrefId == "P11")
            {
                return _elapsedTime > 0.14f;
            }
            return _elapsedTime > 0.1f;
        }

        public override bool SStateReset()
        {
            // Reset restarts the clip from time 0 but plays no sound and does not touch the
            // weapon.
            mC.Visual.Animator.Play(ANIM_BLOCK, 0, 0f);
            _elapsedTime = 0f;
            return true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM_BLOCK, 0, 0f);
            mC.Visual.ShowWeapon(true);
            SoundManager.Play("audio_block|Battle");
            _elapsedTime = 0f;
        }

        public override string SStateUpdate(StateProcess owner)
        {
            _elapsedTime += Time.deltaTime;

            if (mC.CurAttacker != null)
            {
                mC.LookAtPos(mC.CurAttacker.VisualPos);
            }
            if (_elapsedTime > 0.3f)
            {
                return "SIdle";
            }
            return mStateName;
        }
    }
}
