/*
 * Buff whose overrides all do nothing; Update returns false whether or not the battle manager
 * reports the battle as initialised, so the buff changes no state.
 */
using UnityEngine;

namespace Game
{
	public class BornBuffAutoBlock : BuffBase
	{
		public BornBuffAutoBlock(UnitController uc, BuffData data, UnitController sender)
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
			if (!GameManager.BattleMgr.BattleInited)
			{
				return false;
			}

			return false;
		}

		public override void Exit()
		{
		}
	}
}
