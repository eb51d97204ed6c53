/*
 * Cuts incoming damage by param1 and restores part of the unit's MaxHP once per second, with a
 * pooled ice guard effect following the unit. Two timers run side by side: _hpTime paces the
 * healing and _elapsedTime ends the buff once it passes Life. Exit releases a burst effect at the
 * unit and fades the guard.
 */
using UnityEngine;

using PP;

namespace Game
{
	public class BuffIceShield : BuffBase
	{
		protected PhantomParticle _effect;
		protected float _elapsedTime;
		protected float _hpTime;
		protected float _perHP;
		
		//==========================================
		public BuffIceShield (UnitController uc, BuffData data, UnitController sender) : base (uc, data, sender)
		{
			
		}
	
		public override void ApplyAttribute (UnitAttribute attr)
		{
			attr.DamageCut += _data.param1;
		}
	
		public override void Initialize ()
		{
			_effect = ResourceCache.Pool.GetObject ("eft_ice_guard|Skill16", true).GetComponent<PhantomParticle> ();
			_effect.transform.position = _controller.transform.position;
			_effect.Reset ();
			_hpTime = 0;
			// Example: MaxHP 1000, param2 0.3 and Life 6 give 300 / 5 = 60 HP per tick. The int
			// cast at AddHP drops any fraction.
			_perHP = _controller.Data.MaxHP * _data.param2 / (_data.Life - 1);
		}
	
		public override void Reset ()
		{
			_elapsedTime = 0;
			_effect.Reset ();
		}
		
		public override bool Update ()
		{
			_effect.transform.position = _controller.VPos;
			_hpTime += Time.deltaTime;
			//护盾状态下每秒恢复最大HP的一部分
			if (_hpTime >= 1) {
				_hpTime = 0;
				_controller.AddHP(_controller, "BuffIceShield", (int)_perHP);
			}
			_elapsedTime += Time.deltaTime;
			if (_elapsedTime > _data.Life) {
				return true;
			}
			return false;
		}
	
		public override void Exit ()
		{
			GameTool.ReleaseEffectAt ("eft_ice_guard_exp|Skill16", _controller.transform.position);
			_effect.StopSmoothly (0.4f);
		}
	}
}
