/*
 * Performs a charged leap slam. A warm-up shakes and shines the visual and, for a player aiming by
 * hand, shows a range circle. Then comes a jump, a drop onto a point near the goal and an area
 * stun. The visual is detached from the controller throughout, so the controller can be teleported
 * to the landing point while the visual is tweened up and back down. The three timed phases run in
 * order at the scaled trigger time, 0.2 later and 0.5 later. DoExit restores the visual sync and
 * stops the warm-up effect whether the skill ends, is cancelled or is interrupted.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace Game
{
	public class Skill10 : SkillBase
	{
        public const string ANIM_WARM = "Base Layer.Attacks.SpecialAttack1";
        public const string ANIM_JUMP = "Base Layer.Movement.Jumping.Jump";
        public const string ANIM_ATTACK = "Base Layer.Attacks.Attack1";
        public float TRIGGER_TIME = 0.6f;
        public float EXIT_TIME = 2.5f;
        public float RANGE = 14f;
        public const float AGI_TIME = 1f;
        private bool _isWarmingup = false;
        private bool _isFinished = false;

        private PP.PhantomParticle _warmEft;
        private Vector3 _goalPos;

        public Skill10(UnitController controller, StateProcess owner) : base(owner, controller, "Skill10")
        {
            _useAgi = false;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            _warmEft = GameTool.ReleaseEffectAt("eft_warmup_fireup|Skill10", mC.transform.position);
            Vector3 dir = mC.transform.position - mC.GoalPos;
            dir.y = 0f;
            // The landing point lies 3 units short of the goal, on the caster's side. A caster at
            // (0,0,0) and a goal at (10,0,0) give dir (-10,0,0), so _goalPos is (7,0,0). If the
            // caster stands on the goal, the normalized zero vector leaves _goalPos at the goal.
            _goalPos = mC.GoalPos + dir.normalized * 3f;
            mC.LookAtPos(mC.GoalPos);
            mC.Visual.SyncToController = false;
            mC.Visual.transform.DOShakePosition(TRIGGER_TIME / FixedAnimTime, new Vector3(0.5f, 0f, 0.5f), 200, 90, false, false);
            mC.Visual.DoShineLoop(1f, 2f, 0.2f);
            _isWarmingup = true;
            _isFinished = false;
            
            // The circle is shown only when the player aims by hand. It lasts for the scaled
            // warm-up and matches the slam's damage radius.
            if (mC.ControlType == UnitController.EType.Player && !IsAutoAction)
            {
                BattleUIManager.Instance.UISkillIdentifier.ActivateCircle(TRIGGER_TIME / FixedAnimTime, mC.GoalPos, RANGE);
            }

            mC.Data.BuffMgr.RemoveBuff("BuffFreeze");
            if (mC.CurTarget != null)
            {
                mC.WarningFlag = false;
            }
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            // The leap can be broken only during warm-up or after the slam, and then only by the
            // forced states that SState.Interruptable accepts.
            return (_isWarmingup || _isFinished) && SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            DoExit();
        }

        private void DoExit()
        {
            _warmEft.StopSmoothly(0.3f);
            SoundManager.StopEffectSound(_warmEft, 0.4f);
            mC.Visual.SyncToController = true;
            if (mC.CurTarget != null)
            {
                mC.WarningFlag = false;
            }
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (_isWarmingup && mC.ControlType == UnitController.EType.Player && !IsAutoAction)
            {
                // Releasing the touch during warm-up cancels the skill before it is consumed. The
                // shake tween is killed and the visual is re-synced.
                GameTouch touch = BattleInputManager.CurTouch();
                if (touch.TouchPhase == ETouchPhase.Ended)
                {
                    _warmEft.StopSmoothly(0.3f);
                    mC.Visual.StopShine();
                    mC.Visual.SyncToController = true;
                    mC.Visual.transform.DOKill(true);
                    DoExit();
                    return "SIdle";
                }
            }

            // With AnimSpeed 1 the jump starts at 0.6 s, the drop at 0.8 s and the slam at 1.1 s.
            // The else-if chain runs at most one phase per update.
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;
                _warmEft.StopEmit();
                GameTool.ReleaseEffectAt("eft_energy_jump_explode|Skill10", mC.transform.position);
                mC.Visual.Animator.Play(ANIM_JUMP, 0, 0f);
                mC.Visual.transform.DOKill(true);
                mC.Visual.transform.DOMoveY(40f, 0.2f).SetEase(Ease.OutQuad);

                // The controller moves now, while the unsynced visual is still rising, so the unit
                // seems to leave the ground and come down elsewhere.
                mC.Teleport(_goalPos);
            }
            else if (owner.CurStateElapsedTime > (TRIGGER_TIME + 0.2f) / FixedAnimTime && owner.Flag(1))
            {
                mC.Visual.DoShine(1f);
                // The visual is placed 40 high above the new controller position and dropped onto
                // it in 0.3 s.
                mC.Visual.transform.position = new Vector3(mC.transform.position.x, 40f, mC.transform.position.z);
                mC.Visual.transform.DOMoveY(mC.transform.position.y, 0.3f).SetEase(Ease.InQuad);
                mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0.1f);
                if (mC.CurTarget != null)
                {
                    mC.WarningFlag = true;
                }
            }
            else if (owner.CurStateElapsedTime > (TRIGGER_TIME + 0.5f) / FixedAnimTime && owner.Flag(2))
            {
                EZCameraShake.CameraShaker.Instance.ShakeOnce(2f, 16f, 0f, 2f);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
                // The blast centre is 8 units ahead of where the caster landed, and enemies within
                // RANGE of it are stunned.
                Vector3 pos = mC.transform.position + mC.transform.forward * 8f;
                GameTool.ReleaseEffectAt("eft_jump_explode|Skill10", pos);
                List<UnitController> units = GameTool.GetEnemiesInRadius(mC, pos, RANGE);
                for (int i=0; i<units.Count; i++)
                {
                    Vector3 dir = units[i].transform.position - pos;
                    // An enemy within 1 unit of the centre would get a near-zero push direction,
                    // so the caster's forward is used instead.
                    if (dir.sqrMagnitude < 1f)
                    {
                        dir = mC.transform.forward;
                    }
                    units[i].Stun(mC, Data.Param1, Damage(units[i]), dir, "eft_fire_explode|Skill10",
                        EHitDir.Forward, 80f, 0.2f);
                }
                _isFinished = true;
                mC.Visual.SyncToController = true;
                DoExit();
                if (mC.CurTarget != null)
                {
                    mC.WarningFlag = false;
                }
            }

            // Once CurBool[2] is set, the state leaves 0.4 s (scaled) after owner.LastFlagTime,
            // giving the landing time to play out.
            if (owner.CurBool[2] && owner.CurStateElapsedTime - owner.LastFlagTime > 0.4f / FixedAnimTime)
            {
                if (mC.CurTarget != null)
                {
                    mC.WarningFlag = false;
                }
                return "SIdle";
            }

            return mStateName;
        }
    }
}
