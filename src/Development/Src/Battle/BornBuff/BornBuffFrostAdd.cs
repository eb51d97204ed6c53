/*
 * Buff with empty overrides: it changes no attributes, does no per-frame work, and its Update
 * always returns false.
 */
using UnityEngine;

namespace Game
{
	public class BornBuffFrostAdd : BuffBase
	{
		public BornBuffFrostAdd(UnitController uc, BuffData data, UnitController sender)
			: base(uc, data, sender)
		{

		}

		public override void ApplyAttribute(UnitAttribute attr)
		{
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
