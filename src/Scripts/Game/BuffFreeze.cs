/*
 * Slows the unit's animation by param1 while showing ice on its visual and a pooled aura effect
 * that follows it. The buff ends once elapsed time passes Life. Initialize creates the effect and
 * Update moves it and counts time. Reset restarts both the timer and the effect unless the unit is
 * dead, and Exit hides the ice and fades the effect out.
 */
using UnityEngine;
using PP;

namespace Game
{
	/// <summary>
	/// 不可移动不可动
	/// param1 - 减少动作速度系数
	/// </summary>
	public class BuffFreeze : BuffBase
	{
		protected PhantomParticle _effect;
		protected float _elapsedTime;
		
		public BuffFreeze (UnitController uc, BuffData data, UnitController sender) : base (uc, data, sender)
		{
			
		}
		
		#region implemented abstract members of BuffBase
		public override void ApplyAttribute (UnitAttribute attr)
		{
			float multiply = _data.param1;
			if (_controller.Data.PrefId == "P2") {
				//禁疗者免疫冰冻效果，只受60%
				multiply *= 0.6f;
			}
			
			// Example: param1 0.5 lowers the multiplier by 0.5, or by 0.3 for a unit whose PrefId
			// is P2.
			attr.AnimSpeedMultiplier -= multiply;
		}
		
		public override void Initialize ()
		{
			_controller.Visual.ShowIce (true, 0.3f);
			_effect = ResourceCache.Pool.GetObject ("eft_freeze_aura|Skill14:Skill52:BornBuffFrostAdd:Item8", true).GetComponent<PhantomParticle> ();
			_effect.transform.position = _controller.transform.position;
			_effect.Reset ();
		}
		
		public override void Reset ()
		{
			// On a dead unit, both the timer and the particle are left as they are.
			if (_controller.IsDead) {
				return;
			}
			_elapsedTime = 0;
			_effect.Reset ();
		}
	
		public override bool Update ()
		{
			_effect.transform.position = _controller.VPos;
			_elapsedTime += Time.deltaTime;
			if (_elapsedTime > _data.Life) {
				return true;
			}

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
