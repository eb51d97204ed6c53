/*
 * Casts a ground explosion centred on the caster whose hit radius grows over time. After the
 * trigger time it releases the explosion and glitch effects, shakes the camera and consumes the
 * skill. Then, for 0.7 seconds and while owner.CurBool[0] holds, it stuns every enemy inside the
 * growing radius, each unit once per cast through _hurtedUnits. The state ends at EXIT_TIME.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Game
{
    /// <summary>
    /// 骑士长技能：范围爆炸.
    /// 
    /// </summary>
    public class Skill22 : SkillBase
    {
        #region ANIMATION
        public const string ANIM_ATTACK                                 = "Base Layer.Attacks.SpecialAttack1";
        #endregion

        #region timing
        public const float TRIGGER_TIME                                 = 0.5f;
        public const float EXIT_TIME                                    = 2.00f;
        public float RANGE                                              = 25;

        protected PP.PhantomParticle _effect;
        #endregion
        #region CTOR
        public Skill22(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill22")
        {
            _useAgi = false;
        }
        #endregion
        #region override
        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0);
            // Clears the hit list so units struck in the previous cast can be hit again.
            _hurtedUnits.Clear();
        }
        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }
        public override void SSInterruptedExit(string goalState)
        {
            // The effect is only assigned at the trigger, so an interrupt before it finds null
            // here.
            if (null != _effect)
            {
                _effect.StopSmoothly(0.1f);
            }
        }

        protected List<UnitController> _hurtedUnits = new List<UnitController>();
        /// <summary>
        /// Radius growth in units per second of state time past TRIGGER_TIME.
        /// </summary>
        protected float _spreadSpeed = 45;
        public override string SStateUpdate(StateProcess owner)
        {
            //timing.
            if (owner.CurStateElapsedTime > TRIGGER_TIME&& owner.Flag(0))
            {
                _effect = GameTool.ReleaseEffectAt("eft_ground_fire_explode_green|Skill22", mC.transform.position);
                EZCameraShake.CameraShaker.Instance.StartShake(2, 16, 1, 0.5f, 2);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
                var xe = ResourceCache.Pool.GetObject("xft_glitch|Skill22", true).GetComponent<Xft.XffectComponent>();
                xe.Active();
            }

            if (owner.CurBool[0]&& owner.CurStateElapsedTime <= TRIGGER_TIME + 0.7f)
            {
                // At 0.7 seconds the radius is 45 times 0.2, or 9; at the window's end, 1.2
                // seconds, it reaches 45 times 0.7, or 31.5.
                float range = _spreadSpeed * (owner.CurStateElapsedTime - TRIGGER_TIME);
                List<UnitController> us = GameTool.GetEnemiesInRadius(mC, mC.VisualPos, range);
                for (int ii = 0; ii < us.Count; ii++)
                {
                    if (!_hurtedUnits.Contains(us[ii]))
                    {
                        _hurtedUnits.Add(us[ii]);
                        Vector3 dir = us[ii].transform.position - mC.VisualPos;
                        // A unit closer than 1 unit has no usable direction, so the caster's
                        // forward is used instead.
                        if (dir.sqrMagnitude < 1)
                        {
                            dir = mC.transform.forward;
                        }
                        // Stun length comes from the skill's Param1.
                        us[ii].Stun(mC, Data.Param1, Damage(us[ii]), dir, "eft_green_explode|Skill22", EHitDir.Forward, 80, 0.2f);
                    }
                }
            }
            if (owner.CurStateElapsedTime > EXIT_TIME)
            {
                return "SIdle";
            }
            return mStateName;
        }
        #endregion
    }
}
