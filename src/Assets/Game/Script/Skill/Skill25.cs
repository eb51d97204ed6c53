/*
 * Summons a worm unit for the caster's party at its goal position, limited by how many worms that
 * party already has. SCanEnter counts the party's units by name against Param1, and entering
 * restarts the special attack animation toward the goal. Updates first show a spawn effect, then
 * add the unit, copy the caster's damage addition onto it and consume the skill, and finally
 * return to SIdle.
 */
using UnityEngine;
namespace Game
{
    /// <summary>
    /// 骑士长3召唤蠕虫.
    /// </summary>
    public class Skill25 : SkillBase
    {
        protected PP.PhantomParticle mEffect;
        protected MissileController mMissile;

        #region ANIMATION
        public const string ANIM                                        = "Base Layer.Attacks.SpecialAttack1";
        #endregion

        #region timing
        public const float TRIGGER_TIME                                 = 0.2f;
        public const float EXIT_TIME                                    = 1.4f;
        #endregion
        #region CTOR
        public Skill25(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill25")
        {
        }
        public override bool SCanEnter(string prevState)
        {
            //check the number of worm.
            var us = mC.gameObject.tag == GameDef.Party1Tag ? GameManager.BattleMgr.Party1 : GameManager.BattleMgr.Party2;
            int num = 0;
            for(int ii = 0; ii < us.Count; ii++)
            {
                if("unit_e3_worm" == us[ii].name)
                {
                    ++num;
                }
            }
            // Param1 is truncated to int, so a Param1 of 2.9 allows entry while 0 or 1 worms exist
            // and refuses it at 2.
            return num < (int)Data.Param1;
        }
        #endregion

        #region override
        protected bool _isWarmingup = false;
        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);
            mC.Visual.Animator.Play(ANIM, 0, 0);
            _isWarmingup = true;
        }
        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo asi = mC.Visual.CurStateInfo;
            // The spawn effect is released 0.1 seconds of state time before the unit appears,
            // under its own flag index 2.
            if (owner.CurStateElapsedTime > TRIGGER_TIME/FixedAnimTime - 0.1f && owner.Flag(2))
            {
                GameTool.ReleaseEffectAt("eft_worm_spawn|Skill25", mC.GoalPos);
            }
            if (owner.CurStateElapsedTime > TRIGGER_TIME/FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;
                UnitController u = GameManager.BattleMgr.AddUnitToPos("unit_e3_worm|Skill25", mC.Data.Level / 3, mC.gameObject.tag, mC.GoalPos, mC.Data.Reborn);
                // Switches the worm to fixed data before copying the caster's damage addition into
                // it.
                u.Data.UseFixData = true;
                u.Data.FixData.FixData.DamageAddition = mC.Data.FixData.FixData.DamageAddition;

                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME/FixedAnimTime && owner.Flag(1))
            {
                return "SIdle";
            }
            return mStateName;
        }
        #endregion
    }
}
