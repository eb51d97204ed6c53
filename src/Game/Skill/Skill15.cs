/*
 * Raises an ice stab between the skill's StartPos and EndPos. The unit faces their midpoint on
 * entry. At the scaled trigger time, a pooled stab model and its effect are placed there, aligned
 * with the line from start to end. Each enemy the model reports as collided is hurt once, and the
 * state returns to idle after the scaled exit time.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace Game
{
	public class Skill15 : SkillBase
	{
        public const string ANIM = "Base Layer.Attacks.Attack4";
        public const float TRIGGER_TIME = 0.2f;
        public const float EXIT_TIME = 0.6f;

        protected PP.PhantomParticle mEffect;
        protected MissileController mMissile;
        protected Vector3 _goalPos;

		public Skill15(UnitController controller, StateProcess owner) : base(owner, controller, "Skill15")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0f);
            // This is the midpoint of the two ends: StartPos (0,0,0) and EndPos (10,0,4) give
            // (5,0,2).
            _goalPos = (StartPos + EndPos) / 2f;
            mC.LookAtPos(_goalPos);
            Vector3 dir = EndPos - StartPos;
            float angle = Vector3.Dot(mC.transform.forward, dir);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo animState = mC.Visual.CurStateInfo;
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                PP.PhantomParticle effect = ResourceCache.Pool.GetObject("eft_ice_stab|Skill15", true).GetComponent<PP.PhantomParticle>();
                Vector3 pos = _goalPos;
                IceStabController controller = ResourceCache.Pool.GetObject("model_ice_stab|Skill15", true).GetComponent<IceStabController>();
                controller.transform.position = pos;
                effect.transform.position = pos;
                // The effect is turned 90 degrees about Y on top of the stab's direction, while
                // the model itself faces along the line.
                var mul = Quaternion.Euler(0, 90, 0);
                effect.transform.rotation = mul * Quaternion.LookRotation(EndPos - StartPos);
                controller.transform.rotation = Quaternion.LookRotation(EndPos - StartPos);
                effect.Reset();
                controller.Activate(_goalPos);
                // Collisions are queried once, right after Activate, and the damage loop uses that
                // single result.
                List<UnitController> units = controller.GetCollidedUnits(mC.EnemyTag);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
                for (int i=0; i<units.Count; i++)
                {
                    UnitController unit = units[i];
                    unit.Hurt(mC, Damage(unit), Vector3.up, "eft_hit_blood|Battle", EHitDir.Left, -1f, 0.4f);
                }
            }
            
            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
            {
                return "SIdle";
            }

            return mStateName;
        }
    }
}
