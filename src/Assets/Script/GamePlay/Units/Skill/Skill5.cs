/*
 * Performs a dash. On entry the controller teleports DASH_LEN along Dir at once, while the visual,
 * detached by SyncToController = false, stays at its start point. Each update then moves the
 * visual from that start to the controller's position along GameData.Curves[1]. The skill is
 * consumed on entry, and SCanBeInterrupt always refuses. When the ratio reaches 1, DoExit
 * reattaches the visual, resets the dash trigger and stops the wind effect before returning to
 * idle.
 */
using UnityEngine;

namespace Game
{
	public class Skill5 : SkillBase
	{	
		public const float DASH_TIME = 0.4f;	
		public const float DASH_LEN = 30;
		
		protected Vector3 mDashStartPos;
		private PP.PhantomParticle _windEffect;
		
		public Skill5(UnitController controller, StateProcess owner) : base(owner, controller, "Skill5")
		{
			_useAgi = true;
		}
		public override void SStateEnter(string prevState)
		{
			_windEffect = GameTool.ReleaseEffectAt("eft_dash_trial|Skill5",
				mC.Visual.transform.position + mC.Visual.transform.forward * 6);
			Vector3 toPos = mC.transform.position + Dir.normalized * DASH_LEN;
			// The start point must be recorded before Teleport moves the controller, because the
			// visual's lerp runs from here.
			mDashStartPos = mC.Visual.transform.position;
			mC.Visual.SyncToController = false;
			mC.LookAtPos(toPos);
			mC.Move(Vector3.zero);
			mC.Visual.TriggerDash(1);
			// PrefId P21 starts the dash animation at normalized time 0.3 instead of 0.
			if (mC.Data.PrefId == "P21")
			{
				mC.Visual.Animator.Play("Base Layer.Dashes.DashForward", 0, 0.3f);
			}
			else
			{
				mC.Visual.Animator.Play("Base Layer.Dashes.DashForward", 0, 0);
			}			
			mC.Teleport(toPos);
			mC.Data.SkillMgr.ConsumeSkill(mStateName);
		}		
		private void DoExit()
		{
			mC.Visual.TriggerDash(-1);
			mC.Visual.SyncToController = true;
			mC.Visual.TriggerRun(false);
			_windEffect.Stop();
		}
		public override void SSInterruptedExit(string goalState)
		{
			// Snaps the controller back to where the visual has got to, so the unit does not jump
			// to the dash end on interruption.
			mC.transform.position = mC.Visual.transform.position;
			DoExit();
		}
		public override bool SCanBeInterrupt(string goalState)
		{
			return false;
		}
		public override string SStateUpdate(StateProcess owner)
		{
			_windEffect.transform.position = mC.Visual.transform.position + mC.Visual.transform.forward * 6;
			// Example: with DASH_TIME 0.4 and FixedAnimTime 1, 0.2 elapsed gives a ratio of 0.5,
			// and the curve value at 0.5 sets the visual's fraction of the path.
			float ratio = mC.State.CurStateElapsedTime / (DASH_TIME / FixedAnimTime);
			AnimationCurve curve = GameManager.GameData.Curves[1];
			float temp = curve.Evaluate(ratio);
			mC.Visual.transform.position = Vector3.Lerp(mDashStartPos, mC.transform.position, temp);
			AnimatorStateInfo info = mC.Visual.CurStateInfo;
			if (info.IsName("Base Layer.Dashes.DashForward") && !mC.State.CurBool[0])
			{
				mC.State.CurBool[0] = true;
			}
			if (info.IsName("Base Layer.Dashes.DashForward"))
			{
			}
			// After DashForward has been seen (CurBool[0]) and the animator has left it, the dash
			// trigger is reset.
			if (!info.IsName("Base Layer.Dashes.DashForward") && mC.State.CurBool[0])
			{
				mC.Visual.TriggerDash(-1);
			}
			
			if (ratio >= 1)
			{
				DoExit();
				if (mC.Data.PrefId == "P21")
				{
					EZCameraShake.CameraShaker.Instance.StartShake(1.2f, 16, 0, 0.1f, 0.2f);
				}
				return CIdle;
			}
			return mStateName;
		}
	}
}
