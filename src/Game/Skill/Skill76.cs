/*
 * Drops a freeze sphere at the caster's position once TRIGGER_TIME / FixedAnimTime passes, then
 * returns to idle after EXIT_TIME / FixedAnimTime. The sphere applies BuffFreezeSphere at the
 * skill's level to units with the enemy tag within 20 units and lasts Param1; the skill is
 * consumed only at that moment.
 */
using UnityEngine;

namespace Game
{
    public class Skill76 : SkillBase
    {
        public const string ANIM = "Base Layer.Attacks.Skill2";
		public const float TRIGGER_TIME = 0.4f;
		public const float EXIT_TIME = 1f;
        public const float RANGE = 15f;

        public Skill76(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill76")
        {
            _useAgi = true;
        }

        public override void SSInterruptedExit(string goalState)
        {
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0f);
        }

        public override string SStateUpdate(StateProcess owner)
        {
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
                // The sphere is a pooled object; every field below is set before Activate, so
                // values from an earlier use are overwritten.
                BuffSphereController sphere = ResourceCache.Pool.GetObject("eft_snow_sphere|Skill76", true).GetComponent<BuffSphereController>();
                sphere.transform.position = mC.Visual.transform.position;
                sphere.BuffName = "BuffFreezeSphere";
                sphere.BuffLevel = Data.Level;
                sphere.ApplyTag = mC.EnemyTag;
                sphere.Range = 20f;
                sphere.Life = Data.Param1;
                sphere.Sender = mC;
                sphere.Activate();

                mC.Data.SkillMgr.ConsumeSkill(mStateName);
			}

			// Exit checks CurBool[0] rather than a separate flag.
			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.CurBool[0])
            {
                return SName_Idle;
            }
            return mStateName;
        }        
    }
}
