/*
 * Summons a fixed unit next to the caster during a timed animation. SCanEnter caps how many of
 * that unit the caster's party may hold, and SStateEnter starts the animation and screen effects.
 * SStateUpdate plays a flash just before the spawn, spawns the unit at TRIGGER_TIME, copies the
 * caster's damage settings to it, and returns to idle after EXIT_TIME. Both times are divided by
 * FixedAnimTime.
 */
using UnityEngine;
using PP;
using System.Collections.Generic;

namespace Game
{
    public class Skill74 : SkillBase
    {
        protected PhantomParticle mEffect;
        protected MissileController mMissile;

        public const string ANIM = "Base Layer.Attacks.SpecialAttack1";
        public const float TRIGGER_TIME = 0.5f;
        public const float EXIT_TIME = 1.2f;

        protected bool _isWarmingup;

        public const string UNIT_NAME = "unit_p19_phantomking";

	    public Skill74(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill74")
	    {
            
	    }

        public override bool SCanEnter(string prevState)
        {
            // Uses the Party1 list when the caster carries the Party1 tag, otherwise Party2.
            List<UnitController> party = mC.gameObject.tag == GameDef.Party1Tag ? GameManager.BattleMgr.Party1 : GameManager.BattleMgr.Party2;
            int count = 0;
            for (int i = 0; i < party.Count; i++)
            {
                if (party[i].name == UNIT_NAME)
                {
                    count++;
                }
            }
            // Entry is allowed while fewer units exist than Param1 truncated to an int: with
            // Param1 2.7 the cap is 2, so a third summon is refused, and a Param1 below 1 blocks
            // the skill entirely.
            return count < (int)(Data.Param1);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0);
            GameTool.ReleaseEffectAt("eft_awake_blood|Skill74", mC.Visual.CenterSlot.transform.position);

			// 加一个大的多层玻璃hurt效果
			var xft = ResourceCache.Pool.GetObject("xft_glitch|Skill74", true).GetComponent<Xft.XffectComponent>();
			xft.Active();

			_isWarmingup = true;
        }

        /// <summary>
        /// 复活技能
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public override string SStateUpdate(StateProcess owner)
        {
            var curInfo = mC.Visual.CurStateInfo;

			// Fires 0.1 s before the spawn threshold, at the same point where the unit appears, so
			// the flash leads the unit in; it uses a separate flag index from the spawn below.
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime - 0.1f && owner.Flag(2))
			{
				GameTool.ReleaseEffectAt("eft_disappear_flash2|Skill74", mC.Visual.CenterSlot.transform.position + mC.Visual.transform.right * 5f);
			}

			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
				_isWarmingup = false;
                // The spawn point is the center slot shifted 5 units along the visual's right
                // axis; level, tag and Reborn come from the caster.
                var newUnit = GameManager.BattleMgr.AddUnitToPos(UNIT_NAME + "|Skill74", mC.Data.Level, mC.gameObject.tag, mC.Visual.CenterSlot.transform.position + mC.Visual.transform.right * 5f, mC.Data.Reborn);
                newUnit.Data.UseFixData = mC.Data.UseFixData;
                // 这里新复活的BOSS的抗伤属性要用复活者来赋值，而不是原始自己的数据
                newUnit.Data.FixData.FixData.DamageCut = mC.Data.FixData.FixData.DamageCut;
                if (mC.Data.BuffMgr.HasBuff("BornBuffAutoBlock"))
                {
                    // The newcomer gets the auto-block buff, at a fixed level 3, only when the
                    // caster has it.
                    newUnit.Data.BuffMgr.AddBuff("BornBuffAutoBlock", 3, newUnit);
                }

                // Consumed only after the spawn, so an interrupt during the wind-up leaves the
                // skill unspent.
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
			}

			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
			{
				return SName_Idle;
			}
            return mStateName;
        }
    }
}
