/*
 * Fires a laser from the caster after a charge-up that a player can cancel. Entering starts the
 * breath animation and a warm-up effect at the weapon slot, and for a player it also shows a
 * rectangle marker timed to the trigger. Updates keep the warm-up on the weapon. At the trigger
 * they shake the camera, consume the skill, release the laser effect and apply continuous damage
 * to enemies from a rectangle query of 12 and LAZER_LEN. The breath bool is cleared half a second
 * before EXIT_TIME, and the state returns to SIdle at EXIT_TIME.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Game
{
    /// <summary>
    /// 骑士长3
    /// 范围伤害
    /// </summary>
    public class Skill23 : SkillBase
    {
        #region ANIMATION
        public const string ANIM = "Base Layer.Attacks.BreathAttack_Start";
        #endregion

        #region timing
        public float TRIGGER_TIME = 0.55f;
        public float EXIT_TIME = 3;
        public float LAZER_LEN = 50;

        #endregion

        #region CTOR
        public Skill23(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill23")
        {
            _useAgi = true;
        }
        #endregion

        protected PP.PhantomParticle _warmEffect;
        protected bool _isWarmingup = false;
        #region override
        public override void SStateEnter(string prevState)
        {
            _isWarmingup = true;
            mC.Visual.Animator.Play(ANIM, 0, 0);
            mC.Visual.Animator.SetBool("BreathAttack", true);
            mC.LookAtPos(mC.GoalPos);
            _warmEffect = GameTool.ReleaseEffectAt("eft_laser_warmup_green|Skill23", mC.Visual.WeaponSlot.transform.position);
            if(mC.ControlType == UnitController.EType.Player)
            {
                BattleUIManager.Instance.UISkillIdentifier.ActivateRect(TRIGGER_TIME/FixedAnimTime, mC.GoalPos, 12, 80, mC);
            }
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            // Any interrupt is accepted while charging; after the shot, SState decides.
            if(_isWarmingup)
            {
                return true;
            }
            return SState.Interruptable(goalState);
        }


        public override void SSInterruptedExit(string goalState)
        {
            // Fades the warm-up and clears the breath bool set on entry.
            _warmEffect.StopSmoothly(0.3f);
            mC.Visual.Animator.SetBool("BreathAttack", false);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (_isWarmingup && mC.ControlType == UnitController.EType.Player)
            {
                GameTouch touch = BattleInputManager.CurTouch();
                // A player lifting the touch before the trigger cancels the cast without consuming
                // the skill: the warm-up fades, the marker is hidden and the breath bool is
                // cleared.
                if(ETouchPhase.Ended == touch.TouchPhase)
                {
                    _warmEffect.StopSmoothly(0.3f);
                    if (mC.ControlType == UnitController.EType.Player)
                    {
                        BattleUIManager.Instance.UISkillIdentifier.Deactivate();
                    }
                    mC.Visual.Animator.SetBool("BreathAttack", false);
                    return "SIdle";
                }
            }

            if(owner.CurStateElapsedTime <= TRIGGER_TIME /FixedAnimTime)
            {
                // Until the trigger, the warm-up effect follows the weapon slot as the animation
                // moves it.
                _warmEffect.transform.position = mC.Visual.WeaponSlot.transform.position;
            }
            
            if (owner.CurStateElapsedTime > TRIGGER_TIME/FixedAnimTime && owner.Flag(0))
            {
                EZCameraShake.CameraShaker.Instance.StartShake(1.5f, 16, 0, 2, 2.5f);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
                _isWarmingup = false;
                // The laser effect starts 3 units ahead of the visual and faces the caster's
                // forward.
                GameTool.ReleaseEffectAt("eft_laser_green|Skill23", mC.Visual.transform.position + mC.transform.forward * 3, Quaternion.LookRotation(mC.transform.forward));
                List<UnitController> us = GameTool.GetEnemiesInRect(mC, 12, LAZER_LEN);
                for (int ii = 0; ii < us.Count; ii++)
                {
                    // The enemy list is taken inside this block, so only units found here receive
                    // the 1.5-second damage.
                    us[ii].HurtContinuous(mC, Damage(us[ii]), 1.5f, "eft_laser_explode_green|Skill23");
                }
            }

            //stop laser.
            if (owner.CurStateElapsedTime > (EXIT_TIME - 0.5f) / FixedAnimTime && owner.Flag(1))
            {
                mC.Visual.Animator.SetBool("BreathAttack", false);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME/FixedAnimTime)
            {
                return "SIdle";
            }
            return mStateName;
        }
        #endregion
    }
}
