/*
 * Summons a fire storm. On entry it plays the skill clip and a roar sound. Once past the scaled
 * trigger time, it places a pooled fire-storm controller at the caster's position, activates it
 * and consumes the skill. It returns to idle after the scaled exit time while CurBool[0] holds.
 */
using UnityEngine;

namespace Game
{
    public class Skill36 : SkillBase
    {
        public Skill36(UnitController controller, StateProcess owner) : base(owner, controller, "Skill36")
        {
            _useAgi = true;
        }
        public const string ANIM = "Base Layer.Attacks.Skill1";
        public const float TRIGGER_TIME = 0.5f;
        public const float EXIT_TIME = 1.0f;
        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }
        public override void SSInterruptedExit(string goalState)
        {
        }
        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0f);
            SoundManager.Play("audio_dragon_roar|E9");
        }
        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                // Taken from the resource pool rather than instantiated, so the controller may
                // have been used before.
                FireStormController fs = ResourceCache.Pool.GetObject("eft_blackhole_firestorm_combined|Skill36").GetComponent<FireStormController>();
                fs.transform.position = mC.Visual.transform.position;
                // Position is set before Activate, so the storm starts where the caster stands.
                fs.Activate(Data, Data.Param1);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.CurBool[0])
            {
                return "SIdle";
            }
            return mStateName;
        }
    }

}
