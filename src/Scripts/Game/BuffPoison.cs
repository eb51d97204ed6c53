/*
 * Deals damage from the sender to the unit once per second for Life seconds. The per-tick amount
 * is computed once in Initialize from the sender's attributes and param1. A poison effect follows
 * the unit's center slot, and Reset restarts both timers without recomputing the damage.
 */
using UnityEngine;
using PP;

namespace Game
{
	/// <summary>
	/// 毒药效果，持续时间内每秒损失生命值
	/// param1 - 毒药伤害值系数
	/// </summary>
	public class BuffPoison : BuffBase
	{
		protected PhantomParticle _buffEft;
		protected float _checkTime = 0;
		protected float _elapsedTime;
		protected int _perDamage;


		public BuffPoison (UnitController uc, BuffData data, UnitController sender) : base (uc, data, sender)
		{
			
		}
		
		#region implemented abstract members of BuffBase
		
		public override void ApplyAttribute (UnitAttribute attr)
		{
			
		}
		
		public override void Initialize ()
		{
			int value = CalculateDamage (_sender, Data.param1);
			_checkTime = 0;
			_elapsedTime = 0;
			// Example: value 100 with Life 6 gives 100 / 5 = 20 per tick. The fraction is dropped,
			// so 103 also gives 20.
			_perDamage = (int)(value / (Data.Life - 1));// in case of buff time ends damage not arrive and buff not deleted
			_buffEft = GameTool.ReleaseEffectAt ("eft_poison|Skill26", _controller.Visual.CenterSlot.position);
		}
		
		public override void Reset ()
		{
			_checkTime = 0;
			_elapsedTime = 0;
		}
		
		public override void Exit ()
		{
			_buffEft.StopEmit ();
		}

		public override bool Update ()
		{
			_checkTime += Time.deltaTime;
			_elapsedTime += Time.deltaTime;
			_buffEft.transform.position = _controller.Visual.CenterSlot.position;
			if (_checkTime >= 1) {
				_checkTime = 0;
				bool isDead = _controller.ReduceHp(_sender, "BuffPoison", _perDamage, false);

				// When a tick kills the unit, Update returns false at once and skips the Life
				// check for that frame.
				if (isDead) {
					return false;
				}
			}
			if (_elapsedTime > _data.Life) {
				return true;
			}
			
			return false;
		}
		#endregion
		
		
	}
}
