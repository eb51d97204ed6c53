/*
 * Lights both of the unit's LightningWeapon components for Life seconds and adds a fixed 0.2 to
 * animation speed, ignoring the data's params. Initialize fetches and activates both weapons,
 * plays a burst effect and calls RefreshCD on the first skill. Update only counts time, and Exit
 * deactivates the same two weapons found in Initialize.
 */
using UnityEngine;
using PP;

namespace Game
{
	/// <summary>
	/// 武器全程发光，恢复动作速度 +0.2
	/// </summary>
	public class BuffLightningSword : BuffBase
	{
		protected float _elapsedTime;
		LightningWeapon _wl;
		LightningWeapon _wr;

		public BuffLightningSword (UnitController uc, BuffData data, UnitController sender) : base (uc, data, sender)
		{

		}
		
		#region implemented abstract members of BuffBase
		
		public override void ApplyAttribute (UnitAttribute attr)
		{
			attr.AnimSpeedMultiplier += 0.2f;
		}
		
		public override void Initialize ()
		{
			_wl = _controller.Visual.WeaponLeft.GetComponent<LightningWeapon> ();
			_wr = _controller.Visual.WeaponRight.GetComponent<LightningWeapon> ();
			if (_wl == null || _wr == null) {
				Debug.LogError ("[error] BuffLightningSword can't apply to:" + _controller.Data.PrefId + ", because it doesn't have lightning weapon!");
			}
			_wl.Activate ();
			_wr.Activate ();
			
			GameTool.ReleaseEffectAt("eft_lightning_sword_explode|Skill31", _controller.Visual.transform.position);
			
			//refresh AI accumulate timer
			SkillData skill = _controller.Data.SkillMgr.SkillList[0];
			skill.RefreshCD ();
		}
		
		public override void Reset ()
		{
			GameTool.ReleaseEffectAt("eft_lightning_sword_explode|Skill31", _controller.Visual.transform.position);
			_elapsedTime = 0;
		}
		
		public override bool Update ()
		{
			_elapsedTime += Time.deltaTime;
			if (_elapsedTime > _data.Life) {
				return true;
			}

			return false;
		}
		
		public override void Exit ()
		{
			_wl.DeActivate ();
			_wr.DeActivate ();
		}
		#endregion
		
	}
}
