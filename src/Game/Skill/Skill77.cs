/// <summary>
/// BOSS-鬼儿王战技能1的技能
/// </summary>
using UnityEngine;

namespace Game
{
    public class Skill77 : SkillBase
    {
        public const string ANIM_ATTACK1 = "Base Layer.Attacks.BruteCombo";
        public const string ANIM_IDLE = "Base Layer.Idle";

        public Skill77(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill77")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            mC.Visual.Animator.Play(ANIM_ATTACK1);
            // Faces the current target on entry and again on every update, so the combo tracks a
            // moving target; CurTarget must be non-null throughout.
            mC.LookAtPos(mC.CurTarget.transform.position);
            mC.Visual.Animator.SetBool("Combo", true);

            // Consumed on entry, so an interrupt still spends the skill.
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            // Clearing Combo lets the animator leave the combo when the state is cut short.
            mC.Visual.Animator.SetBool("Combo", false);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            mC.LookAtPos(mC.CurTarget.transform.position);

            var info = mC.Visual.CurStateInfo;
            if (info.IsName(ANIM_ATTACK1))
            {
                // Marks that the attack state has actually started. Animator.Play takes effect on
                // a later update, so the state info may still read Idle on the first frames and
                // would otherwise end the skill at once.
                owner.CurBool[0] = true;
            }

            // During a transition the state info still names the old state, so no exit decision is
            // made.
            if (mC.Visual.Animator.IsInTransition(0))
            {
                return mStateName;
            }

			if (info.IsName(ANIM_IDLE) && owner.CurBool[0])
			{
				mC.Visual.Animator.SetBool("Combo", false);
                return SName_Idle;
			}
            return mStateName;
        }        
    }
}
