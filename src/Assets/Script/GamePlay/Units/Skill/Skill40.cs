/*
 * Turns the unit toward its current target and plays an attack animation. Once the elapsed state
 * time passes a trigger point scaled by FixedAnimTime, it releases an effect at the target, hurts
 * the target and consumes the skill. After a later scaled exit point it sets a state flag and
 * returns to idle.
 */
using UnityEngine;

namespace Game
{
	public class Skill40 : SkillBase
	{
		public const string ANIM = "Base Layer.Attacks.Attack2";
		public const float TRIGGER_TIME = 0.7f;
		public const float EXIT_TIME = 1.2f;
		protected PP.PhantomParticle mEffect;
		
		public Skill40(UnitController controller, StateProcess owner) : base(owner, controller, "Skill40")
		{
			_useAgi = true;
		}
		public override void SStateEnter(string prevState)
		{
			Vector3 targetPos = mC.CurTarget.transform.position;
			mC.LookAtPos(targetPos);
			mC.Visual.Animator.Play(ANIM, 0, 0);
		}
		public override string SStateUpdate(StateProcess owner)
		{
			AnimatorStateInfo info = mC.Visual.CurStateInfo;
			// Example: with FixedAnimTime at 1, the hit lands once elapsed time exceeds 0.7 s, and
			// the exit check passes after 1.2 s.
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
				Vector3 targetPos = mC.CurTarget.transform.position;
				GameTool.ReleaseEffectAt("eft_lightning_red|Skill40", targetPos);
				mC.CurTarget.Hurt(mC, Damage(mC.CurTarget),
					Vector3.down, "eft_hit_blood|Battle", EHitDir.Forward, -1, 0.4f, string.Empty, false);
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
			}
			
			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
			{
				mC.State.CurBool[0] = true;
				return CIdle;
			}
			return mStateName;
		}
	}
}
