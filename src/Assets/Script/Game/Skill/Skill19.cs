/*
 * Fires a single ranged shuriken from the left weapon. On entry a warmup flash starts at the
 * weapon and follows it each update. Shortly after entry a pooled shuriken is taken, kept inactive
 * and held at the weapon. At the trigger time it is aimed along the unit's forward, activated with
 * the skill's data and the skill is consumed. The state then returns to SIdle after the exit time.
 */
using UnityEngine;
namespace Game
{
    /// <summary>
    /// 英雄特技5.
    /// 单体伤害，远程，非穿透.
    /// 大量缩短技能时间，最大程度降低无效.
    /// </summary>
    public class Skill19 : SkillBase
    {
        protected PP.PhantomParticle mEffect;
        protected MissileController mMissile;

        #region ANIMATION
        public const string ANIM                                        = "Base Layer.Attacks.RangeAttack2";
        public const float TRIGGER_TIME                                 = 0.3f;
        public const float EXIT_TIME                                    = 0.6f;
        #endregion

        #region CTOR
        public Skill19(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill19")
        {
            _useAgi = true;
        }
        #endregion

        #region override
        /// <summary>
        /// If interrupted while still warming up, the flash stops, and a spawned but unlaunched
        /// shuriken fades over TRIGGER_TIME. After launch the missile is left alone.
        /// </summary>
        public override void SSInterruptedExit(string goalState)
        {
            //warmup.
            if (_isWarmingup)
            {
                _warmupEft.StopEmit();
                if (null != mEffect)
                {
                    mEffect.StopSmoothly(TRIGGER_TIME);
                }
            }
        }

        /// <summary>
        /// Follows the left weapon; _isWarmingup stays true from entry until launch.
        /// </summary>
        protected PP.PhantomParticle _warmupEft;
        protected bool _isWarmingup = false;

        public override void SStateEnter(string prevState)
        {

            mC.LookAtPos(mC.GoalPos);
            mC.Visual.Animator.Play(ANIM, 0, 0);

            // mEffect is cleared, so an interruption before the shuriken spawns stops only the
            // warmup flash.
            _isWarmingup = true;
            mEffect = null;
            _warmupEft = GameTool.ReleaseEffectAt("eft_warmup_flash|Skill19", mC.Visual.WeaponLeft.transform.position);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            _warmupEft.transform.position = mC.Visual.WeaponLeft.transform.position;
            // Spawns the shuriken once, after 0.1/FixedAnimTime and when Flag(2) passes. It is
            // deactivated, placed at the weapon and set to collide with the enemy tag.
            if (owner.CurStateElapsedTime > 0.1f/FixedAnimTime && owner.Flag(2))
            {
                mEffect = ResourceCache.Pool.GetObject("eft_shuriken|Skill19", true).GetComponent<PP.PhantomParticle>();
                mEffect.Reset();
                mMissile = mEffect.GetComponent<MissileController>();
                mMissile.Deactivate();
                mMissile.transform.position = mC.Visual.WeaponLeft.transform.position;
                mMissile.CollisionParty = mC.EnemyTag;

            }
            // Until launch, the inactive shuriken is kept on the weapon.
            if (owner.CurBool[2] && owner.CurStateElapsedTime < TRIGGER_TIME/FixedAnimTime)
            {
                mMissile.transform.position = mC.Visual.WeaponLeft.transform.position;
            }
            AnimatorStateInfo asi = mC.Visual.CurStateInfo;
            // Launch happens once, at TRIGGER_TIME/FixedAnimTime; for example, 0.3 time units when
            // FixedAnimTime is 1, or 0.6 when it is 0.5.
            if (owner.CurStateElapsedTime > TRIGGER_TIME/FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;
                mC.State.CurBool[0] = true;

                Vector3 forward = mC.transform.forward;
                mMissile.transform.rotation = Quaternion.LookRotation(forward);
                 Vector3 pos = mMissile.transform.position;
                mMissile.transform.position = pos;

                mMissile.Activate(mC.Data.SkillMgr.GetSkillData(mStateName));
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            // Exit needs both EXIT_TIME to have passed and CurBool[0] to be set.
            if (owner.CurStateElapsedTime > EXIT_TIME/FixedAnimTime && owner.CurBool[0])
            {
                return "SIdle";
            }
            return mStateName;
        }
        #endregion
    }
}
