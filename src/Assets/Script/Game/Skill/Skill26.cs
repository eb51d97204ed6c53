/*
 * Casts a poison cyclone around the unit. On entry it plays the attack animation from the start,
 * spawns the cyclone effect and consumes the skill. Once past the trigger time, it hurts every
 * enemy within RANGE and poisons each one. The state returns to SIdle at the exit time. On
 * interruption, the effect fades out.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Game
{
    /// <summary>
    /// 骑士长特技4
    /// </summary>
    public class Skill26 : SkillBase
    {
        #region ANIMATION
        public const string ANIM_ATTACK                                 = "Base Layer.Attacks.SpecialAttack1";
        #endregion

        #region timing
        public const float TRIGGER_TIME                                 = 0.2f;
        public const float EXIT_TIME                                    = 2.5f;
        protected PP.PhantomParticle _effect;
        /// <summary>
        /// Radius of the hit, measured from VisualPos.
        /// </summary>
        public float RANGE = 20;
        #endregion
        #region CTOR
        public Skill26(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill26")
        {
            _useAgi = true;
        }
        #endregion
        #region override
        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0);
            _effect = GameTool.ReleaseEffectAt("eft_poison_cyclone|Skill26", mC.transform.position);
            // Consumed on entry, so an interruption before the hit still spends the skill.
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
        }
        public override bool SCanBeInterrupt(string goalState)
        {
            // Interruptibility is decided by SState.Interruptable for the goal state.
            return SState.Interruptable(goalState);
        }
        public override void SSInterruptedExit(string goalState)
        {
            _effect.StopSmoothly(0.1f);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            //timing.
            if (owner.CurStateElapsedTime > TRIGGER_TIME/FixedAnimTime && owner.Flag(0))
            {
                
                List<UnitController> us = GameTool.GetEnemiesInRadius(mC, mC.VisualPos, RANGE);
                for (int ii = 0; ii < us.Count; ii++)
                {
                    Vector3 dir = us[ii].transform.position - mC.VisualPos;
                    // An enemy closer than 1 unit is knocked along the caster's forward instead.
                    // For example, 0.5 away gives a squared length of 0.25. This avoids
                    // normalizing a near-zero vector.
                    if(dir.sqrMagnitude < 1)
                    {
                        dir = mC.transform.forward;
                    }
                    us[ii].Hurt(mC, Damage(us[ii]), dir.normalized, "eft_green_explode|Skill26", EHitDir.Forward, 100, TRIGGER_TIME);
                    // Each hit enemy also gets BuffPoison at this skill's level, credited to the
                    // caster.
                    us[ii].Data.BuffMgr.AddBuff("BuffPoison", Data.Level, mC);
                }
            }
            // Ends at EXIT_TIME whether or not the hit has fired.
            if (owner.CurStateElapsedTime > EXIT_TIME/FixedAnimTime)
            {
                return "SIdle";
            }
            return mStateName;
        }
        #endregion
    }
}
