/*
 * Fires three fireballs in a fan. Entering faces GoalPos, plays BreathAttack_Start with the
 * BreathAttack bool off, and spawns a warm-up effect that follows the weapon slot while
 * _isWarmingup is true. At TRIGGER_TIME / FixedAnimTime, three pooled missiles launch from the
 * weapon slot: one straight ahead and one 30 degrees to each side. Each collides with the enemy
 * tag and is activated with this skill's data, and then the skill is consumed once.
 */
using UnityEngine;

namespace Game
{
	public class Skill47 : SkillBase
	{	
		protected PP.PhantomParticle mEffect;
		
		public const string ANIM = "Base Layer.Attacks.BreathAttack_Start";
		public const float TRIGGER_TIME = 0.64f;
		public const float EXIT_TIME = 1.2f;
		protected bool _isWarmingup;
		
		public Skill47(UnitController controller, StateProcess owner) : base(owner, controller, "Skill47")
		{
			_useAgi = true;
		}
		public override void SSInterruptedExit(string goalState)
		{
			// The warm effect is stopped only if the interruption comes before the fireballs
			// launch.
			if (_isWarmingup && mEffect != null)
			{
				mEffect.StopSmoothly(0.1f);
			}
		}
		public override void SStateEnter(string prevState)
		{
			mC.LookAtPos(mC.GoalPos);
			mC.Visual.Animator.Play(ANIM, 0, 0);
			mC.Visual.Animator.SetBool("BreathAttack", false);
			mEffect = GameTool.ReleaseEffectAt("eft_fireball_warm|Skill47",
					mC.Visual.WeaponSlot.transform.position);
			mEffect.Reset();
			_isWarmingup = true;
		}
		public override string SStateUpdate(StateProcess owner)
		{
			if (_isWarmingup)
			{
				mEffect.transform.position = mC.Visual.WeaponSlot.transform.position;
			}
			
			AnimatorStateInfo info = mC.Visual.CurStateInfo;			
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
				_isWarmingup = false;
				// i = 0 keeps forward, i = 1 turns 30 degrees about Y, and i = 2 turns -30
				// degrees.
				for (int i = 0; i < 3; i++)
				{
					var missile = ResourceCache.Pool.GetObject("eft_fire_ball|Skill47", true).GetComponent<MissileController>();
					missile.transform.position = mC.Visual.WeaponSlot.transform.position;
					
					Vector3 dir = mC.transform.forward;
					if (i == 1)
					{
						dir = Quaternion.Euler(0, 30, 0) * mC.transform.forward;
					}
					else if (i == 2)
					{
						dir = Quaternion.Euler(0, -30, 0) * mC.transform.forward;
					}
					
					missile.transform.rotation = Quaternion.LookRotation(dir);
					missile.CollisionParty = mC.EnemyTag;
					missile.Activate(mC.Data.SkillMgr.GetSkillData(mStateName, false), true);
				}
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
			}
			
			// Leaving needs both the exit time and CurBool[0], the index used by the trigger gate.
			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.CurBool[0])
			{
				return CIdle;
			}
			return mStateName;
		}
	}
}
