/*
 * Adds param1 to animation speed and param2 to damage for Life seconds, with an effect released at
 * the unit's visual and moved with it each frame. Initialize leaves _elapsedTime at its default,
 * while Reset restarts both the effect and the timer. Exit stops the effect emitting.
 */
using UnityEngine;
using PP;

namespace Game
{
	/// <summary>
	/// 增加动作速度，伤害加成
	/// </summary>
	public class BuffPowerupRed : BuffBase
	{
		protected float _elapsedTime;
		protected PhantomParticle _buffEft;


		public BuffPowerupRed (UnitController uc, BuffData data, UnitController sender) : base (uc, data, sender)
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
			_buffEft = GameTool.ReleaseEffectAt ("eft_up_red|Skill44", _controller.Visual.transform.position);
		}
		
		public override void Reset ()
		{
			_buffEft.Reset ();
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
