/*
 * Shared base for skill states. It carries per-cast targeting fields and an auto-action switch,
 * which skills check before showing player-only aiming or reading touch input. It resolves this
 * skill's data and damage through the unit's skill manager by state name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game
{
    public class SkillBase : SState
    {
		/// <summary>
		/// 近战技能开始位置
		/// </summary>
		public Vector3 StartPos;

		/// <summary>
		/// 近战技能结束位置
		/// </summary>
		public Vector3 EndPos;
		
		/// <summary>
		/// 群攻目标
		/// </summary>
		public List<UnitController> Targets;

		/// <summary>
		/// 远程指定方向
		/// </summary>
		public Vector3 Dir;

        public bool IsAutoAction;

        public string NextState = string.Empty;

        public SkillBase(StateProcess owner, UnitController controller, string name)
            : base(owner, controller, name)
        {

        }

        public SkillData Data
        {
            get 
			{ 
				// Looked up on every access rather than cached, so changes in the skill manager
				// show up at once.
				return mC.Data.SkillMgr.GetSkillData(mStateName, false); 
			}
        }

        public int Damage(UnitController target)
        {
            return Data.CalculateDamage(target);
        }
    }
}
