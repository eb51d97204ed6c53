/*
 * Buff that adds param1 to DamageAddition and heals the unit once per second, spreading param2 of
 * its max HP across Life, while a pooled effect follows the unit.
 */
using UnityEngine;

namespace Game
{
	public class BuffFireRecover : BuffBase
	{
		protected PP.PhantomParticle _effect;
		protected float _elapsedTime;
		protected float _hpTime;
		protected float _perHP;

		public BuffFireRecover(UnitController uc, BuffData data, UnitController sender)
			: base(uc, data, sender)
		{

		}

		public override void ApplyAttribute(UnitAttribute attr)
		{
			attr.DamageAddition += _data.param1;
		}

		public override void Initialize()
		{
			_effect = ResourceCache.Pool.GetObject("eft_fire_recover|Skill72", true).GetComponent<PP.PhantomParticle>();
			_effect.transform.position = _controller.transform.position;
			_effect.Reset();

			_hpTime = 0f;
			// Fixed at first application: MaxHP 1000, param2 0.3 and Life 5 give 60 per second,
			// truncated to int when applied.
			_perHP = _controller.Data.MaxHP * _data.param2 / _data.Life;
		}

		public override void Reset()
		{
			_elapsedTime = 0f;
			_effect.Reset();
		}

		public override bool Update()
		{
			_effect.transform.position = _controller.VPos;

			_hpTime += Time.deltaTime;
			if (_hpTime >= 1f)
			{
				_hpTime = 0f;
				_controller.AddHP(_controller, "BuffFireRecover", (int)_perHP);
			}

			_elapsedTime += Time.deltaTime;
			// The buff ends only after Life plus one extra second, not after Life.
			if (_elapsedTime > _data.Life + 1f)
			{
				return true;
			}

			return false;
		}

		public override void Exit()
		{
			_effect.StopSmoothly(.4f);
		}
	}
}
