/*
 * Spins toward the current target for four seconds, hurting every enemy within 9 units about every
 * half second. Entering the state starts the spin loop animation and the SpinAttack bool, faces
 * the goal and picks a loop effect by prefab id. Each update keeps the effect on the unit, runs
 * the damage tick and steers toward the target. Both exit paths clear SpinAttack and fade the
 * effect over 0.5s.
 */
using UnityEngine;
using PP;

namespace Game
{
    /// <summary>
    /// 咒影刀阵
    /// </summary>
    public class Skill66 : SkillBase
    {
        public const string ANIM = "Base Layer.Attacks.SpinAttackLoop";
        /// <summary>
        /// Never assigned, so it is 0 and the skill is consumed on the first update once any time
        /// has passed.
        /// </summary>
        public float TRIGGER_TIME;
        /// <summary>
        /// Compared to raw elapsed time, not divided by FixedAnimTime, so the spin lasts four
        /// seconds whatever the animation speed.
        /// </summary>
        public float EXIT_TIME = 4f;

        /// <summary>
        /// Seconds since the last damage tick.
        /// </summary>
        protected float _checkTime;

        protected PhantomParticle _effect;

        public Skill66(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill66")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0f);
            mC.Visual.Animator.SetBool("SpinAttack", true);

            mC.LookAtPos(mC.GoalPos);

            // Starting above the 0.5 threshold makes the first update deal damage at once.
            _checkTime = 0.6f;

            // Unit prefab E31 uses loop effect 2 and every other prefab uses loop effect 3.
            if (mC.Data.PrefId == "E31")
            {
                _effect = GameTool.ReleaseEffectAt("eft_circle_slash_loop2|Skill66",
                    mC.Visual.CenterSlot.position);
            }
            else
            {
                _effect = GameTool.ReleaseEffectAt("eft_circle_slash_loop3|Skill66",
                    mC.Visual.CenterSlot.position);
            }
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            mC.Visual.Animator.SetBool("SpinAttack", false);

            _effect.StopSmoothly(0.5f);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME &&
                owner.Flag(0))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            _effect.transform.position = mC.Visual.CenterSlot.position;

            _checkTime += Time.deltaTime;
            if (_checkTime > 0.5f)
            {
                var enemies = GameTool.GetEnemiesInRadius(mC, 9f);

                // Reset to 0 rather than reduced by 0.5, so the leftover frame time is dropped. At
                // 60 fps the threshold is passed after 31 frames, about 0.517s.
                _checkTime = 0f;

                for (int i = 0; i < enemies.Count; i++)
                {
                    var target = enemies[i];

                    target.Hurt(mC, Damage(target), Vector3.up,
                            "eft_hit_blood|Battle", EHitDir.Left, -1f, 0.4f);
                }
            }

            // Re-aims every frame, so the spin follows a moving target, with speed scaled by the
            // animation speed.
            mC.SetMoveTarget(mC.CurTarget.VisualPos, mC.Visual.MoveSpeed * mC.Visual.AnimSpeed);

            // The normal exit does the same cleanup as SSInterruptedExit so the animator and
            // effect never stay in the spin.
            if (owner.CurStateElapsedTime > EXIT_TIME)
            {
                mC.Visual.Animator.SetBool("SpinAttack", false);
                _effect.StopSmoothly(0.5f);

                return "SIdle";
            }

            return mStateName;
        }
    }
}
