/*
 * Performs a dash that moves the unit to a point behind its current target. On entry the
 * controller is teleported straight to the end point, while the detached visual is moved from the
 * start point toward it along a curve over a duration derived from distance. Each update hurts
 * nearby enemies at most once per dash, tracked in _hurtedUnits, and keeps the pooled lightning
 * effect on the visual. Finishing or being interrupted re-attaches the visual and hides the
 * effect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class Skill29 : SkillBase
    {
        protected GameObject mEffect;
        protected Vector3 mDashStartPos;
        protected Vector3 mDashEndPos;
        public const float DASH_SPEED = 140;
        public Skill29(UnitController controller, StateProcess owner) : base(owner, controller, "Skill29")
        {
            _useAgi = false;
        }
        public const string ANIM_NAME = "Base Layer.Attacks.RangeAttack1";
        protected float _dashDuration;
        /// <summary>
        /// Units already hurt during this dash; cleared on entry so each enemy can be hit once per
        /// use.
        /// </summary>
        protected List<UnitController> _hurtedUnits = new List<UnitController>();
        public override void SStateEnter(string prevState)
        {
            Vector3 target = GameTool.FindBehindPos(mC, mC.CurTarget);
            float dist = (target - mC.transform.position).magnitude;
            // Duration is distance over DASH_SPEED with a floor of 0.1 s: a 28-unit dash lasts 0.2
            // s, while a 7-unit dash (0.05 s) is raised to 0.1 s.
            _dashDuration = dist / DASH_SPEED;
            if (_dashDuration < 0.1f)
            {
                _dashDuration = 0.1f;
            }

            mC.Visual.Animator.Play(ANIM_NAME, 0, 0.4f);

            mC.LookAtPos(target);
            mDashStartPos = mC.Visual.transform.position;
            mDashEndPos = target;
            mC.Visual.TriggerRun(false);
            // Detached before the teleport so the visual can be interpolated separately;
            // SSInterruptedExit and the end of SStateUpdate restore the link.
            mC.Visual.SyncToController = false;
            mC.Visual.transform.rotation = mC.transform.rotation;
            mC.Teleport(mDashEndPos);
            mEffect = ResourceCache.Pool.GetObject("Obj_LightningDash|Skill29");
            mEffect.transform.position = mC.VisualPos;
            mEffect.transform.rotation = Quaternion.LookRotation(mC.transform.forward);
            mEffect.SetActive(true);
            mC.Visual.DoShineLoop(1f, 0.5f, 0.2f);
            SoundManager.Play("audio_light_dash|P5:P16");
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
            _hurtedUnits.Clear();
        }
        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }
        public override void SSInterruptedExit(string goalState)
        {
            mC.Visual.SyncToController = true;
            mEffect.gameObject.SetActive(false);
        }
        public override string SStateUpdate(StateProcess owner)
        {
            List<UnitController> units = GameTool.GetEnemiesInRadius(mC, 6.0f);
            for (int i = 0; i < units.Count; ++i)
            {
                var targetController = units[i];
                if (!_hurtedUnits.Contains(targetController))
                {
                    targetController.Hurt(mC, Damage(targetController), mC.Visual.transform.forward, "eft_impact_flare|Skill29", EHitDir.AttackerForward);
                    _hurtedUnits.Add(targetController);
                }
            }
            AnimatorStateInfo info = mC.Visual.CurStateInfo;
            if (info.IsName(ANIM_NAME))
            {
                if (mC.State.CurBool[0] == false)
                {
                    mC.State.CurBool[0] = true;
                }
            }

            float t = owner.CurStateElapsedTime / _dashDuration;
            float ct = GameManager.GameData.Curves[3].Evaluate(t);
            // The controller is already at the end point, so this lerps the visual from the
            // recorded start toward it; t is not clamped, so the curve is also evaluated past 1 on
            // the final frame.
            mC.Visual.transform.position = Vector3.Lerp(mDashStartPos, mC.transform.position, ct);

            mEffect.transform.position = mC.Visual.transform.position;
            mEffect.transform.rotation = mC.Visual.transform.rotation;
            if (t > 1)
            {
                mC.Visual.SyncToController = true;
                mEffect.SetActive(false);
                return "SIdle";
            }
            return mStateName;
        }
    }

}
