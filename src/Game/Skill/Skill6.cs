/*
 * Runs the three-step melee combo Skill6 as a state. Entry starts Attack1, and each step is
 * chained 1→2→3→1 either by SStateReset or, for AI units, by SStateUpdate whenever
 * SkillMgr.CheckSkill allows. Every step spends the skill once under its own flag slot. The state
 * ends on a dead target, an AI target out of range, or a return to Idle after Attack1 was reached.
 * ComboFinished is false for the whole combo and set true only on interrupt.
 */
namespace Game {
    using UnityEngine;

    public class Skill6 : SkillBase
    {
        public const string ANIM_ATTACK1 = "Base Layer.Attacks.Attack1";                //动画状态
        public const string ANIM_ATTACK2 = "Base Layer.Attacks.Attack2";                //动画状态
        public const string ANIM_ATTACK3 = "Base Layer.Attacks.Attack3";                //动画状态
        public const string ANIM_IDLE = "Base Layer.Idle";                              //动画状态
        public const string ANIM_TRANS = "Base Layer.Attacks.Attack3 -> Base Layer.Attacks.Attack1";   //动画过渡点
        public const float ATTACK1_EXIT_TIME = 1.0f;                                    //动画结束点

        public Skill6(UnitController controller, StateProcess owner) : base(owner, controller, "Skill6")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            mC.Visual.ShowWeapon(true);

            if (mC.Visual.Animator.GetInteger("Attack") == 1 || prevState == "SMove")
            {
                mC.Visual.TriggerAttack(1);
            }
            else
            {
                mC.Visual.Animator.Play(ANIM_ATTACK1);
                mC.Visual.TriggerAttack(1);
            }
            mC.LookAtPos(mC.CurTarget.transform.position); //针对攻速调整
            // Marked false for the run of the combo; only SSInterruptedExit sets it back to true.
            mC.Visual.ComboFinished = false;
        }

        //回到第一段攻击点
        public override bool SStateReset()
        {
            if (!mC.Data.SkillMgr.CheckSkill(this.mStateName, 0))
            {
                return true;
            }
            AnimatorStateInfo curStateInfo = mC.Visual.CurStateInfo;

            //需要判断时间比较点
            if (curStateInfo.IsName(ANIM_ATTACK1) && curStateInfo.normalizedTime < ATTACK1_EXIT_TIME)
            {
                mC.Visual.TriggerAttack(2);
                _owner.CurBool[2] = false;
            }
            else if (curStateInfo.IsName(ANIM_ATTACK2))
            {
                mC.Visual.TriggerAttack(3);
                _owner.CurBool[3] = false;
            }
            else if (curStateInfo.IsName(ANIM_ATTACK3))
            {
                mC.Visual.TriggerAttack(1);
                _owner.CurBool[1] = false;
            }
            return true;
        }

        public override void SSInterruptedExit(string goalState)
        {
            mC.Visual.TriggerAttack(-1);
            // The weapon stays shown when the goal state is Skill7; every other interrupt hides
            // it.
            if (goalState != "Skill7")
            {
                mC.Visual.ShowWeapon(false);
            }
            mC.Visual.ComboFinished = true;
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (mC.CurTarget.IsDead)
            {
                mC.Visual.TriggerAttack(-1);
                mC.Visual.ShowWeapon(false);
                return "SIdle";
            }
            mC.LookAtPos(mC.CurTarget.transform.position); //针对攻速调整
            AnimatorStateInfo curStateInfo = mC.Visual.CurStateInfo;

            // Auto-chaining and the range check are keyed to ControlType AI here, where Skill58
            // uses Mode Auto.
            if (mC.ControlType == UnitController.EType.AI)
            {
                if (!GameTool.CheckEnemyInAttackRadius(mC, mC.CurTarget, 1f))
                {
                    mC.Visual.TriggerAttack(-1);
                    mC.Visual.ShowWeapon(false);
                    return "SIdle";
                }

                if (mC.Data.SkillMgr.CheckSkill(this.mStateName, 0))
                {
                    if (curStateInfo.IsName(ANIM_ATTACK1))
                    {
                        mC.Visual.TriggerAttack(2);
                        owner.CurBool[2] = false;
                    }
                    else if (curStateInfo.IsName(ANIM_ATTACK2))
                    {
                        mC.Visual.TriggerAttack(3);
                        owner.CurBool[3] = false;
                    }
                    else if (curStateInfo.IsName(ANIM_ATTACK3))
                    {
                        mC.Visual.TriggerAttack(1);
                        owner.CurBool[1] = false;
                    }
                }
            }
          

            //消耗技能点要在最后才有效，不然会有问题
            if (curStateInfo.IsName(ANIM_ATTACK1) && owner.Flag(1))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }
            else if (curStateInfo.IsName(ANIM_ATTACK2) && owner.Flag(2))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }
            else if (curStateInfo.IsName(ANIM_ATTACK3) && owner.Flag(3))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (curStateInfo.IsName(ANIM_ATTACK1))
            {
                owner.CurBool[0] = true;
            }
            // During a blend on layer 0, the current state may still be Idle, so the Idle exit
            // test below is skipped until the transition ends.
            if (mC.Visual.Animator.IsInTransition(0))
            {
                return mStateName;
            }
            if (curStateInfo.IsName(ANIM_IDLE) && owner.CurBool[0])
            {
                mC.Visual.TriggerAttack(-1);
                mC.Visual.ShowWeapon(false);
                return "SIdle";
            }

            return mStateName;
        }

    }
}
