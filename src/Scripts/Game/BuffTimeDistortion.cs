/*
 * Slows the unit's animation by param1 and, once per second, deals damage from the sender computed
 * from param2, with a bleeding effect following the unit's center slot. Update returns false on
 * every frame, so the buff never ends on its own. Reset only restarts the tick timer.
 */
using UnityEngine;
using PP;

namespace Game
{
	/// <summary>
	/// 时空扭曲给敌人增加副作用
	/// param1 - 敌人减速系数
	/// param2 - 伤害来源系数
	/// </summary>
	public class BuffTimeDistortion : BuffBase
	{
		protected PhantomParticle _buffEft;
		protected float _checkTime = 0;
		protected int _perDamage;

		public BuffTimeDistortion (UnitController uc, BuffData data, UnitController sender) : base (uc, data, sender)
		{

		}
		
		#region implemented abstract members of BuffBase
		
		public override void ApplyAttribute (UnitAttribute attr)
		{
			attr.AnimSpeedMultiplier -= Data.param1;
		}
		
		public override void Initialize ()
		{
			//根据sender的属性值计算每秒扣血值，1秒回调
			int value = CalculateDamage (_sender, Data.param2);
			
			// Example: value 80 gives 10 per tick, and value 20 gives 2 once the int cast drops
			// the 0.5.
			_perDamage = (int)(value / 8.0f);
			_buffEft = GameTool.ReleaseEffectAt("eft_bleeding|Skill35", _controller.Visual.CenterSlot.position);
		}
		
		public override void Reset ()
		{
			_checkTime = 0;
		}
		
		public override void Exit ()
		{
			_buffEft.StopEmit ();
		}

		public override bool Update ()
		{
			_checkTime += Time.deltaTime;
			_buffEft.transform.position = _controller.Visual.CenterSlot.position;
			if (_checkTime >= 1) {
				_checkTime = 0;
				bool isDead = _controller.ReduceHp(_sender, "BuffTimeDistortion", _perDamage, false);

				if (isDead) {
					return false;
				}
			}
			
			return false;
		}
		#endregion
		
		
	}
}
