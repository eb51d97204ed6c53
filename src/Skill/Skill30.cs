/*
 * Fires a straight beam from this unit. On entry it faces the goal position and starts the
 * ranged-attack clip. Once past the trigger time it spawns the beam effect at the weapon slot,
 * makes the right-hand weapon shine and raycasts along the facing direction, hurting every unit
 * hit whose tag differs from the caster's. It then consumes the skill and returns to idle after
 * the exit time.
 */
using UnityEngine;

namespace Game
{
    public class Skill30 : SkillBase
    {
        public Skill30(UnitController controller, StateProcess owner) : base(owner, controller, "Skill30")
        {
            _useAgi = true;
        }
        public const string ANIM = "Base Layer.Attacks.RangeAttack1";
        public const float TRIGGER_TIME = 0.2f;
        public const float EXIT_TIME = 0.6f;

        public override void SSInterruptedExit(string goalState)
        {
            // Clears a possible animation pause so that an interrupted cast does not leave the
            // visual frozen.
            mC.Visual.PauseAnimation(false);
        }

        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);
            // Starts the clip at 0.3 of its normalized length rather than at 0.
            mC.Visual.Animator.Play(ANIM, 0, 0.3f);
        }
        public override string SStateUpdate(StateProcess owner)
        {
            // Thresholds are divided by FixedAnimTime so they track animation speed; with
            // FixedAnimTime 2 the 0.2 trigger falls at 0.1 seconds.
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                var eft = GameTool.ReleaseEffectAt("eft_light_lazer|Skill30", mC.Visual.WeaponSlot.transform.position, Quaternion.LookRotation(mC.Visual.transform.forward));
                var lightningWp = mC.Visual.WeaponRight.GetComponent<LightningWeapon>();
                if (lightningWp != null)
                {
                    mC.Visual.WeaponRight.GetComponent<LightningWeapon>().ShineEnter();
                }
                else
                {
                    Debug.LogError("no weapon lightning in:" + mC.name);
                }

                // The ray starts 4 units behind the weapon slot along the facing, so units
                // overlapping the muzzle are still caught.
                Ray ray = new Ray(mC.Visual.WeaponSlot.transform.position - mC.Visual.transform.forward * 4, mC.Visual.transform.forward);
                RaycastHit[] hits;
                // The ray has infinite length, tests only the unit layer and includes trigger
                // colliders.
                hits = Physics.RaycastAll(ray, float.PositiveInfinity, 1 << GameDef.UnitLayer, QueryTriggerInteraction.Collide);
                if(hits != null && hits.Length > 0)
                {
                    for(int i = 0; i < hits.Length; ++i)
                    {
                        UnitVisual visual = hits[i].collider.gameObject.GetComponent<UnitVisual>();
                        if(visual.tag == mC.tag)
                        {
                            continue;
                        }
                        else
                        {
                            // Damage is computed separately for each target.
                            visual.Controller.Hurt(mC, Damage(visual.Controller), mC.Visual.transform.forward, "eft_light_laser_explode|Skill30", EHitDir.Forward);
                        }
                    }
                }

                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.CurBool[0])
            {
                return "SIdle";
            }
            return mStateName;
        }
    }

}
