/*
 * Throws the unit 20 units back from its target and shoots a missile at the target mid-leap. On
 * enter, the controller teleports at once while visual sync is off, so the visual stays behind.
 * Each update lerps the visual toward the controller along curve 5. At 0.5 and 0.6 scaled seconds
 * it releases a warm effect on the left weapon and then the missile. When the curve parameter
 * reaches 1, or on interruption, sync is turned back on.
 */
using DG.Tweening;
using UnityEngine;
using PP;

namespace Game
{   
    /// <summary>
    /// 直线冲击
    /// </summary>
    public class Skill61 : SkillBase
    {
        public const string ANIM = "Base Layer.Attacks.MoveAttack2";

        public const float DASH_TIME = 0.8f;
        /// <summary>
        /// Distance of the leap, measured away from the target along the line joining the two
        /// units.
        /// </summary>
        public const float DASH_LEN = 20f;

        /// <summary>
        /// Visual position at enter. It is the lerp origin, while the controller's new position is
        /// the lerp end.
        /// </summary>
        protected Vector3 mDashStartPos;

        protected PP.PhantomParticle _warmEft;

        public Skill61(UnitController controller, StateProcess owner) :
            base(owner, controller, "Skill61")
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            Vector3 dir = mC.CurTarget.VPos - mC.VPos;
            // Lies opposite the target. A unit at the origin with a target at (10,0,0) goes to
            // (-20,0,0). If the two units coincide, the normalized vector is zero and the unit
            // stays in place.
            Vector3 dashStartPos = mC.transform.position - dir.normalized * DASH_LEN;
            mDashStartPos = mC.Visual.transform.position;

            // Must be off before the teleport, or the visual would snap to the new spot instead of
            // gliding there in SStateUpdate.
            mC.Visual.SyncToController = false;

            mC.LookAtPos(mC.CurTarget.VPos);
            mC.Move(Vector3.zero);

            mC.Visual.Animator.Play(ANIM, 0, 0f);

            mC.Teleport(dashStartPos);

            // The skill is consumed on entry, so an interruption still spends it.
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
        }

        void DoExit()
        {
            mC.Visual.SyncToController = true;
        }

        public override void SSInterruptedExit(string goalState)
        {
            // Moves the controller to where the visual actually is, so turning sync back on causes
            // no visible jump.
            mC.transform.position = mC.Visual.transform.position;
            DoExit();
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > 0.5f / FixedAnimTime &&
                owner.Flag(1))
            {
                // The handle is kept so later updates can keep the effect on the moving weapon.
                _warmEft = GameTool.ReleaseEffectAt(
                    "eft_jumpshot_warm|Skill61", mC.Visual.WeaponLeft.transform.position);
            }

            if (owner.CurStateElapsedTime > 0.6f / FixedAnimTime &&
                owner.Flag(2))
            {
                var missile = ResourceCache.Pool.GetObject(
                    "eft_jumpshot_missile|Skill61", true).GetComponent<MissileController>();
                // Spawns 1.4 units to the left of the weapon slot and is aimed at the target's
                // center slot, not straight ahead.
                missile.transform.position = mC.Visual.WeaponSlot.transform.position -
                    mC.Visual.transform.right * 1.4f;
                missile.transform.LookAt(mC.CurTarget.Visual.CenterSlot.position);
                missile.CollisionParty = mC.EnemyTag;
                missile.Activate(mC.Data.SkillMgr.GetSkillData("Skill61", false), true);
                
                missile.gameObject.GetComponent<PhantomParticle>().Reset();
            }

            // The field stays null until the first warm effect is released.
            if (_warmEft != null)
            {
                _warmEft.transform.position = mC.Visual.WeaponLeft.transform.position;
            }

            // Normalized dash progress. With DASH_TIME 0.8 and FixedAnimTime 1, t reaches 1 at
            // 0.8s, and at 0.4s t is 0.5.
            float t = mC.State.CurStateElapsedTime / (DASH_TIME / FixedAnimTime);

            float dashCurveV = GameManager.GameData.Curves[5].Evaluate(t);
            mC.Visual.transform.position = Vector3.Lerp(mDashStartPos, mC.transform.position, dashCurveV);

            var curInfo = mC.Visual.CurStateInfo;
            if (curInfo.IsName(ANIM))
            {
                // Marks slot 0 once the animator is really in ANIM.
                if (!mC.State.CurBool[0])
                {
                    mC.State.CurBool[0] = true;
                }
            }

            if (t >= 1f)
            {
                DoExit();
                return "SIdle";
            }
            return mStateName;
        }
    }
}
