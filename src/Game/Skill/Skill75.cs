/*
 * Fires a red tornado missile straight ahead. On entry a pooled effect is placed four units in
 * front of the caster, turned to face forward, and reset, and the camera shakes. At TRIGGER_TIME /
 * FixedAnimTime, the MissileController on that same effect object is aimed at the enemy party and
 * activated with this skill's data. An interrupt before that point stops the effect's emission;
 * after it, the missile is left to fly.
 */
using UnityEngine;
using PP;

namespace Game
{
    public class Skill75 : SkillBase
    {
        protected PhantomParticle mEffect;
        protected MissileController mMissile;

        public const string ANIM = "Base Layer.Attacks.Attack2";
        public const float TRIGGER_TIME = 0.5f;
        public const float EXIT_TIME = 1f;

        protected bool _triggered;

	    public Skill75(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill75")
	    {
            
	    }

        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);
            mC.Visual.Animator.Play(ANIM, 0, 0f);
            mEffect = ResourceCache.Pool.GetObject("eft_tornado_red|Skill75", true).GetComponent<PP.PhantomParticle>();
            mEffect.transform.position = mC.Visual.transform.position + mC.Visual.transform.forward * 4f;
            mEffect.transform.rotation = Quaternion.LookRotation(mC.Visual.transform.forward);
            mEffect.Reset();
            EZCameraShake.CameraShaker.Instance.StartShake(0.8f, 10f, 0.5f, 0.3f, 2.5f);
            // Reset on every entry so an earlier cast's launch does not skip this cast's interrupt
            // cleanup.
            _triggered = false;
        }

        public override void SSInterruptedExit(string goalState)
        {
            if (!_triggered)
            {
                // Only before launch; once the missile is active it is not stopped here.
                mEffect.StopEmit();
            }
        }

        public override string SStateUpdate(StateProcess owner)
        {
            var curInfo = mC.Visual.CurStateInfo;

			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
                _triggered = true;

                // 放导弹
                mMissile = mEffect.GetComponent<MissileController>();
                mMissile.CollisionParty = mC.EnemyTag;
                mMissile.Activate(mC.Data.SkillMgr.GetSkillData(mStateName));
                // Consumed at launch, so a cancelled wind-up costs nothing.
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
			}

			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
            {
                return SName_Idle;
            }
            return mStateName;
        }        
    }
}
