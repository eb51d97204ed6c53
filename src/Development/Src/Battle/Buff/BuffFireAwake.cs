/*
 * Buff that adds param1 to the unit's animation speed and refreshes the cooldown of its first
 * skill when applied. Once per second it damages every enemy within a radius of 8 and places a
 * small explosion on each, then it ends after Life seconds.
 */
using System.Collections.Generic;
using UnityEngine;

using Skill = Game.SkillData;

namespace Game
{
	public class BuffFireAwake : BuffBase
	{
		protected float _elapsedTime;
		protected PP.PhantomParticle _buffEft;
		protected float _checkTime;

		public BuffFireAwake(UnitController uc, BuffData data, UnitController sender)
			: base(uc, data, sender)
		{
		}

		public override void ApplyAttribute(UnitAttribute attr)
		{
			attr.AnimSpeedMultiplier += _data.param1;
		}

		public override void Initialize()
		{
			_buffEft = GameTool.ReleaseEffectAt("eft_steam_fire|Skill38", _controller.Visual.transform.position);
			_checkTime = 0f;

			// Takes index 0 of the skill list, so the unit must have at least one skill.
			Skill skillData = _controller.Data.SkillMgr.SkillList[0];

			skillData.RefreshCD();
		}

		public override void Reset()
		{
			_elapsedTime = 0f;
		}

		public override bool Update()
		{
			_elapsedTime += Time.deltaTime;

			_checkTime += Time.deltaTime;
			// Strictly greater than, so each tick fires on the first frame after a full second.
			if (_checkTime > 1f)
			{
				_checkTime = 0f;

				List<UnitController> list = GameTool.GetEnemiesInRadius(_controller, 8f);

				// Uses the affected unit's own Atk with param2 as power, computed once per tick
				// and dealt equally to every enemy found, with the damage credited to the sender.
				int damage = CalculateDamage(_controller, _data.param2);

				for (int i = 0; i < list.Count; ++i)
				{
					list[i].ReduceHp(_sender, "BuffFireAwake", damage);
					GameTool.ReleaseEffectAt("eft_fire_explode_small|Skill38", list[i].Visual.CenterSlot.position);
				}
			}

			_buffEft.transform.position = _controller.Visual.transform.position;

			if (_elapsedTime > _data.Life)
			{
				return true;
			}
			return false;
		}

		public override void Exit()
		{
			_buffEft.StopEmit();
		}
	}
}
