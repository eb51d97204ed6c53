/*
 * Charged lightning dash. Entry records the goal point, pauses the warm-up animation and, for a
 * player-controlled unit that is not auto-acting, shows an aim marker; releasing the touch during
 * the charge cancels without spending the skill. After WARMUP_TIME / FixedAnimTime the skill is
 * consumed and the controller moves to an end point up to DASH_LEN away. Meanwhile the detached
 * visual is interpolated after it, and enemies near it are hurt once each. The state can be
 * interrupted only while charging.
 */
using UnityEngine;
using System.Collections.Generic;
using PP;
using DG.Tweening;

// E3 - 闪电刃龙技能

namespace Game
{
    /// <summary>
    /// 技能8-暴走闪电刃龙的技能-技2
    /// </summary>
    public class Skill8 : SkillBase
    {
        protected PhantomParticle _effectWarm;
        protected PhantomParticle _effectLightning;
        public const float WARMUP_TIME = 0.6f;
        public const string ANIM_WARMUP = "Base Layer.Attacks.WarmUp";
        public const string ANIM_DASH = "Base Layer.Attacks.RangeAttack2";

        public const float DASH_LEN = 60f;
        protected float _dashDuration;
        public const float DASH_SPEED = 140f;
        protected Vector3 mDashEndPos;
        protected Vector3 mDashStartPos;
        /// <summary>
        /// True from entry until the dash starts; it decides interruptibility, touch cancelling,
        /// and which cleanup an interrupt needs.
        /// </summary>
        private bool _isWarmingup;
        /// <summary>
        /// Goal point captured on entry, so later changes to GoalPos move neither the aim nor the
        /// dash.
        /// </summary>
        private Vector3 _startGoalPos;

        protected List<UnitController> _hurtedUnits = new List<UnitController>();

        public Skill8(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill8")
        {
            _useAgi = true;
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            if (_isWarmingup) // 蓄力阶段可以中断
            {
                return true;
            }
            return false;
        }

        public override void SSInterruptedExit(string goalState)
        {
            // Interrupts arrive during the charge, while the animation is paused, so it must be
            // resumed here.
            mC.Visual.PauseAnimation(false);
            _effectWarm.Stop();
            mC.Visual.StopShine();
            SoundManager.StopEffectSound(_effectWarm, 0.4f);
            // The lightning effect exists only once the dash has begun, hence the null check.
            if (_effectLightning != null)
            {
                _effectLightning.StopSmoothly(0.5f);
            }

            if (_isWarmingup && mC.ControlType == UnitController.EType.Player && !IsAutoAction)
            {
                BattleUIManager.Instance.UISkillIdentifier.Deactivate();
            }
        }

        /// <summary>
        /// 开始蓄力
        /// </summary>
        /// <param name="prevState"></param>
        public override void SStateEnter(string prevState)
        {
            _startGoalPos = mC.GoalPos;
            mC.LookAtPos(_startGoalPos);
            _effectWarm = GameTool.ReleaseEffectAt("eft_lightningdash_warm|Skill8", mC.Visual.CenterSlot.position + mC.transform.forward * 3f, mC.Visual.transform.rotation);
            mC.Visual.Animator.Play(ANIM_WARMUP, 0, 0.5f);
            mC.Visual.PauseAnimation(true);
            mC.Visual.DoShineLoop(1f, 1.1f, 0.2f);

            if (mC.ControlType == UnitController.EType.Player && !IsAutoAction)
            {
                // The marker lasts the scaled charge time and is passed the captured goal point,
                // 12 and DASH_LEN.
                BattleUIManager.Instance.UISkillIdentifier.ActivateRect(WARMUP_TIME / FixedAnimTime, _startGoalPos, 12f, DASH_LEN, mC);
            }

            _isWarmingup = true;
            _hurtedUnits.Clear();
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // The touch cancel returns to idle before the threshold check below, so nothing is
            // consumed.
            if (_isWarmingup && mC.ControlType == UnitController.EType.Player && !IsAutoAction)
            {
                // 玩家在蓄力过程中取消技能
                GameTouch curTouch = BattleInputManager.CurTouch();
                if (curTouch.TouchPhase == ETouchPhase.Ended)
                {
                    if (mC.ControlType == UnitController.EType.Player)
                    {
                        BattleUIManager.Instance.UISkillIdentifier.Deactivate();
                    }
                    mC.Visual.PauseAnimation(false);
                    _effectWarm.Stop();
                    SoundManager.StopEffectSound(_effectWarm, 0.4f);
                    mC.Visual.StopShine();
                    return SName_Idle;
                }
            }            

            if (owner.CurStateElapsedTime > WARMUP_TIME / FixedAnimTime && owner.Flag(0))
            {
                _effectWarm.StopEmit();

                mC.Data.SkillMgr.ConsumeSkill(mStateName);

                // 开始冲刺
                mC.Visual.PauseAnimation(false);
                _isWarmingup = false;
                Vector3 goalPos = _startGoalPos;
                // The direction is flattened to the horizontal plane and the end point lies
                // DASH_LEN along it; a goal 10 units ahead still gives an end 60 units ahead.
                Vector3 dashTarget = goalPos - mC.transform.position;
                dashTarget.y = 0f;
                mDashEndPos = mC.transform.position + dashTarget.normalized * DASH_LEN;
                mDashEndPos.y = mC.transform.position.y; // 暂时不允许上下飞天遁地
                mDashStartPos = mC.Visual.transform.position;
                mC.Visual.SyncToController = false;
                _effectLightning = GameTool.ReleaseEffectAt("eft_lightning_dash|Skill8", mC.Visual.CenterSlot.position, mC.Visual.transform.rotation);
                mC.Move(Vector3.zero);
                mC.Visual.Animator.Play(ANIM_DASH, 0, 0f);

                // 筛选有没有冲刺的碰撞点, 目前算法处理不了飞天遁地
                // 如果还没有碰到障碍, 继续往容许的方向查找碰撞点
                mDashEndPos = mC.Teleport(mDashEndPos);
                _dashDuration = (mDashEndPos - mDashStartPos).magnitude / DASH_SPEED;
            }

            if (!_isWarmingup)
            {
                // 每帧都伤害范围内的敌人(但只触发一次)
                List<UnitController> units = GameTool.GetEnemiesInRadius(mC, 6f);
                for (int i = 0; i < units.Count; i++)
                {
                    var u = units[i];
                    if (!_hurtedUnits.Contains(u))
                    {
                        u.Hurt(mC, Damage(u), mC.Visual.transform.forward, "eft_lightning_explode|Skill8", EHitDir.Forward, -1f, 0.4f);
                        _hurtedUnits.Add(u);
                    }
                }

                _effectLightning.transform.position = mC.Visual.CenterSlot.position;
                // Dash progress counts from the end of the charge, with both times divided by
                // FixedAnimTime; Curves[2] shapes the visual's path from the start toward the
                // already-moved controller.
                float t = (owner.CurStateElapsedTime - WARMUP_TIME / FixedAnimTime) / (_dashDuration / FixedAnimTime);
                float t2 = GameManager.GameData.Curves[2].Evaluate(t);
                mC.Visual.transform.position = Vector3.Lerp(mDashStartPos, mC.transform.position, t2);
                if (t >= 1f)
                {
                    mC.Visual.SyncToController = true;
                    // Leaves the controller facing the dash direction before the visual follows it
                    // again.
                    mC.transform.rotation = Quaternion.LookRotation(mDashEndPos - mDashStartPos, Vector3.up);
                    _effectLightning.StopSmoothly(0.5f);
                    return SName_Idle;
                }
            }
            return mStateName;
        }        
    }
}
