/*
 * Performs a slash whose form depends on distance to the current target. Within 15 units it is a
 * circle slash on the enemies GetEnemiesInRadius returns for CircleRadius; farther out the caster
 * teleports to a spot near the target and strikes it alone. SStateEnter picks the branch, storing
 * it in mIsTeleport and, for a teleport, the goal position. SStateUpdate fires the matching hit
 * once its scaled trigger time passes. The skill is spent only at that hit, and both branches hide
 * the weapon on interruption or after the scaled exit time.
 */
using UnityEngine;
using DG.Tweening;

namespace Game
{
    /// <summary>
    /// 残影斩
    /// </summary>
    public class Skill7 : SkillBase
    {
        public const float CircleRadius = 15f;

        protected bool mIsTeleport;
        protected Vector3 _goalPos;

        public const float TRIGGER_TIME = 0.05f;
        public const float TRIGGER_TIME2 = 0.1f;
        public const float EXIT_TIME = 0.4f;
        protected bool _isWarmingup;

        public Skill7(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill7")
        {
            _useAgi = true;
        }

        public const string ANIM1 = "Base Layer.Attacks.MoveAttack1";
        public const string ANIM2 = "Base Layer.Attacks.RangeAttack3";
        public override void SStateEnter(string prevState)
        {
            _isWarmingup = true;

            mC.Visual.ShowWeapon(true);

            // 225 is CircleRadius squared, so a target 16 units away (256) takes the teleport
            // branch, while one exactly 15 away (225) stays in the circle slash.
            if ((mC.transform.position - mC.CurTarget.transform.position).sqrMagnitude >
            225.0f)
            {
                _goalPos = GameTool.FindNearPos(mC, mC.CurTarget);
                mC.Visual.Animator.Play(ANIM2, 0, 0f);
                mC.LookAtPos(_goalPos);
                GameTool.ReleaseEffectAt(
                    "eft_teleport_out|Skill7", mC.Visual.transform.position);

                if (mC.Visual.mStateProcess.CurrentState != "SShineLoop")
                {
                    mC.Visual.DoBrightShine(1f, 0.3f);
                }

                mIsTeleport = true;
            }
            else
            {
                GameTool.ReleaseEffectAt(
                    "eft_circle_slash|Skill7", mC.Visual.CenterSlot.transform.position);
                mC.Visual.Animator.Play(ANIM1, 0, 0.3f);
                mC.transform.LookAt(mC.CurTarget.transform);
                mIsTeleport = false;
            }
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            mC.Visual.ShowWeapon(false);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            var curInfo = mC.Visual.CurStateInfo;

            if (!mIsTeleport)
            {
                // With FixedAnimTime 1 the circle slash lands after 0.05 s; each hit's direction
                // is the vector from the caster to that enemy's visual.
                if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime &&
                    owner.Flag(0))
                {
                    _isWarmingup = false;

                    mC.Data.SkillMgr.ConsumeSkill(mStateName);

                    var targets = GameTool.GetEnemiesInRadius(
                        mC, CircleRadius);

                    for (int i = 0; i < targets.Count; i++)
                    {
                        Vector3 diff = targets[i].Visual.transform.position -
                            mC.transform.position;

                        targets[i].Hurt(
                            mC, Damage(targets[i]), diff, "eft_hit_blood|Battle", EHitDir.Right,
                            60f, 0.2f);
                    }
                }
            }
            else
            {
                if (owner.CurStateElapsedTime > TRIGGER_TIME2 / FixedAnimTime &&
                    owner.Flag(0))
                {
                    _isWarmingup = false;

                    mC.Data.SkillMgr.ConsumeSkill(mStateName);

                    // The visual is moved with the controller right after the teleport, so the
                    // slash effect and the hit direction are taken from the new spot.
                    mC.Teleport(_goalPos);
                    mC.Visual.transform.position = mC.transform.position;
                    GameTool.ReleaseEffectAt(
                        "eft_half_slash|Skill7", mC.Visual.CenterSlot.transform.position,
                        Quaternion.LookRotation(mC.transform.forward));

                    Vector3 diff = mC.CurTarget.Visual.transform.position -
                        mC.transform.position;

                    mC.CurTarget.Hurt(
                        mC, Damage(mC.CurTarget), diff, "eft_hit_blood|Common", EHitDir.Forward,
                        60f, 0.2f);
                }

                // CurBool[1] latches once CurBool[0] is set, so the teleport-in effect is not
                // released again on later frames.
                if (owner.CurBool[0] && !owner.CurBool[1])
                {
                    owner.CurBool[1] = true;
                    GameTool.ReleaseEffectAt("eft_teleport_in|Skill7", mC.Visual.CenterSlot.transform.position);
                }
            }

            // The exit check runs in both branches; at FixedAnimTime 1 the state ends after 0.4 s.
            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
            {
                mC.Visual.ShowWeapon(false);

                return "SIdle";
            }

            return mStateName;
        }
    }
}
