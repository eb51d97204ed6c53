/*
 * Performs a red sword slash along StartPos to EndPos that links with the blood sphere buff. Entry
 * faces the midpoint, picks a slash animation by direction and always triggers DoShine. When the
 * trigger time passes and owner.Flag(0) allows it, the skill is consumed, a five-layer slash
 * effect and a front flash are placed and sized to the segment, and each unit in Targets is hurt.
 * Targets carrying BuffBloodSphere then have that buff's DoBloodEye called. The state returns to
 * SIdle after EXIT_TIME.
 */
using PP;
using UnityEngine;

namespace Game
{
    public class Skill34 : SkillBase
    {
        public Skill34(UnitController controller, StateProcess owner) : base(owner, controller, "Skill34")
        {
            _useAgi = true;
        }
        public const string ANIM_ATTACK = "Base Layer.Attacks.Slash1";
        public const string ANIM_ATTACK2 = "Base Layer.Attacks.Slash2";
        public const float EFFECT_LEN = 20;
        public const float TRIGGER_TIME = 0.2f;
        public const float EXIT_TIME = 0.4f;
        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0.0f);

            Vector3 center = (StartPos + EndPos) / 2.0f;
            mC.LookAtPos(center);
            Vector3 dir = EndPos - StartPos;
            // A positive dot product selects Slash1, because the slash runs along the facing;
            // otherwise Slash2 is used.
            float forward = Vector3.Dot(mC.transform.forward, dir);
            if (forward > 0)
            {
                mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0.0f);
            }
            else
            {
                mC.Visual.Animator.Play(ANIM_ATTACK2, 0, 0.0f);
            }

            mC.Visual.DoShine();
        }
        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
                PhantomParticle eft = ResourceCache.Pool.GetObject("eft_slash_sword_red|Skill34").GetComponent<PhantomParticle>();
                eft.transform.position = StartPos + (EndPos - StartPos) * 0.5f;
                eft.transform.rotation = Quaternion.LookRotation(EndPos - StartPos);
                eft.Reset();

                PhantomParticle front = ResourceCache.Pool.GetObject("eft_slash|Skill34").GetComponent<PhantomParticle>();
                // The front flash sits 3 units ahead of the visual's center slot, facing the
                // visual's forward.
                front.transform.position = mC.Visual.CenterSlot.position + mC.Visual.transform.forward * 3.0f;
                front.transform.rotation = Quaternion.LookRotation(mC.Visual.transform.forward);
                front.Reset();

                {
                    PPLayer layer = eft.GetLayer("sword");
                    // Layer heights scale with slash length over EFFECT_LEN: an 8-unit slash gives
                    // 8 / 20 * 0.5 = 0.2, and 0.22 for the layers using 0.55.
                    layer.RendererData.SpriteHeight.ConstValue = (EndPos - StartPos).magnitude / EFFECT_LEN * 0.5f;
                }
                {
                    PPLayer layer = eft.GetLayer("dark");
                    layer.RendererData.SpriteHeight.ConstValue = (EndPos - StartPos).magnitude / EFFECT_LEN * 0.5f;
                }
                {
                    PPLayer layer = eft.GetLayer("flash");
                    layer.RendererData.SpriteHeight.ConstValue = (EndPos - StartPos).magnitude / EFFECT_LEN * 0.55f;
                }
                {
                    PPLayer layer = eft.GetLayer("dissolve_red");
                    layer.RendererData.SpriteHeight.ConstValue = (EndPos - StartPos).magnitude / EFFECT_LEN * 0.5f;
                }
                {
                    PPLayer layer = eft.GetLayer("dissolve_black");
                    layer.RendererData.SpriteHeight.ConstValue = (EndPos - StartPos).magnitude / EFFECT_LEN * 0.55f;
                }
                for (int i = 0; i < Targets.Count; ++i)
                {
                    var targetController = Targets[i];
                    int damage = Damage(targetController);
                    targetController.Hurt(mC, damage, EndPos - StartPos, "eft_hit_blood|Battle", EHitDir.Left);
                    // BuffBloodSphere is the buff that Skill32's missile is set to apply. It is
                    // checked after Hurt has applied this hit, and its Impl is cast to
                    // BuffBloodSphere to call DoBloodEye.
                    if(targetController.Data.BuffMgr.HasBuff("BuffBloodSphere"))
                    {
                        //absorb blood from sphere
                        BuffBloodSphere buff = targetController.Data.BuffMgr.GetBuff("BuffBloodSphere").Impl as BuffBloodSphere;
                        buff.DoBloodEye();
                    }
                }
            }

            AnimatorStateInfo info = mC.Visual.CurStateInfo;
            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
            {
                return "SIdle";
            }
            return mStateName;
        }
    }

}
