/*
 * Buff that raises animation speed by param2 and CDReduction by param1, shows an effect that
 * follows the unit, and ends after Life seconds.
 */
using UnityEngine;

namespace Game
{
	public class BuffBloodAwake : BuffBase
	{
		protected float _elapsedTime;
		protected PP.PhantomParticle _buffEft;

		public BuffBloodAwake(UnitController uc, BuffData data, UnitController sender)
			: base(uc, data, sender)
		{
		}

		public override void ApplyAttribute(UnitAttribute attr)
		{
			attr.AnimSpeedMultiplier += _data.param2;
			attr.CDReduction += _data.param1;
		}

		public override void Initialize()
		{
			_buffEft = GameTool.ReleaseEffectAt("eft_awake_blood_buf|Skill39", _controller.Visual.transform.position);
		}

		public override void Reset()
		{
			// Reapplication restarts the lifetime but keeps the effect already spawned, so no
			// second effect is created.
			_elapsedTime = 0f;
		}

		public override bool Update()
		{
			_elapsedTime += Time.deltaTime;
			_buffEft.transform.position = _controller.Visual.transform.position;
			if (_elapsedTime > _data.Life)
			{
				return true;
			}
			return false;
		}

		public override void Exit()
		{
			// Stops emission of the effect spawned in Initialize.
			_buffEft.StopEmit();
		}
	}
}
