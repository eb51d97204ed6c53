/*
 * Runs a charged laser skill as a state. Entering plays the ranged attack animation, faces GoalPos
 * and spawns a warm-up effect at the weapon slot; each update then decides whether to cancel, fire
 * or finish. During warm-up, a player-controlled unit that is not auto-acting cancels to idle when
 * the current touch ends. Past TRIGGER_TIME / FixedAnimTime with Flag(0), the skill is consumed,
 * the animation paused, and every enemy in a 10 by LAZER_LEN rectangle takes continuous damage.
 * Past EXIT_TIME / FixedAnimTime the animation resumes and the state returns to idle.
 */
using UnityEngine;

namespace Game
{
	public class Skill4 : SkillBase
	{
		public const string ANIM = "Base Layer.Attacks.RangeAttack1";
		protected PP.PhantomParticle _warmEffect;
		public float TRIGGER_TIME = 0.64f;
		public float EXIT_TIME = 1.4f;
		public float LAZER_LEN = 50;
		/// <summary>
		/// Set on entry and cleared when the laser fires; while set, SCanBeInterrupt accepts any
		/// goal state.
		/// </summary>
		protected bool _isWarmingup;
		
		public Skill4(UnitController controller, StateProcess owner) : base(owner, controller, "Skill4")
		{
			_useAgi = true;
		}
		public override void SStateEnter(string prevState)
		{
			_isWarmingup = true;
			mC.Visual.Animator.Play(ANIM, 0, 0);
			mC.LookAtPos(mC.GoalPos);
			_warmEffect = GameTool.ReleaseEffectAt("eft_laser_warmup|Skill4", mC.Visual.WeaponSlot.transform.position);
			if (mC.ControlType == UnitController.EType.Player && !IsAutoAction)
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
			// Unpauses the animation because the fire step pauses it and only the exit-time branch
			// would otherwise resume it.
			mC.Visual.PauseAnimation(false);
			_warmEffect.StopSmoothly(0.3f);
			SoundManager.StopEffectSound(_warmEffect, 0.3f);
		}
		public override string SStateUpdate(StateProcess owner)
		{
			if (_isWarmingup)
			{
				if (mC.ControlType == UnitController.EType.Player && !IsAutoAction)
				{
					var touch = BattleInputManager.CurTouch();
					if (touch.TouchPhase == ETouchPhase.Ended)
					{
						_warmEffect.StopSmoothly(0.3f);
						mC.Visual.PauseAnimation(false);
						if (mC.ControlType == UnitController.EType.Player)
						{
							BattleUIManager.Instance.UISkillIdentifier.Deactivate();
						}
						SoundManager.StopEffectSound(_warmEffect, 0.3f);
						return CIdle;
					}
				}
			}
			
			// The warm-up effect follows the moving weapon slot only up to the trigger time; after
			// that it stays where it was left.
			if (owner.CurStateElapsedTime <= TRIGGER_TIME / FixedAnimTime)
			{
				_warmEffect.transform.position = mC.Visual.WeaponSlot.transform.position;
			}
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
				EZCameraShake.CameraShaker.Instance.StartShake(1.5f, 16, 0, 2, 2.5f);
				mC.Data.SkillMgr.ConsumeSkill(mStateName);
                _isWarmingup = false;
				mC.Visual.PauseAnimation(true);
				GameTool.ReleaseEffectAt("eft_laser_lightning|Skill4", (mC.Visual.transform.position + mC.transform.forward * 3), Quaternion.LookRotation(mC.transform.forward));
				var enemies = GameTool.GetEnemiesInRect(mC, 10, LAZER_LEN);
				
				for (int i = 0; i < enemies.Count; i++)
				{					
					enemies[i].HurtContinuous(mC, Damage(enemies[i]), 1.5f, "eft_laser_explode|Skill4");
				}
			}
			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
			{
				mC.Visual.PauseAnimation(false);
				return CIdle;
			}
			return mStateName;
		}
	}
}
