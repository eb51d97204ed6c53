/*
 * Base for a unit's states. It keeps the controller, the state name and the owning StateProcess.
 * It offers virtual hooks for reset, entry, update, interruption and exit that subclasses
 * override, and it lets each state opt into the visual's agi mode. SStateUpdate returns the name
 * of the next state, and returning its own name means stay.
 */
using UnityEngine;

namespace Game
{
	public class SState
	{
        // names of the common unit states (UnitController registers them)
        public const string CIdle = "SIdle";
        public const string CMove = "SMove";
        public const string SName_Idle = CIdle;

        protected bool _useAgi = false;
        protected UnitController mC;
        protected string mStateName;
        protected StateProcess _owner;

        public SState(StateProcess owner, UnitController controller, string stateName)
        {
            mC = controller;
            mStateName = stateName;
            _owner = owner;
        }

        /// <summary>
        /// Lists the four forced states that skills accept as interruptions through
        /// SCanBeInterrupt.
        /// </summary>
        public static bool Interruptable(string goalState)
        {
            if (goalState == "SDead" || goalState == "SStunned" || goalState == "SFreezed" || goalState == "SHurtContinuous")
            {
                return true;
            }

            return false;
        }

		/// <summary>
		/// Subclasses divide their time thresholds by this value: 0.6 with AnimSpeed 1.5 becomes
		/// 0.4 s.
		/// </summary>
		public float FixedAnimTime
		{
			get{
				return mC.Visual.AnimSpeed;
			}
		}

        public void ApplyParam(bool flag)
        {
            // Agi is enabled only when the caller allows it and the state has set _useAgi.
            if (flag)
            {
                mC.Visual.UseAgi(_useAgi);
            }
            else
            {
                mC.Visual.UseAgi(false);
            }
        }

        public string StateName
        {
            get {
                return mStateName;
            }
        }
		
		public virtual bool SStateReset()
		{
            return true;
		}

		public virtual void SStateEnter(string prevState)
        {
        }
				
		public virtual bool SCanEnter(string prevState)
        {
            return true;
        }

        public virtual string SStateUpdate(StateProcess owner)
        {
            return mStateName;
        }

        public virtual bool SCanBeInterrupt(string goalState)
        {
            return true;
        }

        public virtual void SSInterruptedExit(string goalState)
        {
        }
    }
}
