/// <summary>
/// E27封印3的技能
/// </summary>
using UnityEngine;
using PP;

namespace Game
{
    public class Skill72 : SkillBase
    {
        /// <summary>
        /// Animation state path played from frame zero on entry; the buff and exit timings below
        /// are in the same seconds, divided by FixedAnimTime.
        /// </summary>
        public const string ANIM = "Base Layer.Attacks.SpecialAttack1";
		public const float TRIGGER_TIME = 1f;
		public const float EXIT_TIME = 1.6f;

        /// <summary>
        /// Set on every entry and kept so an interrupt can stop its emission; it is null-checked
        /// there.
        /// </summary>
        protected PhantomParticle _warmEffect;

        public Skill72(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill72")
        {
            _useAgi = true;
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            if (_warmEffect != null)
            {
                _warmEffect.StopEmit();
            }
            // Ends the shine loop started on entry, so the unit does not keep glowing after an
            // interrupt.
            mC.Visual.StopShine();
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0f);

            _warmEffect = GameTool.ReleaseEffectAt("eft_fire_recover_warm|Skill72", mC.Visual.CenterSlot.position);

            // The skill is consumed on entry, so an interrupted cast still spends it.
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
            mC.Visual.DoShineLoop(TRIGGER_TIME, 1.5f, 0.2f);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            var curInfo = mC.Visual.CurStateInfo;

			// The self-buff is added once elapsed time passes TRIGGER_TIME / FixedAnimTime and
			// owner.Flag(0) also holds; a larger FixedAnimTime makes the threshold come sooner.
			if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
			{
                // 给自己添加BUFF
                mC.Data.BuffMgr.AddBuff("BuffFireRecover", Data.Level, mC);
			}

			if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
            {
                return SName_Idle;
            }
            return mStateName;
        }        
    }
}
