/// <summary>
/// BOSS-雷鳌蟹王战技能2的技能
/// </summary>
using UnityEngine;

namespace Game
{
    public class Skill80 : SkillBase
    {
        public const string ANIM_ATTACK = "Base Layer.Attacks.RandomSlash";
        public const string ANIM_IDLE = "Base Layer.Idle";

        public Skill80(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill80")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0f);
            // CurTarget must be non-null on entry and on every update.
            mC.LookAtPos(mC.CurTarget.transform.position);
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0f);
            mC.Visual.Animator.SetBool("Slash", true);
            mC.Visual.DoShineLoop(1f, 3f, 0.2f);
            SoundManager.Play("audio_joker_laugh1|P22");

            // 嘲讽
            mC.Visual.ShowEmotion(UnitVisual.EEmotion.Provoke, true, true);

            // Consumed on entry, so an interrupted cast still spends it.
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            // Clearing Slash before the base cleanup lets the animator leave the slash loop.
            mC.Visual.Animator.SetBool("Slash", false);

            base.SSInterruptedExit(goalState);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            mC.LookAtPos(mC.CurTarget.transform.position);

            // 900 is 30 squared: once the target is more than 30 units away, the slash loop is
            // told to stop.
            if ((mC.CurTarget.VisualPos - mC.VisualPos).sqrMagnitude > 900f)
            {
                mC.Visual.Animator.SetBool("Slash", false);
            }

            var info = mC.Visual.CurStateInfo;
			// Param1 caps the loop in raw seconds, without the FixedAnimTime division; with Param1
			// 3 the slashing stops after 3 s.
			if (owner.CurStateElapsedTime > Data.Param1 && owner.Flag(0))
			{
				mC.Visual.Animator.SetBool("Slash", false);
			}

			// The skill ends only when the animator itself reaches Idle, so it outlasts the Slash
			// flag by whatever the animation needs to finish.
			if (info.IsName(ANIM_IDLE))
            {
                return SName_Idle;
            }
            return mStateName;
        }        
    }
}
