/*
 * Keeps a unit's active buffs in BuffList, matched by PrefId, and binds them to a controller. Init
 * must run before AddBuff, because AddBuff reads _controller; Init drops stored buffs without
 * calling Exit and re-initialises the rest against the new unit. Update ticks each buff once per
 * call, calls Exit on finished ones and removes them after the loop. ClearBuff exits and removes
 * every buff except the Born type.
 */
namespace Game
{
	using System.Collections.Generic;
	using UnityEngine;
	
	[System.Serializable]
	public class BuffManager
	{		
		public List<BuffData> BuffList = new List<BuffData>();
		protected List<BuffData> _tobeRemoved = new List<BuffData>();

		protected UnitController _controller;

		public override string ToString()
		{
			string res = string.Empty;

			if (BuffList != null)
			{
				for (int i = 0; i < BuffList.Count; i++)
				{
					res += BuffList[i].PrefId + "|";
				}
			}

			return res;
		}

		public bool HasBuff(string id)
		{
			for (int i = 0; i < BuffList.Count; i++)
			{
				if (BuffList[i].PrefId == id)
					return true;
			}

			return false;
		}

		public BuffData GetBuff(string id)
		{
			for (int i = 0; i < BuffList.Count; i++)
			{
				if (BuffList[i].PrefId == id)
					return BuffList[i];
			}

			return null;
		}

		/// <summary>
		/// Re-adding a buff that is already present keeps a single entry: its level only rises
		/// (level 2 held, level 1 added stays 2), and Reset runs either way. A freeze buff is
		/// refused with null while the unit is already in the frozen state.
		/// </summary>
		public BuffData AddBuff(string prefName, int level, UnitController sender)
		{
			if (prefName == "BuffFreeze" && _controller.State.CurrentState == "SFreezed")
				return null;
			
			if (HasBuff(prefName))
			{
				var b = GetBuff(prefName);

				if (level > b.Level)
					b.Level = level;

				b.Reset();				
				return b;
			}

			var bd = new BuffData(prefName, level);		
        
			AddBuff(bd, sender);
			return bd;
		}

		/// <summary>
		/// Normal-type buffs are dropped for dead units; other types still attach.
		/// </summary>
		public void AddBuff(BuffData buff, UnitController sender)
		{
			if (_controller.IsDead && buff.DataPref.Type == EBuffType.Normal)
				return;

            buff.Init(_controller, sender);
			BuffList.Add(buff);
		}

		public void ClearBuff()
		{
			// Targets are collected first and removed afterwards, since removing inside the
			// forward loop would shift indexes and skip entries.
			List<BuffData> ls = new List<BuffData>();
			for (int i = 0; i < BuffList.Count; i++)
			{				
				if (BuffList[i].DataPref.Type == EBuffType.Born)
				{					
					continue;
				}
				ls.Add(BuffList[i]);
			}

			for (int i = 0; i < ls.Count; i++)
			{
				ls[i].Exit();
				BuffList.Remove(ls[i]);
			}
		}

		public void ClearNoExit()
		{
			List<BuffData> ls = new List<BuffData>();
			for (int i = 0; i < BuffList.Count; i++)
			{
				// Born buffs survive only on units tagged Party2Tag; on other units every buff is
				// removed, and Exit is never called.
				if (BuffList[i].DataPref.Type == EBuffType.Born && _controller.gameObject.tag == GameDef.Party2Tag)
				{
					continue;
				}
				ls.Add(BuffList[i]);
			}

			for (int i = 0; i < ls.Count; i++)
				BuffList.Remove(ls[i]);
		}
		public void RemoveBuff(string name)
		{
			for (int i = 0; i < BuffList.Count; i++)
			{
				if (BuffList[i].PrefId == name)
				{
					BuffList[i].Exit();
					// The return right after removal means only the first match goes, and the
					// index shift never matters.
					BuffList.Remove(BuffList[i]);
					return;
				}
			}
		}

		public void Init(UnitController uc)
		{
			_controller = uc;
			ClearNoExit();

			for (int i = 0; i < BuffList.Count; i++)
			{
				BuffList[i].Init(uc, uc);
			}
		}

		public void ApplyAttribute(UnitAttribute attr)
		{
			for (int i = 0; i < BuffList.Count; i++)
				BuffList[i].ApplyAttribute(attr);
		}

		public void Update()
		{
			// The list is a field that persists between calls, so it is emptied before each pass.
			_tobeRemoved.Clear();
			for (int i = 0; i < BuffList.Count; i++)
			{
				var remove = BuffList[i].Update();				

				if (remove)
				{
					_tobeRemoved.Add(BuffList[i]);
					BuffList[i].Exit();
				}
			}

			for (int i = 0; i < _tobeRemoved.Count; i++)
			{
				BuffList.Remove(_tobeRemoved[i]);
			}

		}
	}
}
