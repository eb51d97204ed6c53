/*
 * Casts a party buff. After Skill2 plays past TRIGGER_TIME / FixedAnimTime with Flag(0), it spawns
 * a red power-up effect, consumes the skill and adds BuffPowerupRed at this skill's level to every
 * unit that GetPartiesInRadius returns for the caster's tag within RANGE of VisualPos.
 */
using UnityEngine;

namespace Game
{
	public class Skill44 : SkillBase
	{
		public const string ANIM = "Base Layer.Attacks.Skill2";
		public const float TRIGGER_TIME = 0.4f;
		public const float EXIT_TIME = 1.0f;
		public const float RANGE = 15;
		
		private PP.PhantomParticle _effect;
		
		public Skill44(UnitController controller, StateProcess owner) : base(owner, controller, "Skill44")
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
				_effect = GameTool.ReleaseEffectAt("eft_powerup_red|Skill44", mC.VisualPos);
				
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
				var mates = GameTool.GetPartiesInRadius(mC.gameObject.tag, mC.VisualPos, RANGE);
				for (int i = 0; i < mates.Count; i++)
				{
					mates[i].Data.BuffMgr.AddBuff("BuffPowerupRed", Data.Level, mC);
				}
			}
			// Exit also needs CurBool[0], the same index the trigger gate uses, so the state
			// cannot end before that gate has been reached.
			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.CurBool[0])
			{
				return CIdle;
			}
			return mStateName;
		}
	}
}
