/*
 * Blinks the unit DASH_LEN units along Dir. On entry a vanish effect plays, the controller is
 * teleported, the visual is hidden and moved to the new spot, and the skill is consumed. After
 * TRIGGER_TIME the visual reappears with a flash and shine, and after EXIT_TIME the state goes
 * idle.
 */
using UnityEngine;

namespace Game
{
	public class Skill17 : SkillBase
    {
        public const float TRIGGER_TIME = 0.1f;
        public const float EXIT_TIME = 0.3f;
        public const float DASH_LEN = 34f;

        public Skill17(UnitController controller, StateProcess owner) : base(owner, controller, "Skill17")
        {
            _useAgi = true;
        }

        /// <summary>
        /// Refuses every interruption, including the forced states.
        /// </summary>
        public override bool SCanBeInterrupt(string goalState)
        {
            return false;
        }

        public override void SStateEnter(string prevState)
        {
            GameTool.ReleaseEffectAt("eft_disappear_flash2|Skill17", mC.Visual.CenterSlot.transform.position);
            // A zero Dir normalizes to zero, leaving pos at the unit's current position.
            Vector3 pos = mC.transform.position + Dir.normalized * DASH_LEN;
            mC.LookAtPos(pos);
            mC.Teleport(pos);
            mC.Visual.gameObject.SetActive(false);
            mC.Visual.gameObject.transform.position = mC.transform.position;
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // These thresholds aren't divided by FixedAnimTime, so the reappearance at 0.1 s and
            // the exit at 0.3 s don't change with animation speed.
            if (owner.CurStateElapsedTime > TRIGGER_TIME && owner.Flag(0))
            {
                mC.Visual.gameObject.SetActive(true);
                GameTool.ReleaseEffectAt("eft_appear_flash2|Skill17", mC.Visual.CenterSlot.transform.position);
                mC.Visual.DoBrightShine(2f, EXIT_TIME);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME && owner.Flag(1))
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
