using UnityEngine;

namespace Game
{
	public class BuffConnectSender : BuffBase
	{
		protected PP.PhantomParticle _pot1;
		protected float _elapsedTime;

		public BuffConnectSender(UnitController uc, BuffData data, UnitController sender)
			: base(uc, data, sender)
		{
		}

		public override void ApplyAttribute(UnitAttribute attr)
		{
			attr.AnimSpeedMultiplier += Data.param2;
		}

		//! override to do whatever you want at initialize time
		public override void Initialize()
		{
			_pot1 = GameTool.ReleaseEffectAt("eft_connect_evil_energy|Skill65", _controller.Visual.CenterSlot.position);
		}

		//! override to clean up
		public override void Exit()
		{
			_pot1.StopEmit();
		}

		//! override to do something when re-applying the buff
		public override void Reset()
		{
			_elapsedTime = 0f;
		}

		//! override to do something during update
		public override bool Update()
		{
			_elapsedTime += Time.deltaTime;

			_pot1.transform.position = _controller.Visual.CenterSlot.position;

			if (_elapsedTime > _data.Life)
			{
				return true;
			}

			return false;
		}
	}
}
