/// <summary>
/// 技能9-战士的技能
/// </summary>
using UnityEngine;

namespace Game
{
    public class Skill9 : SkillBase
    {
        public const string ANIM_ATTACK1 = "Base Layer.Attacks.Attack1";
        public const string ANIM_ATTACK2 = "Base Layer.Attacks.Attack2";

        public Skill9(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill9")
        {
            _useAgi = true;
        }

        public static string[] ANIMS = new string[]
        {
            "Base Layer.Attacks.Attack1",
            "Base Layer.Attacks.Attack2",
            "Base Layer.Attacks.Attack3"
        };

        /// <summary>
        /// Prefab ids whose units may pick the second attack animation; IsDoubleAttack checks them
        /// with a linear, case-sensitive match.
        /// </summary>
        public static string[] DOUBLE_ATTACK_UNIT = new string[]
        {
            "E5",
            "E2",
            "E6",
            "E7",
            "E13",
            "E19",
            "E20",
            "E26",
            "E34"
        };

        public static bool IsDoubleAttack(string prefId)
        {
            for (int i = 0; i < Skill9.DOUBLE_ATTACK_UNIT.Length; i++)
            {
                if (Skill9.DOUBLE_ATTACK_UNIT[i] == prefId)
                {
                    return true;
                }
            }
            return false;
        }

        protected string _anim;

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            // 随机选择一个技能
            var rand = 0;
            if (Skill9.IsDoubleAttack(mC.Data.PrefId))
            {
                // Integer Random.Range excludes its upper bound, so rand is 0 or 1, and the third
                // entry of ANIMS is never picked here.
                rand = Random.Range(0, 2);
            }
            else
            {
                rand = 0;
            }

            // Remembered so the update can tell when the animator has left the chosen attack.
            _anim = ANIMS[rand];
            // The attack trigger index is one-based: rand 0 plays attack 1 and rand 1 plays attack
            // 2.
            mC.Visual.TriggerAttack(rand + 1);
            mC.Visual.ShowWeapon(true);

            // 激素的叫声
            if (mC.Data.PrefId == "E9")
            {
                SoundManager.Play("audio_dragon_attack|E9");
            }
            else if (mC.Data.PrefId == "E2")
            {
                SoundManager.Play("audio_venom_attack|E2");
            }
            else if (mC.Data.PrefId == "E30")
            {
                SoundManager.Play("audio_dragon_attack|E30");
            }
        }

        public override bool SStateReset()
        {
            return false;
        }

        public override void SSInterruptedExit(string goalState)
        {
            // An interrupted attack resets the attack trigger and the weapon but does not consume
            // the skill.
            mC.Visual.TriggerAttack(-1);
            mC.Visual.ShowWeapon(false);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // CurTarget must be non-null on every update.
            mC.LookAtPos(mC.CurTarget.Visual.transform.position);
            var curInfo = mC.Visual.CurStateInfo;
            if (curInfo.IsName(_anim))
            {
                if (owner.Flag(0))
                {
                }
            }

            // The attack finishes once the animator is no longer in _anim and CurBool[0] is set;
            // the skill is consumed only here, at the end of a completed attack.
            if (!curInfo.IsName(_anim) && owner.CurBool[0])
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
                mC.Visual.TriggerAttack(-1);
                mC.Visual.ShowWeapon(false);
                return SName_Idle;
            }
            return mStateName;
        }        
    }
}
