/*
 * Plays a melee attack through animator triggers rather than a direct Play call, and consumes the
 * skill as soon as the state is entered. Every update turns the unit toward the current target's
 * visual. Once the animator has left the attack state while owner.CurBool[0] holds, the update
 * resets the attack trigger to -1 and returns to SIdle.
 */
using UnityEngine;
namespace Game
{
    public class Skill21 : SkillBase
    {
        #region ANIMATION
        public const string ANIM_ATTACK                                 = "Base Layer.Attacks.Attack1";
        #endregion
        protected bool _canInterrupt;
        #region CTOR
        public Skill21(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill21")
        {
        }
        #endregion

        #region override
        protected string _anim = string.Empty;
        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            _anim = ANIM_ATTACK;
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
            mC.Visual.TriggerAttack(1);
            _canInterrupt = false;
        }
        public override void SSInterruptedExit(string goalState)
        {
            // Clears the attack trigger with -1, as the normal exit path also does.
            mC.Visual.TriggerAttack(-1);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            mC.LookAtPos(mC.CurTarget.Visual.transform.position);
            AnimatorStateInfo asi = mC.Visual.CurStateInfo;
            if (asi.IsName(_anim)&&owner.Flag(0))
            {
            }

            if(!asi.IsName(_anim)&& owner.CurBool[0])
            {
                _canInterrupt = true;
                mC.Visual.TriggerAttack(-1);
                return "SIdle";
            }
            return mStateName;
        }
        #endregion
    }
}
