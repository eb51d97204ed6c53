/*
 * Holds the state of one touch on the battle view as public fields: what was hit, the phase,
 * screen and ground positions, timings and the units crossed by a slash. Nothing in this class
 * writes the fields, and its only logic is the double-click check on DeltaUpTime.
 */
using UnityEngine;

namespace Game
{
    public class GameTouch
    {
        public ETouchType TouchType = ETouchType.None;
        public ETouchPhase TouchPhase = ETouchPhase.None;
        public GameObject TouchedObject = null;
        public UnitController TouchedUnit = null;
        public UnitVisual TouchedVisual = null;
        /// <summary>
        /// Stored as an int rather than an ETouchType, with -1 as its starting value.
        /// </summary>
        public int StartTouchType = -1;

        public bool IsSmallTouched = false;
        public bool IsBigTouched = false;
        public Vector3 TouchedPos = Vector3.zero;

        public Vector3 MovedPos = Vector3.zero;
        public Vector3 DeltaPos = Vector3.zero;
        public Vector3 DeltaGroundPos = Vector3.zero;
        public Vector3 MovedGroundPos = Vector3.zero;
        public float DeltaTime = 0f;//singles touches time interval
        public float PressedTime = 0f;

        public float DeltaClickTime = 0f;
        public float DeltaUpTime = 0f;

        public bool IsDoubleClicked
        {
            get
            {
                // The 0.2 limit is strict, so 0.15 counts as a double click and 0.2 does not; with
                // the default of 0 this reads true until DeltaUpTime is set.
                return DeltaUpTime < 0.2f;
            }
        }
        public GameObject LastClickedObj = null;
        public Vector3 StartScreenPos = Vector3.zero;
        public Vector3 CurScreenPos = Vector3.zero;
        public Vector3 StartScreenP = Vector3.zero;
        public Vector3 CurrentScreenP = Vector3.zero;
        public Vector3 LastScreenP = Vector3.zero;
        public float ScreenMoveSpeed = 0f;

        public bool Slashed = false;
        public UnitController SlashedParty2Unit = null;
        /// <summary>
        /// Created up front, so callers can add units without a null check.
        /// </summary>
        public System.Collections.Generic.List<UnitController> SlashedParty2Units = new System.Collections.Generic.List<UnitController>();
        public Vector3 StartGroundTouchPos = Vector3.zero;
        public Vector3 CurGroundTouchedPos = Vector3.zero;
        public Vector3 EndGroundTouchPos = Vector3.zero;
    }
}
