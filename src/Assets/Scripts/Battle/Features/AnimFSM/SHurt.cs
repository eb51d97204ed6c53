/*
 * Plays a short hit reaction and stays in SHurt until HurtFinished is set, then returns SIdle.
 * Units listed in MULTI_HURT_UNIT choose the clip by BloodDir: Right gives 0, Left gives 1, and
 * any other value picks one at random. All other units use the first clip. A goal state that
 * SCanBeInterrupt refuses is kept in _nextState and written to GoalState when the hurt ends, so
 * that request is carried over. Skill5 may always interrupt.
 */
using UnityEngine;
namespace Game
{
    public class SHurt : SState
    {
        public static string[] ANIMS = new string[] 
        {
            "Base Layer.Reactions.LightHit",
            "Base Layer.Reactions.LightHit2",
        };

        /// <summary>
        /// Nothing in this class sets it to true, so update waits for an outside write. Enter and
        /// Reset clear it.
        /// </summary>
        public bool HurtFinished = false;
        public EHitDir BloodDir;

        /// <summary>
        /// PrefIds that use the direction-based choice between the two hurt clips.
        /// </summary>
        public static string[] MULTI_HURT_UNIT = new string[]
        {
            "E1",
            "E4",
            "E7",
        };

        protected float _elapsedTime = 0.0f; 
        protected string _anim;

        public SHurt(UnitController controller, StateProcess owner)
            : base(owner, controller, "SHurt")
        {


        }

        public static bool IsMultiHurt(string prefId)
        {
            // A linear, case-sensitive exact match against the list; null or unknown ids return
            // false.
            for (int i = 0; i < MULTI_HURT_UNIT.Length; i++)
            {
                if (MULTI_HURT_UNIT[i] == prefId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Holds the pending goal state, or an empty string when none is pending.
        /// </summary>
        protected string _nextState = string.Empty;

        /// <summary>
        /// Reset repeats entry's clip choice and clears the timer and HurtFinished. It neither
        /// stops movement nor clears _nextState, so a refused request survives a re-hit.
        /// </summary>
        public override bool SStateReset()
        {
            int animType = 0;
            if (IsMultiHurt(mC.Data.PrefId))
            {
                if (BloodDir == EHitDir.Right)
                {
                    animType = 0;
                }
                else if (BloodDir == EHitDir.Left)
                {
                    animType = 1;
                }
                else
                {
                    // Random.Range with int arguments excludes the maximum, so this yields 0 or 1.
                    animType = Random.Range(0, 2);
                }
            }
            else
            {
                animType = 0;
            }

            _anim = ANIMS[animType];

            mC.Visual.Animator.Play(_anim, 0, 0f);
            _elapsedTime = 0f;
            HurtFinished = false;
            return true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Move(Vector3.zero);

            int animType = 0;
            if (IsMultiHurt(mC.Data.PrefId))
            {
                if (BloodDir == EHitDir.Right)
                {
                    animType = 0;
                }
                else if (BloodDir == EHitDir.Left)
                {
                    animType = 1;
                }
                else
                {
                    animType = Random.Range(0, 2);
                }
            }
            else
            {
                animType = 0;
            }

            _anim = ANIMS[animType];

            mC.Visual.Animator.Play(_anim, 0, 0f);
            _elapsedTime = 0f;
            HurtFinished = false;
            // When SHurt follows Skill5, a request remembered earlier is kept; coming from any
            // other state clears it.
            if (prevState != "Skill5")
            {
                _nextState = string.Empty;
            }
        }

        private void DoExit()
        {
            // This is the single exit hook, used both after a finished hurt and on interruption.
            mC.Visual.SyncToController = true;
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            // Interruptable comes from the base class. Each refused goal overwrites the last one,
            // so only the newest refused request is replayed.
            bool result = goalState == "Skill5" || Interruptable(goalState);
            if (!result)
            {
                _nextState = goalState;
            }
            return result;
        }

        public override void SSInterruptedExit(string goalState)
        {
            DoExit();
        }

        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo info = mC.Visual.CurStateInfo;
            if (HurtFinished)
            {
                DoExit();
                // For example, if a skill state was refused mid-hurt, GoalState becomes that name
                // while this update still returns SIdle.
                if (!string.IsNullOrEmpty(_nextState))
                {
                    mC.GoalState = _nextState;
                }
                return "SIdle";
            }

            return mStateName;
        }
    }
}
