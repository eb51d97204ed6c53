/*
 * Raises animation speed by param1 and damage by param2 for Life seconds, with a one-shot burst
 * effect and a lasting effect kept on the unit's visual. Initialize also calls RefreshCD on the
 * first skill in the unit's list. Reset replays only the burst and restarts the timer, and Exit
 * stops the lasting effect emitting.
 */
using UnityEngine;
using PP;

namespace Game
{
	/// <summary>
	/// 增加动作速度，伤害值
	/// </summary>
	public class BuffLightningAwake : BuffBase
	{
		protected float _elapsedTime;
		protected PP.PhantomParticle _buffEft;

		public BuffLightningAwake (UnitController uc, BuffData data, UnitController sender) : base (uc, data, sender)
		{

		}
		
		#region implemented abstract members of BuffBase
		
		public override void ApplyAttribute (UnitAttribute attr)
		{
			attr.AnimSpeedMultiplier += _data.param1;
			attr.DamageAddition += _data.param2;
		}
		
		public override void Initialize ()
		{
			GameTool.ReleaseEffectAt("eft_lightning_awake|Skill37", _controller.Visual.transform.position);
			_buffEft = GameTool.ReleaseEffectAt("eft_lightning_awake_buff|Skill37", _controller.Visual.transform.position);

			//refresh AI accumulate timer
			SkillData skill = _controller.Data.SkillMgr.SkillList[0];
			skill.RefreshCD ();

			_elapsedTime = 0;
		}
		
		public override void Reset ()
		{
			GameTool.ReleaseEffectAt("eft_lightning_awake|Skill37", _controller.Visual.transform.position);
			_elapsedTime = 0;
		}
		
		public override bool Update ()
		{
			_elapsedTime += Time.deltaTime;
			_buffEft.transform.position = _controller.Visual.transform.position;
			if (_elapsedTime > _data.Life) {
				return true;
			}

			return false;
		}
		
		public override void Exit ()
		{
			_buffEft.StopEmit ();
		}
		#endregion
		
	}
}
