using UnityEngine;
using PP;

namespace Game
{
    /// <summary>
    /// 闪电神域
    /// </summary>
    public class Skill62 : SkillBase
    {
        /// <summary>
        /// Plays a wind-up, then drops a lightning field controller at the unit's center and
        /// returns to SIdle. The field is spawned once the scaled trigger time passes. The exit
        /// needs both the scaled exit time and slot 0 of owner.CurBool. Interrupting the skill
        /// stops the warm-up effect.
        /// </summary>
        public const string ANIM = "Base Layer.Attacks.SpecialAttack2";
        public const float TRIGGER_TIME = 0.3f;
        public const float EXIT_TIME = 0.6f;

        public PhantomParticle _warmEffect;

        public Skill62(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill62")
        {
            _useAgi = true;
        }

        public override void SSInterruptedExit(string goalState)
        {
            _warmEffect.Stop();
        }

        public override void SStateEnter(string prevState)
        {
            // The third argument is normalized time, so the clip starts 30% in, reusing
            // TRIGGER_TIME as that offset.
            mC.Visual.Animator.Play(ANIM, 0, TRIGGER_TIME);

            // Stored so SSInterruptedExit can stop it.
            _warmEffect = GameTool.ReleaseEffectAt(
                "eft_lightning_field_warm|Skill62", mC.Visual.CenterSlot.position);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime &&
                owner.Flag(0))
            {
                var missile = ResourceCache.Pool.GetObject(
                    "eft_lightning_field|Skill62", true).GetComponent<LightningFieldController>();
                missile.transform.position = mC.Visual.CenterSlot.position;

                // The field is given the caster and this skill's data, so its effects are computed
                // from them rather than from this state.
                missile.Activate(mC, Data);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            // Time alone cannot end the state. Slot 0 of CurBool must also be set.
            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime &&
                owner.CurBool[0])
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
