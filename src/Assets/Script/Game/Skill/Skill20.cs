/*
 * Fires a fire-shock missile in the caster's facing direction after a warm-up. Entering plays the
 * range attack, flashes the unit and starts a wind warm-up effect. Past the trigger threshold, the
 * update stops that effect and takes a pooled missile, placing it three units ahead of the caster.
 * It sets the missile's enemy party, collide offset and fire buff, activates it with the skill
 * data and consumes the skill. An interruption, when SState allows it, also stops the warm-up
 * effect.
 */
using UnityEngine;
namespace Game
{
    /// <summary>
    /// 英雄特技4。
    /// 远程技能，单体，穿透。
    /// 脱手技，聚气时间间隔比较短，可直接跳转.
    /// </summary>
    public class Skill20 : SkillBase
    {
        protected MissileController mMissile;

        #region ANIMATION
        public const string ANIM                                        = "Base Layer.Attacks.RangeAttack1";
        public const float TRIGGER_TIME                                 = 0.6f;
        public const float EXIT_TIME                                    = 0.8f;
        #endregion
        #region CTOR
        public Skill20(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill20")
        {
            _useAgi = true;
        }
        #endregion

        #region override
        protected bool _isWarmingup = false;
        protected PP.PhantomParticle _warmupEft;

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            // Stops the warm-up effect created in SStateEnter; the field is only assigned on
            // entry.
            _warmupEft.StopEmit();
        }

        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);
            mC.Visual.Animator.Play(ANIM, 0, 0);
            _isWarmingup = true;

            mC.Visual.DoBrightShine();
            _warmupEft = GameTool.ReleaseEffectAt("eft_warmup_wind|Skill20", mC.transform.position);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo asi = mC.Visual.CurStateInfo;
            if (owner.CurStateElapsedTime > TRIGGER_TIME/FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;
                _warmupEft.StopEmit();
                mMissile = ResourceCache.Pool.GetObject("eft_missile_fireshock|Skill20", true).GetComponent<MissileController>();
                mMissile.transform.position = mC.transform.position + mC.transform.forward * 3;
                mMissile.CollisionParty = mC.EnemyTag;
                mMissile.CollideOffset = 5;
                // The burn buff takes its level from Data.Level rather than from mC.Data.Level.
                mMissile.BuffName = "BuffFire"; mMissile.BuffLevel = Data.Level;
                // Sets mC.State.CurBool[0] at the shot, while the exit check below reads
                // owner.CurBool[0].
                mC.State.CurBool[0] = true;

                Vector3 forward = mC.transform.forward;
                mMissile.transform.rotation = Quaternion.LookRotation(forward);
                Vector3 pos = mMissile.transform.position;
                mMissile.transform.position = pos;

                mMissile.Activate(mC.Data.SkillMgr.GetSkillData(mStateName));
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            // The exit waits on CurBool[0] instead of a flag, so the state stays until that bool
            // holds and 0.8 over FixedAnimTime has passed.
            if (owner.CurStateElapsedTime > EXIT_TIME/FixedAnimTime && owner.CurBool[0])
            {
                return "SIdle";
            }
            return mStateName;
        }
        #endregion
    }
}
