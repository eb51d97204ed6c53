/*
 * Runs one cast of a missile skill as a state. Entering turns the unit toward its goal position
 * and restarts the attack animation, and each update checks the elapsed state time. Past the
 * trigger threshold it takes a pooled effect object and uses the MissileController on that same
 * object. It places the missile at the weapon slot facing the unit's forward, activates it with
 * this skill's data and then consumes the skill. Past the exit threshold it hands control back to
 * SIdle.
 */
using UnityEngine;
namespace Game
{
    /// <summary>
    /// 骑士长2
    /// 单体爆炸穿透伤害,穿透3次.
    /// </summary>
    public class Skill24 : SkillBase
    {
        protected PP.PhantomParticle mEffect;
        protected MissileController mMissile;

        #region ANIMATION
        public const string ANIM                                        = "Base Layer.Attacks.Attack1";
        #endregion

        #region timing
        public const float TRIGGER_TIME                                 = 0.5f;
        public const float EXIT_TIME                                    = 1.0f;
        #endregion
        #region CTOR
        public Skill24(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill24")
        {
        }
        #endregion

        #region override
        protected bool _isWarmingup = false;
        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);
            mC.Visual.Animator.Play(ANIM, 0, 0);
            _isWarmingup = true;
        }
        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo asi = mC.Visual.CurStateInfo;
            // Thresholds are divided by FixedAnimTime, so with a FixedAnimTime of 0.5 the 0.5
            // trigger becomes 1.0 seconds of state time; the spawn also needs owner.Flag(0).
            if (owner.CurStateElapsedTime > TRIGGER_TIME/FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;
                mEffect = ResourceCache.Pool.GetObject("eft_missile_worm|Skill24", true).GetComponent<PP.PhantomParticle>();

                mEffect.Reset();
                mMissile = mEffect.GetComponent<MissileController>();
                mMissile.transform.position = mC.Visual.WeaponSlot.transform.position;
                mMissile.CollisionParty = mC.EnemyTag;

                Vector3 forward = mC.transform.forward;
                mMissile.transform.rotation = Quaternion.LookRotation(forward);

                mMissile.Activate(mC.Data.SkillMgr.GetSkillData(mStateName));
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME/FixedAnimTime && owner.Flag(1))
            {
                return "SIdle";
            }
            return mStateName;
        }
        #endregion
    }
}
