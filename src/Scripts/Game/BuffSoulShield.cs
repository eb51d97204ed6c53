/*
 * Adds param1 to the unit's damage cut for Life seconds while a pooled SoulShieldController is
 * activated for the unit and kept at its visual position. The shield is exposed read-only through
 * ShieldController and stays null until Initialize runs. Reset restarts the timer and the shield,
 * and Exit deactivates it.
 */
using UnityEngine;
using PP;

namespace Game
{
	/// <summary>
	/// Buff giving damage reduction
	/// param1 - 伤害减免系数
	/// </summary>
	public class BuffSoulShield : BuffBase
	{
		protected SoulShieldController shield;
		protected float _elapsedTime;
		
		public SoulShieldController ShieldController {
			get {
				return this.shield;
			}
		}
		
		public BuffSoulShield (UnitController uc, BuffData data, UnitController sender) : base (uc, data, sender)
		{
			
		}
		
		#region implemented abstract members of BuffBase
		
		public override void ApplyAttribute (UnitAttribute attr)
		{
			attr.DamageCut += _data.param1;
		}
		
		public override void Initialize ()
		{
			shield = ResourceCache.Pool.GetObject ("eft_soul_shield|Skill12", true).GetComponent<SoulShieldController> ();
			shield.transform.position = _controller.Visual.transform.position;
			// Activate receives the buff's owner, not the sender, so the shield is bound to the
			// protected unit.
			shield.Activate (_controller);
		}
		
		public override void Reset ()
		{
			_elapsedTime = 0;
			shield.Reset ();
		}
		
		public override bool Update ()
		{
			shield.transform.position = _controller.Visual.transform.position;
			_elapsedTime += Time.deltaTime;
			if (_elapsedTime > _data.Life) {
				return true;
			}

			return false;
		}
		
		public override void Exit ()
		{
			shield.Deactivate ();
		}
		#endregion
		
	}
}
