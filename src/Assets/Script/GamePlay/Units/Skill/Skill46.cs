/*
 * Runs a breath laser. Entering plays BreathAttack_Start, sets the BreathAttack animator bool,
 * faces GoalPos and starts a yellow warm-up effect at the weapon slot. During warm-up, a
 * player-controlled unit cancels to idle when the current touch ends, clearing the bool. At
 * TRIGGER_TIME / FixedAnimTime it consumes the skill, shakes the camera and deals continuous
 * damage to enemies in a 12 by LAZER_LEN rectangle. The bool is cleared 0.5 before EXIT_TIME, and
 * the state ends at EXIT_TIME.
 */
using UnityEngine;

namespace Game
{
	public class Skill46 : SkillBase
	{
		public const string ANIM = "Base Layer.Attacks.BreathAttack_Start";
		protected PP.PhantomParticle _warmEffect;
		public float TRIGGER_TIME = 0.7f;
		public float EXIT_TIME = 3f;
		public float LAZER_LEN = 50;
		/// <summary>
		/// True from entry until the laser fires; while true, SCanBeInterrupt accepts any goal
		/// state.
		/// </summary>
		protected bool _isWarmingup;
		
		public Skill46(UnitController controller, StateProcess owner) : base(owner, controller, "Skill46")
		{
			_useAgi = true;
		}
		public override void SStateEnter(string prevState)
		{
			_isWarmingup = true;
			mC.Visual.Animator.Play(ANIM, 0, 0);
			mC.Visual.Animator.SetBool("BreathAttack", true);
			mC.LookAtPos(mC.GoalPos);
			_warmEffect = GameTool.ReleaseEffectAt("eft_laser_warmup_yellow|Skill46", mC.Visual.WeaponSlot.transform.position);
			if (mC.ControlType == UnitController.EType.Player)
			{
				BattleUIManager.Instance.UISkillIdentifier.ActivateRect(TRIGGER_TIME / FixedAnimTime, mC.GoalPos, 12, 80, mC);
			}
		}
		public override bool SCanBeInterrupt(string goalState)
		{
			if (_isWarmingup) return true;
			return SState.Interruptable(goalState);
		}
		public override void SSInterruptedExit(string goalState)
		{
			// Clears BreathAttack here as well, since otherwise only the cancel and late-exit
			// branches of SStateUpdate reset it.
			_warmEffect.StopSmoothly(0.3f);
			mC.Visual.Animator.SetBool("BreathAttack", false);
		}
		public override string SStateUpdate(StateProcess owner)
		{
			if (_isWarmingup)
			{
				if (mC.ControlType == UnitController.EType.Player)
				{
					var touch = BattleInputManager.CurTouch();
					if (touch.TouchPhase == ETouchPhase.Ended)
					{
						_warmEffect.StopSmoothly(0.3f);
						if (mC.ControlType == UnitController.EType.Player)
						{
							BattleUIManager.Instance.UISkillIdentifier.Deactivate();
						}
						mC.Visual.Animator.SetBool("BreathAttack", false);
						return CIdle;
					}
				}
			}
			
			// The warm-up effect tracks the weapon slot only until the trigger time.
			if (owner.CurStateElapsedTime <= TRIGGER_TIME / FixedAnimTime)
			{
				_warmEffect.transform.position = mC.Visual.WeaponSlot.transform.position;
			}
			
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
				EZCameraShake.CameraShaker.Instance.StartShake(1.5f, 16, 0, 2, 2.5f);
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
				_isWarmingup = false;
				GameTool.ReleaseEffectAt("eft_laser_yellow|Skill46", (mC.Visual.transform.position + mC.transform.forward * 8), Quaternion.LookRotation(mC.transform.forward));
				var enemies = GameTool.GetEnemiesInRect(mC, 12, LAZER_LEN);				
				for (int i = 0; i < enemies.Count; i++)
				{					
					enemies[i].HurtContinuous(mC, Damage(enemies[i]), 1.5f, "eft_laser_explode_yellow|Skill46");
				}				
			}
			// Example: with EXIT_TIME 3 and FixedAnimTime 1, BreathAttack turns false after 2.5
			// and the state ends after 3.
			if (owner.CurStateElapsedTime > (EXIT_TIME - 0.5f) / FixedAnimTime && owner.Flag(1))
			{
				mC.Visual.Animator.SetBool("BreathAttack", false);
			}
			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
			{
				return CIdle;
			}
			return mStateName;
		}
	}
}
