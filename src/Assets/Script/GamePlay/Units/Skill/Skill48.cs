/*
 * Drops a healing sphere. Past TRIGGER_TIME / FixedAnimTime with Flag(0), it takes a pooled
 * BuffSphereController, places it at the visual's position and sets it to apply BuffHealing at
 * this skill's level. The sphere targets units with the caster's own tag within range 20 for
 * Data.Param1, and then the skill is consumed.
 */
using UnityEngine;

namespace Game
{
	public class Skill48 : SkillBase
	{
		public const string ANIM = "Base Layer.Attacks.Skill1";
		public const float TRIGGER_TIME = 0.5f;
		public const float EXIT_TIME = 1.0f;
		public const float RANGE = 15;
		
		public Skill48(UnitController controller, StateProcess owner) : base(owner, controller, "Skill48")
		{
			_useAgi = true;
		}
		public override void SSInterruptedExit(string goalState)
		{
			
		}
		public override void SStateEnter(string prevState)
		{
			mC.Visual.Animator.Play(ANIM, 0, 0);
		}
		public override string SStateUpdate(StateProcess owner)
		{
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
				var ballEffect = ResourceCache.Pool.GetObject("eft_healing_sphere|Skill48", true).GetComponent<BuffSphereController>();
				ballEffect.transform.position = mC.Visual.transform.position;
				ballEffect.BuffName = "BuffHealing";
				ballEffect.BuffLevel = Data.Level;
				// The caster's own tag makes the sphere apply to allies.
				ballEffect.ApplyTag = mC.tag;
				ballEffect.Range = 20;
				ballEffect.Life = Data.Param1;
				ballEffect.Sender = mC;
				ballEffect.Activate();
				
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
			}
			// Leaving needs both the exit time and CurBool[0].
			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.CurBool[0])
			{
				return CIdle;
			}
			return mStateName;
		}
	}
}
