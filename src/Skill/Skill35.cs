/*
 * Runs a channelled environment-change skill. Entry sets the channel animator bools, faces the
 * battle camera's position, starts the shine and warm-up effect, and activates a pooled
 * environment transition carrying the caster and skill level. For a manually controlled player, it
 * also shows a targeting circle. While still warming up, a manual player who lifts the touch
 * cancels everything and goes idle. Otherwise the animator bools clear at the cast time, warm-up
 * ends at the trigger time and the state exits at the exit time.
 */
using UnityEngine;
using PP;

namespace Game
{
    public class Skill35 : SkillBase
    {
        protected PhantomParticle _warmEffect;

        protected bool _isWarmingup;
        protected IceSpikeController _iceSpikes;
        public const string ANIM = "Base Layer.Attacks.SpecialAttack2_loop";
        public float CAST_TIME = 0.5f;
        public float TRIGGER_TIME = 1f;
        public float EXIT_TIME = 1.1f;
        public float RANGE = 15f;
        protected Vector3 _goalPos;

        public Skill35(UnitController controller, StateProcess owner) : base(owner, controller, "Skill35")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            _isWarmingup = true;
            mC.Visual.Animator.SetBool("SpecialAttack2Trigger", true);
            mC.Visual.Animator.SetBool("SpecialAttack2Bool", true);
            mC.Visual.Animator.Play(ANIM, 0, 0.0f);
            // The camera controller's position serves as the goal point, both for facing and for
            // the UI circle.
            var t = GameManager.BattleMgr.CameraController.transform.position;
            _goalPos = t;
            mC.LookAtPos(t);

            mC.Visual.DoShineLoop(1f, TRIGGER_TIME, 0.2f);
            
            _playerWarmEft = GameTool.ReleaseEffectAt("eft_warmup_time_distortion|Skill35", mC.Visual.CenterSlot.position);
            _transEffect = ResourceCache.Pool.GetObject("eft_env_transition|Skill35").GetComponent<EnvTransition>();
            _transEffect.Sender = mC;
            _transEffect.BuffLevel = Data.Level;
            // Sender and level must be set before Activate so the transition applies the right
            // caster and level.
            _transEffect.Activate();

            if(mC.ControlType == UnitController.EType.Player && !IsAutoAction)
            {
                BattleUIManager.Instance.UISkillIdentifier.ActivateCircle(TRIGGER_TIME, t, RANGE);
            }

            // The skill is spent at entry, so cancelling by releasing the touch still uses it.
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override bool SCanEnter(string prevState)
        {
            // Entry is refused while the active skybox material is named skybox1.
            if(RenderSettings.skybox != null && RenderSettings.skybox.name == "skybox1")
            {
                return false;
            }
            return true;
        }
        public override void SSInterruptedExit(string goalState)
        {
            DoExit();
            // An interrupt cancels the transition, as a touch release does. The normal exit path
            // leaves it running.
            _transEffect.Cancel();

        }
        private PhantomParticle _playerWarmEft;

        protected EnvTransition _transEffect;
        private void DoExit()
        {
            _playerWarmEft.StopEmit();
            mC.Visual.StopShine();
            mC.Visual.Animator.SetBool("SpecialAttack2Trigger", false);
            mC.Visual.Animator.SetBool("SpecialAttack2Bool", false);
        }

        public override string SStateUpdate(StateProcess owner)
        {

            // The release check runs only during warm-up. After the trigger time, lifting the
            // touch no longer cancels the cast.
            if (_isWarmingup && mC.ControlType == UnitController.EType.Player && !IsAutoAction)
            {
                GameTouch touch = BattleInputManager.CurTouch();
                if (touch.TouchPhase == ETouchPhase.Ended)
                {
                    _playerWarmEft.StopSmoothly(0.3f);
                    _transEffect.Cancel();
                    DoExit();
                    return "SIdle";
                }
            }

            // These thresholds are raw elapsed seconds, not divided by FixedAnimTime as in the
            // other skills.
            if (owner.CurStateElapsedTime > CAST_TIME && owner.Flag(1))
            {
                mC.Visual.Animator.SetBool("SpecialAttack2Trigger", false);
                mC.Visual.Animator.SetBool("SpecialAttack2Bool", false);
            }

            if (owner.CurStateElapsedTime > TRIGGER_TIME && owner.Flag(0))
            {
                _isWarmingup = false;
                _playerWarmEft.StopEmit();
            }

            // The exit check has no flag, so DoExit runs on the first update past 1.1 seconds.
            if (owner.CurStateElapsedTime > EXIT_TIME)
            {
                DoExit();
                return "SIdle";
            }
            return mStateName;
        }
    }

}
