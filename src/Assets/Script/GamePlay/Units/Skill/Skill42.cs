/*
 * Drives a three-hit melee combo that cycles the Attack1, Attack2 and Attack3 animations through
 * TriggerAttack. The state ends when the animator reaches Idle after Attack1 has been seen. On
 * entry, running stops and the weapon is shown. Attack1 is triggered directly if the Attack
 * parameter is already 1 or the unit came from moving; otherwise it is first played and then
 * triggered. SStateReset and, in auto mode, SStateUpdate queue the next hit while
 * SkillMgr.CheckSkill passes, clearing the matching CurBool entry so that hit's consume step can
 * fire again. Every exit path triggers attack -1 and hides the weapon.
 */
using UnityEngine;

namespace Game
{
	public class Skill42 : SkillBase
	{
		public const string ANIM_ATTACK1 = "Base Layer.Attacks.Attack1";
		public const string ANIM_ATTACK2 = "Base Layer.Attacks.Attack2";
		public const string ANIM_ATTACK3 = "Base Layer.Attacks.Attack3";
		public const string ANIM_IDLE = "Base Layer.Idle";
		public const string ANIM_TRANS = 
			"Base Layer.Attacks.Attack3 -> Base Layer.Attacks.Attack1";
		public const float ATTACK1_EXIT_TIME = 0.7f;
		
		public Skill42(UnitController controller, StateProcess owner) : base(owner, controller, "Skill42")
		{
			_useAgi = true;
		}
		public override void SStateEnter(string prevState)
		{
			mC.Visual.TriggerRun(false);
			mC.Visual.ShowWeapon(true);
			if (mC.Visual.Animator.GetInteger("Attack") == 1
				|| prevState == CMove)
			{
				mC.Visual.TriggerAttack(1);
			}
			else
			{
				mC.Visual.Animator.Play(ANIM_ATTACK1);
				mC.Visual.TriggerAttack(1);
			}
			
			mC.LookAtPos(mC.CurTarget.transform.position);
		}
		/// <summary>
		/// Returns true on every path; when CheckSkill fails nothing is queued. Attack1 chains to
		/// Attack2 only before 0.7 of its normalized time, so a late press does not extend the
		/// combo from Attack1.
		/// </summary>
		public override bool SStateReset()
		{
			if (!mC.Data.SkillMgr.CheckSkill(mStateName, 0))
			{
				return true;
			}
			
			var info = mC.Visual.CurStateInfo;
			if (info.IsName(ANIM_ATTACK1) && info.normalizedTime < ATTACK1_EXIT_TIME)
			{
				mC.Visual.TriggerAttack(2);
				_owner.CurBool[2] = false;
			}
			else if (info.IsName(ANIM_ATTACK2))
			{
				mC.Visual.TriggerAttack(3);
				_owner.CurBool[3] = false;
			}
			else if (info.IsName(ANIM_ATTACK3))
			{
				mC.Visual.TriggerAttack(1);
				_owner.CurBool[1] = false;
			}
			return true;
		}
		public override void SSInterruptedExit(string goalState)
		{
			mC.Visual.TriggerAttack(-1);
			mC.Visual.ShowWeapon(false);
		}
		public override string SStateUpdate(StateProcess owner)
		{
			// Ends the combo as soon as the current target is dead, before turning to face it
			// again.
			if (mC.CurTarget.IsDead)
			{
				mC.Visual.TriggerAttack(-1);
				mC.Visual.ShowWeapon(false);
				return CIdle;
			}
			
			mC.LookAtPos(mC.CurTarget.transform.position);
			AnimatorStateInfo info = mC.Visual.CurStateInfo;
			if (mC.Mode == UnitController.EMode.Auto)
			{
				// In auto mode the combo also stops when the target leaves the attack radius.
				if (!GameTool.CheckEnemyInAttackRadius(mC, mC.CurTarget, 1))
				{
					mC.Visual.TriggerAttack(-1);
					mC.Visual.ShowWeapon(false);
					return CIdle;
				}
				if (mC.Data.SkillMgr.CheckSkill(mStateName, 0))
				{
					if (info.IsName(ANIM_ATTACK1))
					{
						mC.Visual.TriggerAttack(2);
						owner.CurBool[2] = false;
					}
					else if (info.IsName(ANIM_ATTACK2))
					{
						mC.Visual.TriggerAttack(3);
						owner.CurBool[3] = false;
					}					
					else if (info.IsName(ANIM_ATTACK3))
					{
						mC.Visual.TriggerAttack(1);
						owner.CurBool[1] = false;
					}
				}
			}
			
			// Consumes the skill once per hit: Attack1 only after half its normalized time,
			// Attack2 and Attack3 on their own flag indices.
			if (info.IsName(ANIM_ATTACK1) && info.normalizedTime > 0.5f
				&& owner.Flag(1))
			{
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
			}
			else if (info.IsName(ANIM_ATTACK2) && owner.Flag(2))
			{
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
			}
			else if (info.IsName(ANIM_ATTACK3) && owner.Flag(3))
			{
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
			}
			// CurBool[0] records that Attack1 has been reached, so an Idle frame ends the state
			// only after the combo has actually started.
			if (info.IsName(ANIM_ATTACK1)) owner.CurBool[0] = true;
			if (info.IsName(ANIM_IDLE) && owner.CurBool[0])
			{
				mC.Visual.TriggerAttack(-1);
				mC.Visual.ShowWeapon(false);
				return CIdle;
			}
			
			return mStateName;
		}
	}
}
