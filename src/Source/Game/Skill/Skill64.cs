/*
 * Casts a lightning storm at the unit's feet after a roar. Entering the state restarts the
 * animation and plays the roar sound. After the scaled trigger time, the storm controller is
 * placed at the visual's position, activated with the skill data, and the skill is consumed. The
 * state returns to SIdle once the scaled exit time has passed and slot 0 of owner.CurBool is set.
 */
using UnityEngine;

namespace Game
{
    /// <summary>
    /// 终极闪电风暴
    /// </summary>
    public class Skill64 : SkillBase
    {
        public const string ANIM = "Base Layer.Attacks.Skill1";
        public const float TRIGGER_TIME = 0.5f;
        /// <summary>
        /// With FixedAnimTime 1 the storm appears at 0.5s and the state can end from 1.0s.
        /// </summary>
        public const float EXIT_TIME = 1.0f;

        public Skill64(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill64")
        {
            _useAgi = true;
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        /// <summary>
        /// Left empty because enter keeps no effect or object that would need stopping.
        /// </summary>
        public override void SSInterruptedExit(string goalState)
        {
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0);
            SoundManager.Play("audio_dragon_roar|E30");
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime &&
                owner.Flag(0))
            {
                var storm = ResourceCache.Pool.GetObject(
                    "eft_lightning_storm_combined|Skill64", true).GetComponent<LightningStormController>();
                // Uses the visual's position, which can differ from the controller's when the two
                // are out of sync.
                storm.transform.position = mC.Visual.transform.position;

                storm.Activate(Data);
                // Consumed at release, so interrupting before 0.5 scaled seconds does not spend
                // the skill.
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime &&
                owner.CurBool[0])
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
