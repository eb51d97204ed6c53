/*
 * Heals the unit once per second by an amount computed from the sender's attributes and param1,
 * while a pooled healing effect tracks the unit's center slot. It changes no attributes. Update
 * returns false on every frame, so the buff never ends itself, and Exit only stops the effect
 * emitting.
 */
using UnityEngine;
using PP;

namespace Game
{
	public class BuffHealing : BuffBase
	{
		protected PhantomParticle _effect;
		protected float _elapsedTime;
		
		public BuffHealing (UnitController uc, BuffData data, UnitController sender) : base (uc, data, sender)
		{
		}
		
		#region implemented abstract members of BuffBase
		
		public override void ApplyAttribute (UnitAttribute attr)
		{
			
		}
		
		public override void Initialize ()
		{
			_effect = ResourceCache.Pool.GetObject ("eft_buff_healing|Skill48", true).GetComponent<PhantomParticle> ();
			_effect.transform.position = _controller.Visual.CenterSlot.position;
			_effect.Reset ();
			
			_elapsedTime = 0;
		}
		
		public override void Reset ()
		{
			// _elapsedTime is not cleared here, so the next heal keeps its current one-second
			// phase.
			_effect.Reset ();
		}
		
		public override bool Update ()
		{
			_effect.transform.position = _controller.Visual.CenterSlot.position;
			_elapsedTime += Time.deltaTime;
			if (_elapsedTime >= 1) {
				_elapsedTime = 0;
				//灵疗师，范围内单位每秒恢复生命
				int value = CalculateDamage (_sender, Data.param1);
				_controller.AddHP(_controller, "BuffHealing", value);
			}

			return false;
		}
		
		public override void Exit ()
		{
			_effect.StopEmit ();
		}
		#endregion
	}
}
