/// <summary>
/// E27封印4的技能
/// </summary>
using UnityEngine;
using System.Collections.Generic;

namespace Game
{
    public class Skill73 : SkillBase
    {
        public const string ANIM = "Base Layer.Attacks.Skill2";
		public const float TRIGGER_TIME = 0.4f;
		public const float EXIT_TIME = 1f;
        /// <summary>
        /// Radius around the caster's visual position for the ally search at the trigger.
        /// </summary>
        public const float RANGE = 15f;

        private PP.PhantomParticle _effect;

        public Skill73(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill73")
        {
            _useAgi = true;
        }

        /// <summary>
        /// Nothing to undo: if the skill is interrupted before the trigger, the effect is not
        /// spawned and the skill is not consumed.
        /// </summary>
        public override void SSInterruptedExit(string goalState)
        {
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0f);
        }

        public override string SStateUpdate(StateProcess owner)
        {
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
                _effect = GameTool.ReleaseEffectAt("eft_powerup_green|Skill73", this.mC.VisualPos);
                // Consumed only at the trigger, not on entry.
                mC.Data.SkillMgr.ConsumeSkill(mStateName);

                // 给范围内的友军添加BUFF效果
                List<UnitController> units = GameTool.GetPartiesInRadius(mC.gameObject.tag, mC.VisualPos, RANGE);
                for (int i = 0; i < units.Count; i++)
                {
                    units[i].Data.BuffMgr.AddBuff("BuffPowerupGreen", Data.Level, mC);
                }
			}

			// Exit tests CurBool[0] instead of a second flag, after EXIT_TIME / FixedAnimTime.
			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.CurBool[0])
            {
                return SName_Idle;
            }
            return mStateName;
        }        
    }
}
