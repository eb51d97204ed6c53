/*
 * Shows ice on the unit and keeps a pooled aura on it, lowering animation speed by param1 with no
 * PrefId exception. Update only moves the aura and returns false on every frame, so this buff
 * never asks to end itself. Exit hides the ice and fades the aura.
 */
using UnityEngine;
using PP;

namespace Game
{
	/// <summary>
	/// 不可移动不可动
	/// param1 - 减少动作速度系数
	/// </summary>
	public class BuffFreezeSphere : BuffBase
	{
		protected PhantomParticle _effect;
		protected float _elapsedTime;
		
		public BuffFreezeSphere (UnitController uc, BuffData data, UnitController sender) : base (uc, data, sender)
		{
			
		}
		
		#region implemented abstract members of BuffBase
		public override void ApplyAttribute (UnitAttribute attr)
		{
			attr.AnimSpeedMultiplier -= _data.param1;
		}
		
		public override void Initialize ()
		{
			_controller.Visual.ShowIce (true, 0.3f);

			_effect = ResourceCache.Pool.GetObject ("eft_freeze_aura|Skill76", true).GetComponent<PhantomParticle> ();
			_effect.transform.position = _controller.transform.position;
			_effect.Reset ();
		}
		
		public override void Reset ()
		{
			// A dead unit keeps its current effect state, and the timer is not reset.
			if (_controller.IsDead) {
				return;
			}
			_elapsedTime = 0;
			_effect.Reset ();
		}
	
		public override bool Update ()
		{
			_effect.transform.position = _controller.VPos;
			return false;
		}
	
		public override void Exit ()
		{
			_controller.Visual.ShowIce (false, 0.7f);
			_effect.StopSmoothly (0.5f);
		}
		
		#endregion
	}
}
