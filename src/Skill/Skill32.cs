/*
 * Casts a blood ball that is spawned at the weapon, held there during wind-up, then launched
 * forward as a missile carrying BuffBloodSphere against enemies. Spawning, launching and exiting
 * are separate time gates in SStateUpdate, tied to owner.Flag(2), owner.Flag(0) and
 * owner.CurBool[0].
 */
using UnityEngine;
using PP;

namespace Game
{
    public class Skill32 : SkillBase
    {
        public Skill32(UnitController controller, StateProcess owner) : base(owner, controller, "Skill32")
        {
            _useAgi = true;
        }
        public const string ANIM = "Base Layer.Attacks.Attack3";
        public const float TRIGGER_TIME = 0.26f;
        public const float EXIT_TIME = 0.5f;
        protected PhantomParticle mEffect;
        protected MissileController mMissile;
        /// <summary>
        /// True from entry until launch; an interruption in that window fades out the unlaunched
        /// ball.
        /// </summary>
        protected bool _isWarmingup;

        public override void SSInterruptedExit(string goalState)
        {
            if (_isWarmingup && mEffect != null)
            {
                mEffect.StopSmoothly(0.5f);
            }
        }

        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);
            mC.Visual.Animator.Play(ANIM, 0, 0.3f);
            _isWarmingup = true;
            // Cleared so that an interruption before the ball is spawned skips StopSmoothly.
            mEffect = null;
        }
        public override string SStateUpdate(StateProcess owner)
        {
            if(owner.CurStateElapsedTime > 0.1f / FixedAnimTime && owner.Flag(2))
            {
                mEffect = ResourceCache.Pool.GetObject("eft_blood_ball|Skill32").GetComponent<PhantomParticle>();
                mEffect.Reset();
                mMissile = mEffect.GetComponent<MissileController>();
                mMissile.StopMove();
                Vector3 pos = mC.Visual.WeaponSlot.transform.position;
                mMissile.transform.position = pos;
                // The missile collides with units tagged as the caster's enemies and applies
                // BuffBloodSphere at this skill's level.
                mMissile.CollisionParty = mC.EnemyTag;
                mMissile.BuffName = "BuffBloodSphere";
                mMissile.BuffLevel = Data.Level;
            }
            // Until the trigger time, the ball follows the weapon slot each frame so it moves with
            // the animation.
            if(owner.CurBool[2] && owner.CurStateElapsedTime < TRIGGER_TIME / FixedAnimTime)
            {
                Vector3 pos = mC.Visual.WeaponSlot.transform.position;
                mMissile.transform.position = pos;
            }

            AnimatorStateInfo info = mC.Visual.CurStateInfo;
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;
                mC.State.CurBool[0] = true;
                Vector3 dir = mC.transform.forward;
                mMissile.transform.rotation = Quaternion.LookRotation(dir);
                Vector3 pos = mMissile.transform.position;
                mMissile.transform.position = pos;
                // The missile is activated with this skill's data; ConsumeSkill is called only
                // here, at launch, not during wind-up.
                mMissile.Activate(mC.Data.SkillMgr.GetSkillData(mStateName), true);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            // Exit needs CurBool[0], which the launch block sets, as well as EXIT_TIME having
            // passed.
            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.CurBool[0])
            {
                return "SIdle";
            }
            return mStateName;
        }
    }

}
