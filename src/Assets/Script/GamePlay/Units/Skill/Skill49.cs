/*
 * Drops a bleeding sphere. Past TRIGGER_TIME / FixedAnimTime with Flag(0), it takes a pooled
 * BuffSphereController, places it at the visual's position and sets it to apply BuffBleeding at
 * this skill's level. The sphere targets units carrying the caster's enemy tag within range 20 for
 * Data.Param1, and then the skill is consumed.
 */
using UnityEngine;

namespace Game
{
	public class Skill49 : SkillBase
	{
		public const string ANIM = "Base Layer.Attacks.Skill1";
		public const float TRIGGER_TIME = 0.5f;
		public const float EXIT_TIME = 1.0f;
		public const float RANGE = 15;
		
		public Skill49(UnitController controller, StateProcess owner) : base(owner, controller, "Skill49")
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
				var ballEffect = ResourceCache.Pool.GetObject("eft_bleeding_sphere|Skill49", true).GetComponent<BuffSphereController>();
				ballEffect.transform.position = mC.Visual.transform.position;
				ballEffect.BuffName = "BuffBleeding";
				ballEffect.BuffLevel = Data.Level;
				// Using EnemyTag turns the sphere against opponents, whereas the healing sphere
				// uses the caster's own tag.
				ballEffect.ApplyTag = mC.EnemyTag;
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
