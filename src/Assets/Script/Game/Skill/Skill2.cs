/*
 * Strikes the current target directly, with no projectile. Entering faces the target and picks the
 * animation and trigger time. Once past the trigger threshold, the update releases a lightning
 * effect at the target, hurts it with this skill's damage and consumes the skill. Past the exit
 * threshold it sets the state's first bool and returns to SIdle.
 */
using UnityEngine;

namespace Game
{
    /// <summary>
    /// 英雄特技1.
    /// 静态伤害.高eff,秒杀.
    /// 时间短，仅次远程技能.
    /// </summary>
    public class Skill2 : SkillBase
    {
        #region ANIMATION
        public const string ANIM                                    = "Base Layer.Attacks.Attack4";
        public const float EXIT_TIME                                = 0.7f;


        /// <summary>
        /// Not const because SStateEnter rewrites it on every entry, so a value set from outside
        /// lasts only until the next cast.
        /// </summary>
        public float TRIGGER_TIME = 0.3f;
        #endregion

        #region CTOR
        public Skill2(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill2")
        {
            _useAgi = true;
        }
        #endregion

        #region override
        protected PP.PhantomParticle mEffect;

        public override void SStateEnter(string prevState)
        {
            Vector3 targetPos = mC.CurTarget.transform.position;
            mC.LookAtPos(targetPos);

            string anim = ANIM;
            // Units with SoulId S9 use Attack1 and a 0.4 trigger; every other soul resets it to
            // 0.3, so an earlier S9 value does not carry over.
            if (mC.Data.SoulId == "S9")
            {
                anim = "Base Layer.Attacks.Attack1";
                TRIGGER_TIME = 0.4f;
            }
            else
            {
                TRIGGER_TIME = 0.3f;
            }
            mC.Visual.Animator.Play(anim, 0, 0);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo asi = mC.Visual.CurStateInfo;
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime&& owner.Flag(0))
            {
                Vector3 pos = mC.CurTarget.transform.position;
                GameTool.ReleaseEffectAt("eft_lightning|Skill2", pos);
                mC.CurTarget.Hurt(mC, Damage(mC.CurTarget), Vector3.down, "eft_hit_blood|Battle", EHitDir.Forward, -1, 0.4f);

                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime&& owner.Flag(1))
            {
                mC.State.CurBool[0] = true;
                return "SIdle";
            }

            return mStateName;
        }

        #endregion
    }
}
