/*
 * Casts an ice explosion at the goal position fixed on entry. A warm-up effect appears there and
 * on the caster. At the scaled trigger time, enemies within RANGE of that point are frozen and the
 * skill is consumed. Two animator bools start the looping special-attack clip on entry; they are
 * cleared at the scaled cast time and again in DoExit. For a player aiming by hand, releasing the
 * touch during warm-up cancels the cast. DoExit is the one cleanup shared by cancelling,
 * interruption and the normal exit.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace Game
{
	public class Skill13 : SkillBase
    {
        public const string ANIM = "Base Layer.Attacks.SpecialAttack2_loop";
        public float CAST_TIME = 0.2f;
        public float TRIGGER_TIME = 0.6f;
        public float EXIT_TIME = 1.2f;
        public float RANGE = 13f;

        protected PP.PhantomParticle _warmEffect;
        protected bool _isWarmingup = false;
        protected IceSpikeController _iceSpikes;
        protected Vector3 _goalPos;
        private PP.PhantomParticle _playerWarmEft;

        public Skill13(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill13")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            _isWarmingup = true;
            mC.Visual.Animator.SetBool("SpecialAttack2Trigger", true);
            mC.Visual.Animator.SetBool("SpecialAttack2Bool", true);
            mC.Visual.Animator.Play(ANIM, 0, 0f);
            // The target is copied once, so later changes to GoalPos don't move the explosion.
            _goalPos = mC.GoalPos;
            mC.LookAtPos(_goalPos);
            _warmEffect = GameTool.ReleaseEffectAt("eft_ice_explode_warm|Skill13", _goalPos);
            // The warm-up effect plays at the animation speed, so it keeps pace with the scaled
            // trigger time. DoExit sets it back to 1.
            _warmEffect.PlaybackTime_RunMode = FixedAnimTime;
            mC.Visual.DoShineLoop(1f, TRIGGER_TIME, 0.2f);
            _playerWarmEft = GameTool.ReleaseEffectAt("eft_warmup_ice_explode|Skill13", mC.VisualPos);
            if (mC.ControlType == UnitController.EType.Player && !IsAutoAction)
            {
                BattleUIManager.Instance.UISkillIdentifier.ActivateCircle(TRIGGER_TIME / FixedAnimTime, _goalPos, RANGE);
            }
        }

        public override void SSInterruptedExit(string goalState)
        {
            DoExit();
        }

        private void DoExit()
        {
            if (_warmEffect != null)
            {
                _warmEffect.StopSmoothly(0.5f);
                _warmEffect.PlaybackTime_RunMode = 1f;
                SoundManager.StopEffectSound(_warmEffect, 0.5f);
            }

            _playerWarmEft.StopEmit();
            mC.Visual.Animator.SetBool("SpecialAttack2Trigger", false);
            mC.Visual.Animator.SetBool("SpecialAttack2Bool", false);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // Cancelling is possible only before the trigger, because _isWarmingup is cleared when
            // the ice explodes.
            if (_isWarmingup && mC.ControlType == UnitController.EType.Player && !IsAutoAction)
            {
                GameTouch touch = BattleInputManager.CurTouch();
                if (touch.TouchPhase == ETouchPhase.Ended)
                {
                    _warmEffect.StopSmoothly(0.3f);
                    DoExit();
                    return "SIdle";
                }
            }
            if (owner.CurStateElapsedTime > CAST_TIME / FixedAnimTime && owner.Flag(1))
            {
                mC.Visual.Animator.SetBool("SpecialAttack2Trigger", false);
                mC.Visual.Animator.SetBool("SpecialAttack2Bool", false);
            }

            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;
                PP.PhantomParticle skillEft = ResourceCache.Pool.GetObject("eft_ice_explode|Skill13", true).GetComponent<PP.PhantomParticle>();
                skillEft.transform.position = _goalPos;
                skillEft.Reset();
                
                List<UnitController> units = GameTool.GetEnemiesInRadius(mC, _goalPos, RANGE);
                for (int i = 0; i < units.Count; i++)
                {
                    units[i].Freeze(Damage(units[i]), mC, Data.Param1);
                }
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
                _playerWarmEft.StopEmit();
            }

            // This exit has no flag, but it returns at once, so DoExit runs a single time here.
            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
            {
                DoExit();
                return "SIdle";
            }

            return mStateName;
        }
    }
}
