/*
 * Links the caster with one random teammate through a pair of blessing buffs. A warm effect plays
 * on the caster 0.3 before the trigger. At the trigger, one teammate within radius 999 is chosen,
 * and it and the caster receive matching buffs at the skill's level. The skill is consumed even
 * when no teammate is found. The exit needs the scaled exit time and slot 0 of owner.CurBool.
 */
using UnityEngine;
using PP;

namespace Game
{
    /// <summary>
    /// 天使祝福
    /// </summary>
    public class Skill68 : SkillBase
    {
        public const string ANIM = "Base Layer.Attacks.Skill";
        public const float TRIGGER_TIME = 0.4f;
        public const float EXIT_TIME = 1.0f;

        PhantomParticle _effect;

        public Skill68(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill68")
        {
            _useAgi = true;
        }

        public override void SSInterruptedExit(string goalState)
        {
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // At speed 1 this is 0.1s. It uses flag index 1 so it stays separate from the
            // trigger's index 0.
            if (owner.CurStateElapsedTime > (TRIGGER_TIME - 0.3f) / FixedAnimTime &&
               owner.Flag(1))
            {
                GameTool.ReleaseEffectAt("eft_connect_angel_warm|Skill68", mC.Visual.CenterSlot.position);
            }

            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime &&
                owner.Flag(0))
            {
                // A radius of 999 makes the search cover nearly the whole area.
                var teammates = GameTool.GetTeammatesInRadius(mC, 999);
                if (teammates.Count > 0)
                {
                    // The integer overload of Random.Range excludes the maximum, so with 3
                    // teammates the index is 0, 1 or 2.
                    var t = teammates[Random.Range(0, teammates.Count)];
                    t.Data.BuffMgr.AddBuff("BuffConnectAngel", Data.Level, mC);
                    // The caster's sender buff is only added when a teammate was found, so the two
                    // buffs always come as a pair.
                    mC.Data.BuffMgr.AddBuff("BuffConnectSenderAngel", Data.Level, mC);

                    GameTool.ReleaseEffectAt("eft_connect_angel_warm|Skill68", t.Visual.CenterSlot.position);
                }

                // Outside the teammate check, so a cast with nobody to bless is still spent.
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime &&
                owner.CurBool[0])
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
