using UnityEngine;

namespace Game
{
	public class BuffBleeding : BuffBase
	{
		protected PP.PhantomParticle _effect;
		protected float _elapsedTime;

		public BuffBleeding(UnitController uc, BuffData data, UnitController sender)
			: base(uc, data, sender)
		{
		}

		public override void ApplyAttribute(UnitAttribute attr)
		{
		}

		//! override to do whatever you want at initialize time
		public override void Initialize()
		{
			_effect = ResourceCache.Pool.GetObject("eft_bleeding|Skill49", true).GetComponent<PP.PhantomParticle>();
			_effect.transform.position = _controller.Visual.CenterSlot.transform.position;
			_effect.Reset();
			_elapsedTime = 0f;
		}

		//! override to do something when re-applying the buff
		public override void Reset()
		{
			_effect.Reset();
		}

		//! override to do something during update
		public override bool Update()
		{
			_effect.transform.position = _controller.Visual.CenterSlot.transform.position;
			_elapsedTime += Time.deltaTime;
			if (_elapsedTime >= 1f)
			{
				_elapsedTime = 0f;
				int targetDamage = CalculateDamage(_sender, Data.param1);
				_controller.ReduceHp(_sender, "BuffBleeding", targetDamage);
			}
			return false;
		}

		//! override to clean up
		public override void Exit()
		{
			_effect.StopEmit();
		}
	}
}
