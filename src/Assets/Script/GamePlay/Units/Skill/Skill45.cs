/*
 * Heals the current team target. Entering faces the ally, plays the special attack and starts a
 * warm-up effect at the weapon slot, which each update keeps moving with the weapon. Past the
 * scaled trigger time, the warm-up stops and a pooled ball effect is launched, with its gravity
 * and collision both aimed at the ally's center slot. On collision, the ball restores part of the
 * caster's max HP. An interrupted exit stops the warm-up emission.
 */
using UnityEngine;

namespace Game
{
	public class Skill45 : SkillBase
	{	
		protected PP.PhantomParticle mEffect;
		
		public const string ANIM = "Base Layer.Attacks.SpecialAttack1";
		public const float TRIGGER_TIME = 1.5f;
		public const float EXIT_TIME = 1.6f;
		protected bool _isWarmingup;
		protected PP.PhantomParticle _warmEffect;
		
		public Skill45(UnitController controller, StateProcess owner) : base(owner, controller, "Skill45")
		{
		}
		public override void SSInterruptedExit(string goalState)
		{
			_warmEffect.StopEmit();
		}
		public override void SStateEnter(string prevState)
		{
			mC.LookAtPos(mC.CurTeamTarget.VisualPos);
			mC.Visual.Animator.Play(ANIM, 0, 0);
			
			_warmEffect = GameTool.ReleaseEffectAt("eft_healing_warm|Skill45", mC.Visual.WeaponSlot.transform.position);
			_isWarmingup = true;
		}
		public override string SStateUpdate(StateProcess owner)
		{
			AnimatorStateInfo info = mC.Visual.CurStateInfo;
			_warmEffect.transform.position = mC.Visual.WeaponSlot.transform.position;
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
				_warmEffect.StopEmit();				
				_isWarmingup = false;
				
				var effect = ResourceCache.Pool.GetObject("eft_healing_ball|Skill45", true).GetComponent<PP.PhantomParticle>();
				effect.transform.position = mC.Visual.WeaponSlot.transform.position;
				effect.Reset();
				var effLayer = effect.GetLayer("parent");
				var gravity = effLayer.GetModifier(PP.NodeModifierData.EType.Gravity);
				gravity.GravityGoal = mC.CurTeamTarget.Visual.CenterSlot;
				// Captured at launch so the heal goes to the ally chosen now, even if
				// CurTeamTarget changes before the ball arrives.
				var target = mC.CurTeamTarget;
				var collision = effLayer.CollisionData;
				collision.CollisionTarget = mC.CurTeamTarget.Visual.CenterSlot;
				// Cleared first because the effect comes from a pool and may still carry listeners
				// from an earlier use.
				collision.CollisionEvent.RemoveAllListeners();
				collision.CollisionEvent.AddListener(
					delegate(PP.CollideParam param)
					{
						if (target.IsDead) return;
					
						// Example: MaxHP 1000 and Param1 0.15 heal 150, and any fraction is
						// truncated by the int cast.
						int val = (int)(mC.Data.MaxHP * Data.Param1);
						target.AddHP(mC, "Skill45", val);
						GameTool.ReleaseEffectAt("eft_bloodreturn_exp_green|Skill45", target.Visual.CenterSlot.position);
					});
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
			}
			
			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
			{
				return CIdle;
			}
			return mStateName;
		}
	}
}
