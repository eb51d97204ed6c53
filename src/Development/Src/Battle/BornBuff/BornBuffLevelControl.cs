/*
 * Buff that only changes attributes, strengthening the unit while its PHPOri value is under 0.3.
 */
using UnityEngine;

namespace Game
{
	public class BornBuffLevelControl : BuffBase
	{
		public BornBuffLevelControl(UnitController uc, BuffData data, UnitController sender)
			: base(uc, data, sender)
		{

		}

		public override void ApplyAttribute(UnitAttribute attr)
		{
			// Below 0.3, adds param1 to DamageCut, param2 to AnimSpeedMultiplier and a fixed 0.5
			// to DamageAddition; at 0.3 or above it adds nothing.
			if (_controller.Data.PHPOri < 0.3f)
			{
				attr.DamageCut += _data.param1;
				attr.AnimSpeedMultiplier += _data.param2;

				attr.DamageAddition += 0.5f;
			}
		}

		public override void Initialize()
		{
		}

		public override void Reset()
		{
		}

		public override bool Update()
		{
			return false;
		}

		public override void Exit()
		{
		}
	}
}
