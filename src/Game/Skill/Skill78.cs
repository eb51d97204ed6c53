/// <summary>
/// BOSS-鬼儿王战技能2的技能
/// </summary>
using UnityEngine;
using System.Collections.Generic;
using PP;

namespace Game
{
    public class Skill78 : SkillBase
    {
        protected PhantomParticle mEffect;
        protected Vector3 mDashStartPos;
        protected Vector3 mDashEndPos;
        public const float DASH_SPEED = 100f;
        public const string ANIM_NAME = "Base Layer.Attacks.Attack1";

        protected float _dashDuration;
        /// <summary>
        /// Units already stunned by this dash; cleared on entry so each cast hits a unit at most
        /// once.
        /// </summary>
        protected List<UnitController> _hurtedUnits = new List<UnitController>();

        public Skill78(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill78")
        {
            _useAgi = false;
        }

        public override void SStateEnter(string prevState)
        {
            // 查找目标后方的一个点作为冲锋结束点
            Vector3 dashTarget = GameTool.FindBehindPos(mC, mC.CurTarget);
            // Duration is distance over DASH_SPEED with a 0.1 s floor: a point 30 units away gives
            // 0.3 s, while one 5 units away gives 0.05 s, which is raised to 0.1 s.
            float dist = (dashTarget - mC.transform.position).magnitude;
            _dashDuration = dist / DASH_SPEED;
            if (_dashDuration < 0.1f)
            {
                _dashDuration = 0.1f;
            }

            mC.Visual.Animator.Play(ANIM_NAME, 0, 0.3f);
            mC.LookAtPos(dashTarget);
            mDashStartPos = mC.Visual.transform.position;
            mDashEndPos = dashTarget;
            mC.Visual.TriggerRun(false);
            // The controller jumps to the end point at once while the visual is detached and
            // interpolated toward it in the update; syncing is restored on finish or on interrupt.
            mC.Visual.SyncToController = false;
            mC.Visual.transform.rotation = mC.transform.rotation;
            mC.Teleport(mDashEndPos);
            mEffect = GameTool.ReleaseEffectAt("eft_brute_dash_trail|Skill78", mC.Visual.CenterSlot.position + mC.Visual.CenterSlot.transform.forward * 8f);
            mC.Visual.DoShine(1f);
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
            _hurtedUnits.Clear();
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            // On interrupt, the controller is pulled back to where the visual had got to, so the
            // unit is not left at the dash end.
            mC.transform.position = mC.Visual.transform.position;
            mC.Visual.SyncToController = true;
            mEffect.StopEmit();
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // 每帧都伤害范围内的敌人(但只触发一次)
            List<UnitController> units = GameTool.GetEnemiesInRadius(mC, 10f);
            for (int i = 0; i < units.Count; i++)
            {
                var u = units[i];
                if (!_hurtedUnits.Contains(u))
                {
                    u.Stun(mC, Data.Param1, Damage(u), Vector3.zero, "eft_tornado_explode|Skill78", EHitDir.Left, -1f, 0.4f);
                    _hurtedUnits.Add(u);
                }
            }

            var curInfo = mC.Visual.CurStateInfo;
            if (curInfo.IsName(ANIM_NAME) && !mC.State.CurBool[0])
            {
                mC.State.CurBool[0] = true;
            }

            // Progress uses unscaled elapsed time over the dash duration, and Curves[3] shapes the
            // path from the start toward the controller's position. With a 0.3 s dash, t reaches 1
            // at 0.3 s and the state ends once t passes 1.2, at 0.36 s.
            float t = owner.CurStateElapsedTime / _dashDuration;
            float t2 = GameManager.GameData.Curves[3].Evaluate(t);
            mC.Visual.transform.position = Vector3.Lerp(mDashStartPos, mC.transform.position, t2);
            mEffect.transform.position = mC.Visual.transform.position + mC.Visual.CenterSlot.transform.forward * 8f;
            mEffect.transform.rotation = mC.Visual.transform.rotation;

            // Exiting restores sync and stops the trail; an interrupt does the same in
            // SSInterruptedExit.
            if (t > 1.2f)
            {
                mC.Visual.SyncToController = true;
                mEffect.StopEmit();
                return SName_Idle;
            }
            return mStateName;
        }        
    }
}
