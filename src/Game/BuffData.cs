/*
 * Holds one buff's prefab id and level, and builds the object that carries out the buff's
 * behavior. DataPref loads a prefab from Resources under "Buffs/" plus PrefId on first access and
 * caches its BuffDataPref component. Life, param1 and param2 scale that component's min/max ranges
 * by Level. Init must run before Reset, Update or Exit, because it creates the implementation that
 * those methods call without a null check. Only ApplyAttribute and Exit return early when their
 * data is missing.
 */
namespace Game
{
	using UnityEngine;

	[System.Serializable]
	public class BuffData
	{
		/// <summary>
		/// Both constructors replace this initializer. The value selects both the prefab that
		/// DataPref loads and the implementation class that Init builds.
		/// </summary>
		public string PrefId = "Freeze";
		public int Level;

		/// <summary>
		/// Stays null until DataPref first loads it; later reads reuse it.
		/// </summary>
		protected BuffDataPref mDataPref;

		protected UnitController _controller;
		/// <summary>
		/// The unit that applied the buff. It is passed to the implementation together with the
		/// target unit.
		/// </summary>
		protected UnitController _sender;
    
		protected BuffBase _buffImpl;
    
		public BuffData(string id, int level)
		{
			PrefId = id;
			Level = level;
		}
        
		/// <summary>
		/// Defaults to "BornBuffIronSkin" at level 0, which Init maps to BornBuffIronSkin.
		/// </summary>
		public BuffData()
		{
			PrefId = "BornBuffIronSkin";
			Level = 0;
		}

		public BuffBase Impl
		{
			get
			{
				return _buffImpl;
			}
		}

		public BuffDataPref DataPref
		{
			get
			{
				if (mDataPref == null)
				{
					// Only runs on a cache miss, so each instance loads the resource at most once.
					var obj = Resources.Load("Buffs/" + PrefId) as GameObject;
					mDataPref = obj.GetComponent<BuffDataPref>();
				}

				return mDataPref;
			}
		}

		public float Life
		{
			get
			{
				// The float cast prevents integer division, which would give 0 for every level
				// below MAX_LEVEL. If MAX_LEVEL were 10, Level 5 gives 0.5 and the midpoint of
				// LifeMin and LifeMax. Mathf.Lerp clamps to [0,1], so higher levels give LifeMax.
				var value = Level / (float)SkillDataPref.MAX_LEVEL;
				return Mathf.Lerp(DataPref.LifeMin, DataPref.LifeMax, value);
			}
		}

		public float param1
		{
			get
			{
				// Uses the same level fraction and clamping as Life, applied to the Param1 range.
				var value = Level / (float)SkillDataPref.MAX_LEVEL;
				return Mathf.Lerp(DataPref.Param1Min, DataPref.Param1Max, value);
			}
		}

		public float param2
		{
			get
			{
				// Uses the same level fraction and clamping as Life, applied to the Param2 range.
				var value = Level / (float)SkillDataPref.MAX_LEVEL;
				return Mathf.Lerp(DataPref.Param2Min, DataPref.Param2Max, value);
			}
		}

		public void Init(UnitController unit, UnitController sender)
		{
			_controller = unit;
			_sender = sender;

			// Matching is exact and case-sensitive. Both "BornBuffIronSkin" and
			// "BornBuffIronSkinWeak" map to BornBuffIronSkin. An unmatched id logs an error
			// instead of assigning an implementation.
			if (PrefId == "BuffFreeze")
				_buffImpl = new BuffFreeze(unit, this, sender);
			else if (PrefId == "BuffIceShield")
				_buffImpl = new BuffIceShield(unit, this, sender);
			else if (PrefId == "BuffSoulShield")
				_buffImpl = new BuffSoulShield(unit, this, sender);
			else if (PrefId == "BuffFire")
				_buffImpl = new BuffFire(unit, this, sender);
			else if (PrefId == "BuffLightningSword")
				_buffImpl = new BuffLightningSword(unit, this, sender);
			else if (PrefId == "BornBuffIronSkin" || PrefId == "BornBuffIronSkinWeak")
				_buffImpl = new BornBuffIronSkin(unit, this, sender);
			else if (PrefId == "BuffBloodSphere")
				_buffImpl = new BuffBloodSphere(unit, this, sender);
			else if (PrefId == "BuffLightningAwake")
				_buffImpl = new BuffLightningAwake(unit, this, sender);
			else if (PrefId == "BuffFireAwake")
				_buffImpl = new BuffFireAwake(unit, this, sender);
			else if (PrefId == "BuffBloodAwake")
				_buffImpl = new BuffBloodAwake(unit, this, sender);
			else if (PrefId == "BornBuffAutoBlock")
				_buffImpl = new BornBuffAutoBlock(unit, this, sender);
			else if (PrefId == "BuffTimeDistortion")
				_buffImpl = new BuffTimeDistortion(unit, this, sender);
			else if (PrefId == "BuffPowerupRed")
				_buffImpl = new BuffPowerupRed(unit, this, sender);
			else if (PrefId == "BuffPoison")
				_buffImpl = new BuffPoison(unit, this, sender);
			else if (PrefId == "BuffPoison2")
				_buffImpl = new BuffPoison2(unit, this, sender);
			else if (PrefId == "BuffHealing")
				_buffImpl = new BuffHealing(unit, this, sender);
			else if (PrefId == "BuffBleeding")
				_buffImpl = new BuffBleeding(unit, this, sender);
			else if (PrefId == "BornBuffLevelControl")
				_buffImpl = new BornBuffLevelControl(unit, this, sender);
			else if (PrefId == "BornBuffLifeSteal")
				_buffImpl = new BornBuffLifeSteal(unit, this, sender);
			else if (PrefId == "BornBuffReflection")
				_buffImpl = new BornBuffReflection(unit, this, sender);
			else if (PrefId == "BornBuffLifeRegeneration")
				_buffImpl = new BornBuffLifeRegeneration(unit, this, sender);
			else if (PrefId == "BornBuffFireAdd")
				_buffImpl = new BornBuffFireAdd(unit, this, sender);
			else if (PrefId == "BornBuffFrostAdd")
				_buffImpl = new BornBuffFrostAdd(unit, this, sender);
			else if (PrefId == "BuffConnectEvil")
				_buffImpl = new BuffConnectEvil(unit, this, sender);
			else if (PrefId == "BuffConnectAngel")
				_buffImpl = new BuffConnectAngel(unit, this, sender);
			else if (PrefId == "BuffConnectSender")
				_buffImpl = new BuffConnectSender(unit, this, sender);
			else if (PrefId == "BuffConnectSenderAngel")
				_buffImpl = new BuffConnectSenderAngel(unit, this, sender);
			else if (PrefId == "BuffFireRecover")
				_buffImpl = new BuffFireRecover(unit, this, sender);
			else if (PrefId == "BuffPowerupGreen")
				_buffImpl = new BuffPowerupGreen(unit, this, sender);
			else if (PrefId == "BuffFreezeSphere")
				_buffImpl = new BuffFreezeSphere(unit, this, sender);
			else if (PrefId == "BornBuffLifeStealWeak")
				_buffImpl = new BornBuffLifeStealWeak(unit, this, sender);
			else if (PrefId == "BuffBatteryBonus")
				_buffImpl = new BuffBatteryBonus(unit, this, sender);			
			else
				Debug.LogError("cant find buff in prefab: " + PrefId);


			// Runs after the constructor has received the unit, this data and the sender.
			_buffImpl.Initialize();
		}

		public void Reset()
		{
			_buffImpl.Reset();
		}

		public void Exit()
		{
			// Reading DataPref fills mDataPref when it is not yet cached, so the next line can use
			// the field directly. Buffs of type Born skip the implementation's Exit.
			if (DataPref == null)
				return;

			if (mDataPref.Type != EBuffType.Born)
				_buffImpl.Exit();
		}

		public void ApplyAttribute(UnitAttribute attr)
		{
			// Lets attribute passes run before Init without failing.
			if (_buffImpl == null)
				return;

			_buffImpl.ApplyAttribute(attr);
		}

		/// <summary>
		/// Passes on the implementation's result unchanged.
		/// </summary>
		public bool Update()
		{
			return _buffImpl.Update();
		}
	}
}
