/*
 * Walks the unit toward its goal position. Each update re-issues the move target at the visual's
 * move speed scaled by its animation speed. The state switches to idle once the goal is within one
 * unit on the horizontal plane.
 */
using UnityEngine;

namespace Game
{
	public class SMove : SState
	{
        public const string ANIM = "Base Layer.Movement.WalkRunBlend";


        public SMove(UnitController controller, StateProcess owner)
            : base(owner, controller, "SMove")
        {
            _useAgi = true;
        }

		public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(true);
			mC.Visual.Animator.Play(ANIM, 0, 0f);
            mC.mDoImpact = false;
            mC.Visual.TriggerAttack(-1);
            mC.Visual.ComboFinished = true;
        }

        public override void SSInterruptedExit(string goalState)
        {
            mC.Visual.TriggerRun(false);

            mC.StopMoving();
        }

        public override string SStateUpdate(StateProcess owner)
        {
            mC.Visual.TriggerRun(true);
            Vector3 pos = mC.GoalPos;
            Vector3 dir = pos - mC.transform.position;
            dir.y = 0f;

            mC.Visual.Animator.SetFloat("Input Z", 1f);

            // With MoveSpeed 4 and AnimSpeed 1.5 the target is set with speed 6.
            mC.SetMoveTarget(mC.GoalPos, mC.Visual.MoveSpeed * mC.Visual.AnimSpeed);
            // Height is ignored here: a goal at (0.5,5,0.5) seen from the origin gives
            // sqrMagnitude 0.5, so the unit stops.
            if (dir.sqrMagnitude < 1f)
            {
                mC.Visual.TriggerRun(false);
                mC.StopMoving();
                return "SIdle";
            }

            return "SMove";
        }
    }
}
