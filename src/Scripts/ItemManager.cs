/*
 * Holds a unit's equipment, where each ItemData names a prefab under Resources/Items. Each
 * ItemData loads its ItemDataPref once on first use and scales the prefab's stats and birth buff
 * by the item's Level. ItemManager keeps the list, finds and removes entries by PrefId, and passes
 * Init and ApplyAttribute on to every item, so each item's level-scaled bonuses are added to the
 * attributes passed in.
 */
using AdvancedInspector;
using UnityEngine;
using System.Collections.Generic;
namespace Game
{
	[System.Serializable]
	public class ItemData
	{
		public string PrefId = "Item1";

		public int Level;

		protected ItemDataPref _dataPref;

		/// <summary>
		/// Loaded from Resources on first access and cached; changing PrefId later does not reload
		/// it.
		/// </summary>
		public ItemDataPref DataPref
		{
			get
			{
				if (_dataPref == null)
				{
					GameObject prefObj = Resources.Load("Items/" + PrefId) as GameObject;
					_dataPref = prefObj.GetComponent<ItemDataPref>();
				}
				return _dataPref;
			}
		}

		public int GetSellPrize()
		{
			return DataPref.GetSellPrize(Level);
		}

		protected UnitController _unit;
		public void Init(UnitController unit)
		{
			_unit = unit;
			// Adds the prefab's birth buff, when it has one, to the unit's buff manager at the
			// item's own level.
			if (!string.IsNullOrEmpty(DataPref.BornBuff))
			{
				_unit.Data.BuffMgr.AddBuff(DataPref.BornBuff, Level, _unit);
			}
		}

		public void ApplyAttribute(UnitAttribute attr)
		{
			// Each bonus is added, not assigned, so applying the item twice to one attribute set
			// counts it twice.
			attr.Hp += DataPref.GetHP(Level);
			attr.Atk += DataPref.GetAtk(Level);
			attr.DamageAddition += DataPref.GetDamageAddition(Level);
			attr.DamageCut += DataPref.GetDamageCut(Level);
			attr.AgiSpeed += DataPref.GetAgi(Level);
			attr.CDReduction += DataPref.GetCDReduction(Level);
		}
	}

	[System.Serializable]
	public class ItemManager
	{
		public List<ItemData> ItemList = new List<ItemData>();

		protected UnitController _controller;

		public override string ToString()
		{
			string str = string.Empty;
			if (ItemList != null)
			{
				for(int i = 0; i < ItemList.Count; i++)
				{
					// Each id is followed by "|": two items give "A|B|", and an empty list gives
					// an empty string.
					str += ItemList[i].PrefId + "|";
				}
			}
			return str;
		}

		/// <summary>
		/// Linear search by PrefId; when ids repeat, only the first match is returned, and
		/// RemoveItem likewise removes only the first.
		/// </summary>
		public ItemData GetItem(string item)
		{
			for(int i = 0; i < ItemList.Count; i++)
			{
				if (ItemList[i].PrefId == item)
				{
					return ItemList[i];
				}
			}
			return null;
		}
		public void RemoveItem(string item)
		{
			for(int i = 0; i < ItemList.Count; i++)
			{
				if (ItemList[i].PrefId == item)
				{
					ItemList.RemoveAt(i);
					break;
				}
			}
		}

		public void AddItem(string itemId)
		{
			// New items start at level 0, and duplicate ids are not checked.
			ItemData item = new ItemData();
			item.PrefId = itemId;
			item.Level = 0;
			ItemList.Add(item);
		}

		public bool HasItem(string item)
		{
			for(int i = 0; i < ItemList.Count; i++)
			{
				if (ItemList[i].PrefId == item)
				{
					return true;
				}
			}
			return false;
		}

		public void Init(UnitController uc)
		{
			for(int i = 0; i < ItemList.Count; i++)
			{
				ItemList[i].Init(uc);
			}
			_controller = uc;
		}

		public void ApplyAttribute(UnitAttribute attr)
		{
			if (ItemList == null)
			{
				return;
			}
			for(int i = 0; i < ItemList.Count; i++)
			{
				ItemList[i].ApplyAttribute(attr);
			}
		}
	}
}
