/*
 * Fires a missile from the unit's weapon. Entry faces the goal and starts the attack clip. The
 * update then takes a pooled missile effect and keeps it at the weapon slot. At the trigger time
 * it points the missile along the unit's forward direction, activates it with this skill's data
 * and consumes the skill. Every threshold is divided by FixedAnimTime, so the steps follow the
 * animation speed.
 */
using UnityEngine;

namespace Game
{
	public class Skill1 : SkillBase
	{
        public const string ANIM = "Base Layer.Attacks.RangeAttack12";
        public const float TRIGGER_TIME = 0.44f;
        public const float EXIT_TIME = 0.6f;

        protected PP.PhantomParticle mEffect;
        protected MissileController mMissile;
        protected bool _isWarmingup = false;

		public Skill1(UnitController controller, StateProcess owner) : base(owner, controller, "Skill1")
        {
            _useAgi = true;
        }

        public override void SSInterruptedExit(string goalState)
        {
            // Only a missile that has been spawned but not yet launched is stopped here. mEffect
            // stays null until the spawn step runs, because entry clears it.
            if (_isWarmingup && mEffect != null)
            {
                mEffect.StopSmoothly(0.5f);
            }
        }

        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);
            mC.Visual.Animator.Play(ANIM, 0, 0f);
            _isWarmingup = true;
            mEffect = null;
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // With AnimSpeed 2 the 0.1 threshold becomes 0.05 s, so the missile appears right
            // after the clip starts.
            if (owner.CurStateElapsedTime > 0.1f / FixedAnimTime && owner.Flag(2))
            {
                mEffect = ResourceCache.Pool.GetObject("eft_missile_black_hole|Skill1", true).GetComponent<PP.PhantomParticle>();
                mEffect.Reset();
                mMissile = mEffect.GetComponent<MissileController>();
                mMissile.StopMove();
                Vector3 pos = mC.Visual.WeaponSlot.transform.position;
                mMissile.transform.position = pos;
                mMissile.CollisionParty = mC.EnemyTag;
            }

            if (owner.CurBool[2] && owner.CurStateElapsedTime < TRIGGER_TIME / FixedAnimTime)
            {
                Vector3 pos = mC.Visual.WeaponSlot.transform.position;
                mMissile.transform.position = pos;
            }

            AnimatorStateInfo animState = mC.Visual.CurStateInfo;
            // The launch comes at 0.44 s, scaled. Setting CurBool[0] here is what lets the exit
            // check below pass, so the state can't go idle before the missile is fired.
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;
                mC.State.CurBool[0] = true;
                Vector3 forwardDir = mC.transform.forward;
                mMissile.transform.rotation = Quaternion.LookRotation(forwardDir);
                Vector3 pos = mMissile.transform.position;
                mMissile.transform.position = pos;
                mMissile.Activate(mC.Data.SkillMgr.GetSkillData(mStateName), false);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.CurBool[0])
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
