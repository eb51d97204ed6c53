/*
 * Base for timed unit effects: it stores the affected unit, its BuffData and the unit that applied
 * it, offers a shared damage formula, and exposes virtual hooks that subclasses override.
 */
using UnityEngine;

namespace Game
{
	public class BuffBase
	{
		protected UnitController _controller;
		protected BuffData _data;
		protected UnitController _sender;

		public BuffBase(UnitController uc, BuffData data, UnitController sender)
		{
			_controller = uc;
			_data = data;
			_sender = sender;
		}

		public UnitController Sender
		{
			get { return _sender; }
		}

		public BuffData Data
		{
			get { return _data; }
		}

		/// <summary>
		/// Uses the sender's Atk and DamageAddition but the affected unit's DamageCut: power 2, Atk
		/// 100, addition 0.5 and cut 0.2 give 240, which is truncated, scaled by DAMAGE_FIX and
		/// rounded.
		/// </summary>
		public int CalculateDamage(UnitController sender, float power)
		{
			float damage = power * sender.Data.Atk;
			damage *= (1f + sender.Data.DamageAddition);
			damage *= (1f - _controller.Data.DamageCut);
			int targetDamage = (int)damage;

			targetDamage = Mathf.RoundToInt(targetDamage * GameDef.DAMAGE_FIX);
			return targetDamage;
		}

		public virtual void ApplyAttribute(UnitAttribute attr)
		{
		}

		public virtual void Initialize()
		{
		}

		/// <summary>
		/// Subclasses here return true once their elapsed time passes Life.
		/// </summary>
		public virtual bool Update()
		{
			return false;
		}

		public virtual void Reset()
		{
		}

		public virtual void Exit()
		{
		}
	}
}
