/*
 * An axe kick that opens a fire crack in front of the unit. Entering the state stops the run
 * animation, plays the kick from the start, faces the goal position and flashes the unit. At the
 * scaled trigger time the camera shakes, the skill is consumed, and a crack effect is released at
 * the controller's position with the visual's rotation. Its FireCrackController is then activated
 * with the skill data and the caster. The state returns to SIdle after the scaled exit time.
 */
using UnityEngine;
using DG.Tweening;
using PP;

namespace Game
{
    /// <summary>
    /// 霜冰地裂
    /// </summary>
    public class Skill71 : SkillBase
    {
        public const string ANIM_ATTACK = "Base Layer.Attacks.AxeKick";
        public const float TRIGGER_TIME = 0.4f;
        /// <summary>
        /// At speed 1 the crack opens at 0.4s and the state ends at 0.8s.
        /// </summary>
        public const float EXIT_TIME = 0.8f;

        public Skill71(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill71")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);

            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0f);
            mC.LookAtPos(mC.GoalPos);

            mC.Visual.DoBrightShine(1f, 0.3f);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime &&
                owner.Flag(0))
            {
                EZCameraShake.CameraShaker.Instance.StartShake(1.2f, 16f, 0f, 0.1f, 0.3f);

                // Consumed at the impact, so an interruption before 0.4 scaled seconds leaves the
                // skill unspent.
                mC.Data.SkillMgr.ConsumeSkill(mStateName);

                // The crack starts at the controller's position but takes the visual's rotation,
                // so it runs the way the unit is visibly facing.
                var crack = GameTool.ReleaseEffectAt(
                    "eft_fire_crack|Skill71", mC.transform.position, 
                    mC.Visual.transform.rotation);

                FireCrackController controller = crack.gameObject.GetComponent<FireCrackController>();
                // The crack controller gets the skill data and the caster and handles the crack's
                // effect from here.
                controller.Activate(Data, mC);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
