/*
 * Buff that heals its own unit once per second by a fraction of its max HP, crediting the heal to
 * the unit itself.
 */
using UnityEngine;

namespace Game
{
	public class BornBuffLifeRegeneration : BuffBase
	{

		protected float _hpTime;
		protected float _perHP;

		public BornBuffLifeRegeneration(UnitController uc, BuffData data, UnitController sender)
			: base(uc, data, sender)
		{

		}

		public override void Initialize()
		{
			_hpTime = 0f;
		}

		public override bool Update()
		{
			_hpTime += Time.deltaTime;
			// Every full second heals MaxHP times param1, truncated to int (1000 × 0.02 = 20); the
			// timer resets to zero, so any overshoot is dropped.
			if (_hpTime >= 1f)
			{
				_hpTime = 0f;
				_perHP = _controller.Data.MaxHP * _data.param1;
				_controller.AddHP(_controller, "BornBuffLifeRegeneration",(int)_perHP);
			}

			return false;
		}
	}
}
