/*
 * Runs a combo smash that ends on its own. Entering plays the combo clip with the Combo parameter
 * set and spends the skill. Each update turns toward the target and waits for the animator to
 * return to idle. Combo is cleared both on the normal finish and on interruption.
 */
using UnityEngine;

namespace Game
{
    /// <summary>
    /// 大回旋斩
    /// </summary>
    public class Skill69 : SkillBase
    {
        public const string ANIM_ATTACK1 = "Base Layer.Attacks.SmashCombo";
        public const string ANIM_IDLE = "Base Layer.Idle";

        public Skill69(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill69")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);

            mC.Visual.Animator.Play(ANIM_ATTACK1);
            mC.LookAtPos(mC.CurTarget.transform.position);
            mC.Visual.Animator.SetBool("Combo", true);
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            mC.Visual.Animator.SetBool("Combo", false);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            mC.LookAtPos(mC.CurTarget.transform.position);

            var curInfo = mC.Visual.CurStateInfo;

            // Recording that the attack clip has been seen stops the first frames, when the
            // animator may still report idle, from ending the state at once.
            if (curInfo.IsName(ANIM_ATTACK1))
            {
                owner.CurBool[0] = true;
            }

            if (mC.Visual.Animator.IsInTransition(0))
            {
                return mStateName;
            }

            if (curInfo.IsName(ANIM_IDLE) && owner.CurBool[0])
            {
                mC.Visual.Animator.SetBool("Combo", false);
                return "SIdle";
            }

            return mStateName;
        }
    }
}
