/*
 * Performs a ground stomp. On entry it plays Skill1 and picks timings per unit: 0.5 and 1.2 for
 * PrefId E34, otherwise 0.3 and 0.6. At the trigger it consumes the skill, shakes the camera, and
 * stuns every enemy within RANGE of VisualPos for Data.Param1, with damage and a knock direction.
 * After the exit time it returns to idle.
 */
using UnityEngine;

namespace Game
{
	public class Skill43 : SkillBase
	{
		public const string ANIM_ATTACK = "Base Layer.Attacks.Skill1";
		protected PP.PhantomParticle _effect;
		public float TRIGGER_TIME = 0.3f;
		public float EXIT_TIME = 0.6f;
		public float RANGE = 14;
		
		public Skill43(UnitController controller, StateProcess owner) : base(owner, controller, "Skill43")
		{
			_useAgi = false;
		}
		public override void SStateEnter(string prevState)
		{
			mC.Visual.TriggerRun(false);
			mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0);
			
			// Both timings are reassigned on every entry, so the fields always match the current
			// unit.
			if (mC.Data.PrefId == "E34")
			{
				TRIGGER_TIME = 0.5f;
				EXIT_TIME = 1.2f;
			}
			else
			{
				TRIGGER_TIME = 0.3f;
				EXIT_TIME = 0.6f;
			}
		}
		public override bool SCanBeInterrupt(string goalState)
		{
			return SState.Interruptable(goalState);
		}
		public override string SStateUpdate(StateProcess owner)
		{
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
				EZCameraShake.CameraShaker.Instance.StartShake(1.5f, 16, 0, 0.1f, 0.5f);
				GameTool.ReleaseEffectAt("eft_ground_tread|Skill43", mC.transform.position);
				var enemies = GameTool.GetEnemiesInRadius(mC, mC.VisualPos, RANGE);
				
				for (int i = 0; i < enemies.Count; i++)
				{
					Vector3 hurtDir = enemies[i].transform.position - mC.VisualPos;
					// An enemy closer than 1 unit (squared length below 1) gives an unreliable
					// direction, so the caster's forward is used instead.
					if (hurtDir.sqrMagnitude < 1) hurtDir = mC.transform.forward;
					enemies[i].Stun(mC, Data.Param1, Damage(enemies[i]),
						hurtDir.normalized, "eft_hit_blood|Battle", EHitDir.Left, -1, 0.4f, string.Empty);
				}
			}
			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
			{
				return CIdle;
			}
			return mStateName;
		}
	}
}
