/*
 * Stores the ordered stage list as inspector-editable LevelItems. Each LevelItem names a menu
 * scene and a battle scene, an optional BGM, whether a partner aids, and waves of units. BossData
 * picks the unit shown as the stage's boss, and GetExportInfo turns the list into a plain-text
 * report with one block per stage and one line per unit.
 */
using UnityEngine;
using System.Collections.Generic;
using AdvancedInspector;

namespace Game
{
	public class LevelData : MonoBehaviour
	{
		[Collection(AlwaysExpanded = true)]
		public List<LevelItem> Levels;

		[Inspect(Priority = 0)]
		public void Patch()
		{
			foreach(var level in Levels)
			{
				foreach(var wave in level.Waves)
				{
					foreach(var unit in wave.Units)
					{
					}
				}
			}
		}

		[System.Serializable]
		public class LevelRecord
		{
			public int AidId = -1;
			public float clearTime;
		}

		[System.Serializable]
		public class LevelItem
		{
			[Background(1f, 1f, 0f)]
			public string MenuLevel;

			public string BattleLevel;

			public bool NeedAid;

			public string BGM = string.Empty;

			[Collection(AlwaysExpanded = true)]
			public List<UnitWave> Waves = new List<UnitWave>();

			public override string ToString()
			{
				string str = MenuLevel;
				if (NeedAid)
				{
					str += "[Aid]";
				}
				if (Waves != null)
				{
					for(int i = 0; i < Waves.Count; i++)
					{
						str += "[" + Waves[i].ToString() + "]";
					}
				}
				return str;
			}

			/// <summary>
			/// Returns the first unit marked isBoss, scanning waves and units in order. Without one
			/// it falls back to the first unit of the last wave, so the stage needs at least one
			/// wave holding a unit.
			/// </summary>
			public UnitData BossData
			{
				get
				{
					int i, j;
					UnitData u;
					for(i = 0; i < Waves.Count; i++)
					{
						for(j = 0; j < Waves[i].Units.Count; j++)
						{
							u = Waves[i].Units[j];
							if (u.isBoss)
							{
								return u;
							}
						}
					}
					UnitWave lastWave = Waves[Waves.Count - 1];
					return lastWave.Units[0];
				}
			}
		}

		/// <summary>
		/// start shifts the printed stage number to i + start, and index is printed unchanged
		/// before each level's position in Levels; start 10 and index 2 give "Stage10|…|Index:2:0"
		/// for the first level.
		/// </summary>
		public string GetExportInfo(int start, int index)
		{
			string str = string.Empty;
			for(int i = 0; i < Levels.Count; i++)
			{
				LevelItem l = Levels[i];
				str += "\n";
				str += "Stage" + (i + start).ToString();
				str += "|" + l.BGM;
				if (l.NeedAid)
				{
					str += "|Partner";
				}
				str += "|Index:" + index.ToString() + ":" + i.ToString();
				str += "\n----------------------------------------------------------------\n";
				for(int j = 0; j < l.Waves.Count; j++)
				{
					UnitWave wave = l.Waves[j];
					for(int k = 0; k < wave.Units.Count; k++)
					{
						UnitData data = wave.Units[k];
						string d = data.PrefId + "|Level:" + data.Level.ToString() + "|Reborn:" + data.Reborn.ToString() + "|AI:" + data.AILevel;
						d += "|Items:" + data.ItemMgr.ItemList.Count;
						d += "|BornBuffs:" + data.BuffMgr.BuffList.Count;
						d += "|SkillLocked:";
						// The flag turns true as soon as any one skill is locked and writes "T";
						// "F" is written only when no skill is locked.
						bool allLocked = false;
						foreach(var skill in data.SkillMgr.SkillList)
						{
							if (skill.Locked)
							{
								d += "T";
								allLocked = true;
								break;
							}
						}
						if (!allLocked)
							d += "F";
						d += "|DropHeart:";
						if (data.DropHeart)
						{
							d += "T";
						}
						else
						{
							d += "F";
						}
						d += "|Fixed:";
						if (data.UseFixData)
						{
							d += "T";
							d += "|HP:" + data.FixData.FixData.Hp;
							d += "|DamageAddition:" + data.FixData.FixData.DamageAddition;
							d += "|AgiSpeed:" + data.FixData.FixData.AgiSpeed;
							d += "|CDReduction:" + data.FixData.FixData.CDReduction;
						}
						else
						{
							d += "F";
						}
						
						str += d;
						// The units of a wave are separated by newlines with none after the last,
						// and a divider closes each wave.
						if (k < wave.Units.Count - 1)
						{
							str += "\n";
						}
					}
					str += "\n----------------------------------------------------------------\n";
				}
			}
			return str;
		}
	}
}
