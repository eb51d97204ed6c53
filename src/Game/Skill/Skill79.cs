/// <summary>
/// BOSS-鬼儿王战技能4的技能
/// 可以配置扩散时间, 扩散速度(最大半径=扩散时间*扩散速度)
/// </summary>
using UnityEngine;
using System.Collections.Generic;
using PP;

namespace Game
{
    public class Skill79 : SkillBase
    {
        public const string ANIM_ATTACK = "Base Layer.Attacks.SpecialAttack1";
        public const float TRIGGER_TIME = 0.5f;
		public const float EXIT_TIME = 2f;

        protected PP.PhantomParticle _effect;

        public float RANGE = 25f;
        /// <summary>
        /// Cleared on entry; each unit is stunned at most once per cast, even though the radius is
        /// searched every frame.
        /// </summary>
        protected List<UnitController> _hurtedUnits = new List<UnitController>();
        /// <summary>
        /// Radius growth per second after the trigger: the ring is 0 at 0.5 s, 13.5 at 0.8 s and
        /// 31.5 at the 1.2 s cutoff.
        /// </summary>
        protected float _spreadSpeed = 45f;

        public Skill79(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill79")
        {
            _useAgi = false;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0f);
            _hurtedUnits.Clear();

            mC.Visual.DoShineLoop(1f, 1f, 0.2f);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            if (_effect != null)
            {
                _effect.StopSmoothly(0.1f);
            }
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // Unlike the other timed skills here, these times are raw seconds, not divided by
            // FixedAnimTime.
            if (owner.CurStateElapsedTime > TRIGGER_TIME && owner.Flag(0))
            {
                _effect = GameTool.ReleaseEffectAt("eft_brute_fire_explode|Skill79", mC.transform.position);
                EZCameraShake.CameraShaker.Instance.StartShake(2f, 16f, 0.2f, 0.5f, 2f);

                // Consumed at the blast, so an interrupt during the 0.5 s wind-up costs nothing.
                mC.Data.SkillMgr.ConsumeSkill(mStateName);

				// 加一个大的多层玻璃hurt效果
				var xft = ResourceCache.Pool.GetObject("xft_glitch|Skill79", true).GetComponent<Xft.XffectComponent>();
				xft.Active();
            }

            // The spread window runs from the blast until 1.2 s, with the radius measured from the
            // caster's visual position.
            if (owner.CurBool[0] && owner.CurStateElapsedTime <= 1.2f)
            {
                float curRange = _spreadSpeed * (owner.CurStateElapsedTime - TRIGGER_TIME);
                List<UnitController> units = GameTool.GetEnemiesInRadius(mC, mC.VisualPos, curRange);
                for (int i = 0; i < units.Count; i++)
                {
                    if (!_hurtedUnits.Contains(units[i]))
                    {
                        _hurtedUnits.Add(units[i]);
                        Vector3 startDir = units[i].transform.position - mC.VisualPos;
                        // A unit within 1 unit of the center would give a near-zero push
                        // direction, so the caster's forward is used instead.
                        if (startDir.sqrMagnitude < 1f)
                        {
                            startDir = mC.transform.forward;
                        }
                        units[i].Stun(mC, Data.Param1, Damage(units[i]), startDir, "eft_tornado_explode|Skill79", EHitDir.Forward, 80f, 0.2f);
                    }
                }
            }            

            // The state runs its full 2 s, even though the spread ends at 1.2 s.
            if (owner.CurStateElapsedTime > EXIT_TIME)
            {
                return SName_Idle;
            }
            return mStateName;
        }        
    }
}
