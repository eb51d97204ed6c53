/*
 * A fire dash to the front of the target that ends in a stunning blast. For the first 0.6 unscaled
 * seconds the unit winds up, with a start effect during the first 0.3s. StartDash then teleports
 * the controller to the end point once, while the detached visual follows along curve 3. The trail
 * effect tracks the visual. When the dash parameter passes 1, the blast fires once under flag 6.
 * The state ends 0.5s after owner.LastFlagTime once slot 6 of owner.CurBool is set.
 */
using UnityEngine;
using DG.Tweening;
using PP;

namespace Game
{
    /// <summary>
    /// 裂空贯日
    /// </summary>
    public class Skill70 : SkillBase
    {
        protected PhantomParticle mEffect;
        /// <summary>
        /// Start and end of the visual's dash. The end also becomes the controller's position after
        /// the teleport.
        /// </summary>
        protected Vector3 mDashStartPos;
        protected Vector3 mDashEndPos;

        /// <summary>
        /// Units per second. A 30-unit dash lasts 0.3s.
        /// </summary>
        public const float DASH_SPEED = 100f;

        /// <summary>
        /// Compared to raw elapsed time, so the wind-up is not scaled by FixedAnimTime.
        /// </summary>
        public const float DASH_START_TIME = 0.6f;

        public const string ANIM_NAME = "Base Layer.Attacks.MoveAttack2";
        protected float _dashDuration;
        protected Vector3 _goalPos;

        public Skill70(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill70")
        {
            // This is the only skill here that sets this flag to false.
            _useAgi = false;
        }

        /// <summary>
        /// Runs once per cast. It fixes the goal, derives the dash length, detaches the visual,
        /// teleports the controller, starts the trail and consumes the skill.
        /// </summary>
        void StartDash()
        {
            _goalPos = GameTool.FindFrontPos(mC, mC.CurTarget);

            float dashLen = (_goalPos - mC.transform.position).magnitude;
            _dashDuration = dashLen / DASH_SPEED;
            // Keeps a minimum length for the divisor in SStateUpdate. A 5-unit dash would give
            // 0.05s and is raised to 0.1s.
            if (_dashDuration < 0.1f) _dashDuration = 0.1f;

            mDashStartPos = mC.Visual.transform.position;
            mDashEndPos = _goalPos;

            // Sync must be off before Teleport so the visual stays behind and the update can glide
            // it forward.
            mC.Visual.SyncToController = false;
            // The detached visual gets the controller's facing so it does not keep the rotation
            // from the wind-up.
            mC.Visual.transform.rotation = mC.transform.rotation;

            mC.Teleport(mDashEndPos);

            mEffect = GameTool.ReleaseEffectAt("eft_fire_dash_trail|Skill70", mC.Visual.CenterSlot.position);
            // Consumed when the dash starts, so an interruption during the wind-up does not spend
            // the skill.
            mC.Data.SkillMgr.ConsumeSkill(mStateName);

            mC.LookAtPos(_goalPos);
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);

            mC.Visual.Animator.Play(ANIM_NAME, 0, 0f);
            mC.LookAtPos(mC.CurTarget.Visual.transform.position);

            mC.Visual.DoBrightShine(1f, 0.3f);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            // Puts the controller where the visual is before syncing, so an interrupted dash stops
            // at the visible spot instead of jumping to the end point.
            mC.transform.position = mC.Visual.transform.position;
            mC.Visual.SyncToController = true;

            // mEffect is only set by StartDash, so it is null if the unit is interrupted before
            // the first dash.
            if (mEffect != null)
            {
                mEffect.StopEmit();
            }
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime < 0.3f &&
                owner.Flag(4))
            {
                GameTool.ReleaseEffectAt("eft_fire_dash_start|Skill70", mC.Visual.transform.position);
            }

            // During the wind-up, the update returns early, so none of the dash code below runs.
            if (owner.CurStateElapsedTime < DASH_START_TIME)
            {
                return mStateName;
            }

            if (owner.Flag(5))
            {
                StartDash();
            }

            var curInfo = mC.Visual.CurStateInfo;
            if (curInfo.IsName(ANIM_NAME))
            {
                if (!mC.State.CurBool[0])
                {
                    mC.State.CurBool[0] = true;
                }
            }

            // With _dashDuration 0.3, at 0.75s elapsed t is (0.75 - 0.6) / 0.3 = 0.5.
            float t = (owner.CurStateElapsedTime - DASH_START_TIME) / 
                _dashDuration;

            float dashCurveV = GameManager.GameData.Curves[3].Evaluate(t);
            mC.Visual.transform.position = Vector3.Lerp(mDashStartPos, mC.transform.position, dashCurveV);
            mEffect.transform.position = mC.Visual.CenterSlot.position;
            mEffect.transform.rotation = mC.Visual.transform.rotation;

            if (t > 1f && owner.Flag(6))
            {
                mC.Visual.SyncToController = true;

                mEffect.StopEmit();
                GameTool.ReleaseEffectAt("eft_fire_dash_explode|Skill70", 
                    mC.Visual.CenterSlot.position + mC.Visual.transform.forward * 5f);

                // The arc arguments are passed as given, with 80 and 15 as literal values.
                var targets = GameTool.GetEnemiesInArcArea(mC, 80f, 15f);
                for (int i = 0; i < targets.Count; i++)
                {
                    var target = targets[i];
                    
                    // Each target's hit direction points from the target back toward the caster.
                    Vector3 dir = mC.Visual.transform.position -
                        target.Visual.transform.position;
                    // Data.Param1 is the stun argument, and the damage is computed per target.
                    target.Stun(mC, Data.Param1, Damage(target), dir, "eft_hit_blood|Battle", EHitDir.Forward,
                        -1f, 0.4f);
                }

                EZCameraShake.CameraShaker.Instance.StartShake(1.5f, 16f, 0f, 0.1f, 0.5f);
            }

            // The state waits 0.5s after owner.LastFlagTime so the blast can play out before
            // returning to SIdle.
            if (owner.CurBool[6] &&
                owner.CurStateElapsedTime - owner.LastFlagTime > 0.5f)
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
