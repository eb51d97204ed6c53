/*
 * The neutral resting state. Entry resets the attack trigger with -1 and marks the combo finished,
 * and every update keeps ComboFinished true. It always returns SIdle, so leaving it depends on
 * transitions requested from outside, such as GoalState.
 */
using UnityEngine;
namespace Game
{
    public class SIdle : SState
    {

        public SIdle(UnitController controller, StateProcess owner)
            : base(owner, controller, "SIdle")
        {

        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerAttack(-1);
            mC.Visual.ComboFinished = true;
        }

        public override string SStateUpdate(StateProcess owner)
        {
            mC.Visual.ComboFinished = true;
            return "SIdle";
        }
    }
}
