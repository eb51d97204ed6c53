/*
 * Throws a freezing snow missile. A warm-up flash appears at the left weapon on entry and tracks
 * the weapon slot on each update until the scaled trigger time. At that point the flash stops and
 * a pooled missile is placed at the weapon slot. The missile is given BuffFreeze at the skill's
 * level, aimed along the unit's forward direction and activated, and the skill is consumed. The
 * state goes back to idle after the scaled exit time.
 */
using UnityEngine;

namespace Game
{
	public class Skill14 : SkillBase
    {
        public const string ANIM = "Base Layer.Attacks.Attack4";
        public const float TRIGGER_TIME = 0.35f;
        public const float EXIT_TIME = 0.6f;
        protected MissileController mMissile;
        protected bool _isWarmingup = false;
        protected PP.PhantomParticle _warmupEft;

        public Skill14(UnitController controller, StateProcess owner)
            : base (owner, controller, "Skill14")
        {
            _useAgi = true;
        }

        public override void SSInterruptedExit(string goalState)
        {
            // Only before launch is there a live warm-up effect to stop. After launch the missile
            // goes on unaffected.
            if (_isWarmingup)
            {
                _warmupEft.StopEmit();
            }
        }

        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);
            mC.Visual.Animator.Play(ANIM, 0, 0f);
            _isWarmingup = true;
            _warmupEft = GameTool.ReleaseEffectAt("eft_warmup_flash|Skill14", mC.Visual.WeaponLeft.transform.position);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo animState = mC.Visual.CurStateInfo;
            if (_isWarmingup)
            {
                // The flash starts at WeaponLeft but is moved to WeaponSlot from the first update
                // on.
                _warmupEft.transform.position = mC.Visual.WeaponSlot.transform.position;
            }
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;
                _warmupEft.StopEmit();

                mMissile = ResourceCache.Pool.GetObject("eft_missile_snow|Skill14", true).GetComponent<MissileController>();
                mMissile.StopMove();
                mMissile.transform.position = mC.Visual.WeaponSlot.transform.position;
                mMissile.CollisionParty = mC.EnemyTag;
                mMissile.BuffName = "BuffFreeze";
                mMissile.BuffLevel = Data.Level;
                Vector3 forwardDir = mC.transform.forward;
                mMissile.transform.rotation = Quaternion.LookRotation(forwardDir);
                mMissile.Activate(mC.Data.SkillMgr.GetSkillData(mStateName), true);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
