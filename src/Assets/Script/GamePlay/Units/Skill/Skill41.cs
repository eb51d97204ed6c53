/*
 * Summons a zombie ally in front of the caster as a timed state. SCanEnter counts members of the
 * caster's own party whose name matches an entry in ZOMBIES, and allows entry only while that
 * count is below Data.Param1. After entering, the red summon effect follows the weapon slot. Just
 * before the trigger time it stops emitting and flash and appear effects play. At the trigger time
 * a random ZOMBIES unit is added 8 units ahead of the center slot, with the caster's level, tag
 * and Reborn value.
 */
using UnityEngine;

namespace Game
{
	public class Skill41 : SkillBase
	{
		protected PP.PhantomParticle mEffect;
		protected MissileController mMissile;
		public const string ANIM = "Base Layer.Attacks.SpecialAttack1";
		public const float TRIGGER_TIME = 1.5f;
		public const float EXIT_TIME = 1.6f;
		public static string[] ZOMBIES = new string[]
		{
			"unit_e4_zombie",
			"unit_e11_zombie",
		};
		protected bool _isWarmingup;
		protected PP.PhantomParticle _warmEffect;
		
		public Skill41(UnitController controller, StateProcess owner) : base(owner, controller, "Skill41")
		{
		}
		public override bool SCanEnter(string prevState)
		{
			// Any tag other than Party1Tag is treated as Party2, so the caster's own list is
			// always the one counted.
			var mates = mC.gameObject.tag == GameDef.Party1Tag? 
						GameManager.BattleMgr.Party1 : GameManager.BattleMgr.Party2;			
			int num = 0;
			for (int i = 0; i < mates.Count; i++)
			{
				for (int j = 0; j < ZOMBIES.Length; j++)
				{
					if (ZOMBIES[j] == mates[i].name) num++;
				}
			}
			
			// Param1 is truncated to int; example: with Param1 3.0 and two matching zombies alive,
			// 2 < 3 allows a summon, while a third one blocks further casts.
			return num < (int)Data.Param1;
		}
		public override void SSInterruptedExit(string goalState)
		{
			_warmEffect.StopEmit();
		}
		public override bool SCanBeInterrupt(string goalState)
		{
			return SState.Interruptable(goalState);
		}
		public override void SStateEnter(string prevState)
		{
			mC.LookAtPos(mC.GoalPos);
			mC.Visual.Animator.Play(ANIM, 0, 0);
			
			_warmEffect = GameTool.ReleaseEffectAt("eft_summon_red|Skill41",
					mC.Visual.WeaponSlot.transform.position);
			_isWarmingup = true;
		}
		public override string SStateUpdate(StateProcess owner)
		{
			AnimatorStateInfo info = mC.Visual.CurStateInfo;
			_warmEffect.transform.position = mC.Visual.WeaponSlot.transform.position;
			// Uses Flag(2), so these effects play at most with that flag's gate, 0.1 before the
			// spawn at Flag(0).
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime - 0.1f && owner.Flag(2))
			{
				_warmEffect.StopEmit();
				
				GameTool.ReleaseEffectAt("eft_disappear_flash2|Skill41", mC.Visual.WeaponSlot.transform.position);
				GameTool.ReleaseEffectAt("eft_appear_red|Skill41",
										mC.Visual.CenterSlot.transform.position + mC.Visual.transform.forward * 8);
			}
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
				_isWarmingup = false;
				var zombie = GameManager.BattleMgr.AddUnitToPos(
					ZOMBIES[Random.Range(0, ZOMBIES.Length)] + "|Skill41",
					mC.Data.Level, mC.gameObject.tag, 
					mC.Visual.CenterSlot.transform.position + mC.Visual.transform.forward * 8, mC.Data.Reborn);
				zombie.Data.UseFixData = true;
				zombie.Data.FixData.FixData.DamageCut = -0.8f;
				zombie.Data.MustExplode = true;
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
			}
			// Leaving needs both the exit time and Flag(1); otherwise the state keeps returning
			// its own name.
			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
			{
				return CIdle;
			}
			return mStateName;
		}
	}
}
