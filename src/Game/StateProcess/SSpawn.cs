/*
 * Plays the spawn animation, and the state can't be interrupted. It moves to idle once CurBool[0]
 * has been set and the animator has left the spawn clip.
 */
using UnityEngine;

namespace Game
{
    public class SSpawn : SState
    {
        public const string ANIM = "Base Layer.Spawn";
        protected float _elapsedTime = 0f;

        public SSpawn(UnitController controller, StateProcess owner) : base(owner, controller, "SSpawn")
        {
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0f);
            _elapsedTime = 0f;
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return false;
        }

        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo animInfo = mC.Visual.CurStateInfo;

            if (animInfo.IsName(ANIM) && owner.Flag(0))
            {
            }

            // Both tests are needed, since the clip-name test alone would also pass before the
            // animator has switched to the spawn clip.
            if (!animInfo.IsName(ANIM) && owner.CurBool[0])
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
