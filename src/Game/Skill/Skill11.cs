/*
 * Dashes the unit to a point behind its current target. On entry the controller is teleported
 * straight to the end point and the skill is consumed. The detached visual then moves from the
 * start along an animation curve on each update. Each update also stuns enemies found within
 * radius 6 that haven't yet been hit in this dash. The phantom effect follows the visual until the
 * state returns to idle.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game
{
	public class Skill11 : SkillBase
	{
        protected PP.PhantomParticle mEffect;
        protected Vector3 mDashStartPos;
        protected Vector3 mDashEndPos;
        public const float DASH_SPEED = 100f;
        public const string ANIM_NAME = "Base Layer.Attacks.MoveAttack1";
        protected float _dashDuration;
        protected List<UnitController> _hurtedUnits = new List<UnitController>();

        public Skill11(UnitController controller, StateProcess owner)
            : base(owner, controller, "Skill11")
        {
            _useAgi = false;
        }

        public override void SStateEnter(string prevState)
        {
            Vector3 dashEndPos = GameTool.FindBehindPos(mC, mC.CurTarget);
            float dist = (dashEndPos - mC.transform.position).magnitude;
            // Dash time follows distance at DASH_SPEED. 25 units take 0.25 s, while 5 units would
            // take 0.05 s and are raised to the 0.1 s floor.
            _dashDuration = dist / DASH_SPEED;
            if (_dashDuration < 0.1f)
            {
                _dashDuration = 0.1f;
            }

            if (mC.Data.SoulId == "S7")
            {
                mC.Visual.Animator.Play(ANIM_NAME, 0, 0.3f);
            }
            else
            {
                mC.Visual.Animator.Play(ANIM_NAME, 0, 0f);
            }
            mC.LookAtPos(dashEndPos);
            mDashStartPos = mC.Visual.transform.position;
            mDashEndPos = dashEndPos;
            mC.Visual.TriggerRun(false);

            mC.Visual.SyncToController = false;
            mC.Visual.transform.rotation = mC.transform.rotation;
            mC.Teleport(mDashEndPos);
            mEffect = GameTool.ReleaseEffectAt("eft_phantom_dash|Skill11", mC.Visual.transform.position);
            mC.Visual.DoShine(1f);
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
            _hurtedUnits.Clear();
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            // On interruption the controller is pulled back to wherever the visual has reached, so
            // the unit doesn't end up ahead of what is drawn.
            mC.transform.position = mC.Visual.transform.position;
            mC.Visual.SyncToController = true;
            mEffect.StopEmit();
        }

        public override string SStateUpdate(StateProcess owner)
        {
            List<UnitController> units = GameTool.GetEnemiesInRadius(mC, 6f);
            for (int i = 0; i < units.Count; i++)
            {
                UnitController unit = units[i];
                // _hurtedUnits is cleared on entry and keeps an enemy from being stunned more than
                // once per dash.
                if (!_hurtedUnits.Contains(unit))
                {
                    unit.Stun(mC, Data.Param1, Damage(unit), Vector3.zero, "eft_lightning_explode|Skill11", EHitDir.Left, -1f, 0.4f);
                    _hurtedUnits.Add(unit);
                }
            }
            AnimatorStateInfo animState = mC.Visual.CurStateInfo;
            if (animState.IsName(ANIM_NAME) && !mC.State.CurBool[0])
            {
                mC.State.CurBool[0] = true;
            }

            float t = owner.CurStateElapsedTime / _dashDuration;
            float curt = GameManager.GameData.Curves[3].Evaluate(t);
            // The curve at index 3 of GameData.Curves maps elapsed fraction t to the lerp amount
            // between the start and the teleported controller position.
            mC.Visual.transform.position = Vector3.Lerp(mDashStartPos, mC.transform.position, curt);

            mEffect.transform.position = mC.Visual.transform.position;
            mEffect.transform.rotation = mC.Visual.transform.rotation;

            // t runs past 1 up to 1.2, so the visual rests at the end point for a fifth of the
            // dash time before the state exits.
            if (t > 1.2f)
            {
                mC.Visual.SyncToController = true;
                mEffect.StopEmit();
                return "SIdle";
            }

            return mStateName;
        }
    }
}
