/*
 * Runs a unit toward its current target and ends in SIdle. On entry it starts the run blend. Each
 * update checks the attack range first: when the target is in range, it stores NextState in
 * GoalState so the queued skill follows. Otherwise it keeps moving while the target is alive and
 * far enough away, and gives up without queuing anything when that stops being true. Every exit
 * path goes through DoExit, which clears the run flag, stops movement and resets the attack
 * trigger.
 */
using UnityEngine;
namespace Game
{
    public class SChaseAttack : SkillBase
    {

        public SChaseAttack(UnitController controller, StateProcess owner)
            : base(owner, controller, "SChaseAttack")
        {

        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(true);
            mC.Visual.Animator.Play("Base Layer.Movement.WalkRunBlend", 0, 0f);
        }

        void DoExit()
        {
            mC.Visual.TriggerRun(false);
            mC.StopMoving();
            mC.Visual.TriggerAttack(-1);
        }

        public override void SSInterruptedExit(string goalState)
        {
            DoExit();
            mC.Visual.TriggerAttack(-1);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // toTarget is taken before the range check and is used only for the distance test and
            // the move direction below.
            Vector3 toTarget = mC.CurTarget.transform.position - mC.transform.position;
            // In range, the state leaves through SIdle but hands NextState to GoalState, so the
            // chase always ends before the skill itself runs.
            if (GameTool.CheckEnemyInAttackRadius(mC, mC.CurTarget, 1f))
            {
                DoExit();
                mC.GoalState = NextState;
                mC.Visual.TriggerAttack(-1);
                return "SIdle";
            }
            mC.Visual.Animator.SetFloat("Input Z", 1f);
            // The squared distance is compared with 9 to avoid a square root. For example, a
            // target 2.5 units away gives 6.25, which is not above 9, so the chase stops without
            // queuing the skill; the same happens when the target is dead.
            if (toTarget.sqrMagnitude > 3f * 3f && !mC.CurTarget.IsDead)
            {
                // The velocity is the unit direction scaled by MoveSpeed and then by AnimSpeed, so
                // a slowed animation also slows the chase.
                mC.Move(toTarget.normalized * mC.Visual.MoveSpeed * mC.Visual.AnimSpeed);
            }
            else
            {
                DoExit();
                return "SIdle";
            }

            return mStateName;
        }
    }
}
