/*
 * Charges and fires one forward energy missile. Entering the state faces the goal position, plays
 * the attack animation and places a charge effect 4 units in front of the unit. SStateUpdate fires
 * the missile once the scaled trigger time has passed. It returns to SIdle after the scaled exit
 * time. Both the normal exit and the interrupted exit reset the charge effect's playback rate.
 */
using UnityEngine;
using DG.Tweening;
using PP;

namespace Game
{
    /// <summary>
    /// 蓄力射击
    /// </summary>
    public class Skill60 : SkillBase
    {
        public const string ANIM_ATTACK1 = "Base Layer.Attacks.SpecialAttack1";
        /// <summary>
        /// Both times are divided by FixedAnimTime in SStateUpdate, so they are times at animation
        /// speed 1. With FixedAnimTime 2 the missile fires after 0.5s and the state ends after
        /// 0.7s.
        /// </summary>
        public const float TRIGGER_TIME = 1f;
        public const float EXIT_TIME = 1.4f;

        /// <summary>
        /// Held from enter to exit so either exit path can reach the same effect instance.
        /// </summary>
        protected PP.PhantomParticle _warmEft;

        public Skill60(UnitController controller, StateProcess owner
            ) :
            base(owner, controller, "Skill60")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);

            mC.Visual.Animator.Play(ANIM_ATTACK1);

            _warmEft = ResourceCache.Pool.GetObject(
                "eft_archer_energy|Skill60", true).GetComponent<PP.PhantomParticle>();
            _warmEft.transform.position = mC.Visual.CenterSlot.position + mC.Visual.transform.forward * 4f;
            _warmEft.transform.rotation = Quaternion.LookRotation(mC.Visual.transform.forward);
            _warmEft.Reset();
            // Plays the charge effect at the animation's speed so it stays in step with the
            // attack.
            _warmEft.PlaybackTime_RunMode = FixedAnimTime;
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            _warmEft.StopSmoothly(0.4f);
            // Restores normal speed so the effect fades out at rate 1 instead of this cast's
            // scaled rate.
            _warmEft.PlaybackTime_RunMode = 1f;
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime &&
                owner.Flag(0))
            {
                var missile = ResourceCache.Pool.GetObject(
                    "eft_archer_energy_missile|Skill60", true).GetComponent<MissileController>();
                // Uses the same point as the charge effect, 4 units ahead of the center slot, so
                // the shot leaves from the charge.
                missile.transform.position = mC.Visual.CenterSlot.position + mC.Visual.transform.forward * 4f;
                missile.CollisionParty = mC.EnemyTag;
                missile.transform.rotation = Quaternion.LookRotation(mC.Visual.transform.forward);

                missile.Activate(mC.Data.SkillMgr.GetSkillData(mStateName, false), true);
                // The skill is consumed only here, so an interruption before the trigger time
                // leaves it unconsumed.
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
            {
                _warmEft.PlaybackTime_RunMode = 1f;
                return "SIdle";
            }
            return mStateName;
        }
    }
}
