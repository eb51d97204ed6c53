/*
 * Swings a pair of lightning weapons into a pooled sword-cyclone effect sequence. Entering faces
 * the goal and restarts the move-attack animation. Past the trigger threshold both weapons start
 * shining, and the sequence is placed at the caster's visual position facing forward and activated
 * with the caster and this skill's data. The skill is then consumed. The state returns to SIdle
 * once the exit threshold has passed and owner.CurBool[0] holds.
 */
using UnityEngine;
namespace Game
{
    /// <summary>
    /// 范围伤害武器. 如雷王刀.
    /// </summary>
    public class Skill27 : SkillBase
    {
        #region ANIMATION
        public const string ANIM                                        = "Base Layer.Attacks.MoveAttack1";
        public const float TRIGGER_TIME                                 = 0.3f;
        public const float EXIT_TIME                                    = 0.6f;
        #endregion
        #region CTOR
        public Skill27(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill27")
        {
            _useAgi = true;
        }
        #endregion

        #region override
        protected bool _isWarmingup = false;
        protected EffectSequence _effectSeq = null;
        /// <summary>
        /// Does nothing on interruption; neither the weapon shine nor a started sequence is stopped
        /// here.
        /// </summary>
        public override void SSInterruptedExit(string goalState)
        {
        }
        public override void SStateEnter(string prevState)
        {

            mC.LookAtPos(mC.GoalPos);
            mC.Visual.Animator.Play(ANIM, 0, 0);
            _isWarmingup = true;
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME/FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;

                Vector3 forward = mC.transform.forward;
                // Both WeaponRight and WeaponLeft must carry a LightningWeapon component for this
                // block to run.
                mC.Visual.WeaponRight.GetComponent<LightningWeapon>().ShineEnter();
                mC.Visual.WeaponLeft.GetComponent<LightningWeapon>().ShineEnter();

                _effectSeq = ResourceCache.Pool.GetObject("eft_seq_sword_cyclone|Skill27", true).GetComponent<EffectSequence>();
                
                _effectSeq.transform.position = mC.VisualPos;
                _effectSeq.transform.rotation = Quaternion.LookRotation(forward);
                _effectSeq.Activate(mC, Data);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME/FixedAnimTime && owner.CurBool[0])
            {
                return "SIdle";
            }
            return mStateName;
        }
        #endregion
    }
}
