/*
 * Shows an animated finger hint on a UI canvas that points at a unit or a world position and plays
 * a tap, double tap, hold or swipe clip. Activate maps a tutorial action to one of the Activate*
 * methods. Each of those resets the rect, places it, plays an Animator clip, stores its target in
 * _unit, _groundPos and _swipeOffset, and switches _stateProcess to a named state. Update advances
 * _stateProcess, and the registered state handlers read those shared fields to re-project the
 * target into canvas space. This keeps the finger on a moving unit or on a fixed world point as
 * the camera moves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class GuestureController : MonoBehaviour
    {
        public Animator Animator;
        public RectTransform CanvasRect;
        public RectTransform MyRectTransform;
        public Image Finger;

        /// <summary>
        /// Each activator ends by resetting this to one of the names registered in RegisterStates,
        /// so those strings must match exactly.
        /// </summary>
        protected StateProcess _stateProcess = new StateProcess(false);
        /// <summary>
        /// Target that the tap and swipe handlers follow. When it is null, STap uses _groundPos
        /// instead.
        /// </summary>
        protected UnitController _unit;
        protected Vector3 _groundPos;
        /// <summary>
        /// When true, SSwipe shifts the rect diagonally after placing it each frame, which repeats
        /// ActivateSwipe's starting offset.
        /// </summary>
        protected bool _swipeOffset;

        public GuestureController()
        {

        }

        /// <summary>
        /// States are registered here so that any later Reset or Activate call finds the state
        /// names already registered.
        /// </summary>
        private void Awake()
        {
            RegisterStates();
        }

        /// <summary>
        /// Shows the object, clears its local position and rotation, and drops back to SNone.
        /// Activators call it after their early-return checks, so a repeated call never reaches it.
        /// </summary>
        public void Reset()
        {
            gameObject.SetActive(true);
            MyRectTransform.localPosition = Vector3.zero;
            MyRectTransform.localRotation = Quaternion.identity;
            _stateProcess.Reset("SNone");
        }
        public void Deactivate()
        {
            gameObject.SetActive(false);
        }
        /// <summary>
        /// Calls Reset first, so an action with no matching branch leaves the hint visible at the
        /// local origin in SNone.
        /// </summary>
        public void Activate(ETutorialAction action, UnitController unit)
        {
            Reset();
            // The default target is 10 world units in front of the player.
            var ground_pos = GameManager.BattleMgr.Player.transform.position + GameManager.BattleMgr.Player.transform.forward * 10;
            if (action == ETutorialAction.EnemyTap)
            {
                // The enemy tap passes a zero ground point, but the non-null unit makes STap
                // follow the unit instead.
                ActivateTap(Vector3.zero, unit);
            }
            else if (action == ETutorialAction.GroundTap)
            {
                ActivateTap(ground_pos);
            }
            else if (action == ETutorialAction.Slash)
            {
                ActivateSwipe(unit);
            }else if(action == ETutorialAction.Hold)
            {
                ActivateHold(ground_pos);
            }else if(action == ETutorialAction.PlayerMove)
            {
                ActivatePlayerMove(GameManager.BattleMgr.Player);
            }
            else if (action == ETutorialAction.PlayerDash)
            {
                // For a dash, the target is moved to 20 units along world +x from the player.
                ground_pos = GameManager.BattleMgr.Player.transform.position + Vector3.right*20;
                ActivateDoubleTap(ground_pos);
            }
        }
        /// <summary>
        /// Clears _unit so that STap tracks the ground point. This method shares STap with
        /// ActivateTap, so if a single tap is already running it only retargets and keeps that clip
        /// instead of playing Tap2.
        /// </summary>
        public void ActivateDoubleTap(Vector3 groundPos)
        {
            _unit = null;
            _groundPos = groundPos;
            if (_stateProcess.CurrentState == "STap")
            {
                return;
            }
            Reset();

            gameObject.SetActive(true);
            Finger.rectTransform.anchoredPosition = Vector2.zero;
            this.MyRectTransform.localPosition = Vector3.zero;
            this.MyRectTransform.localRotation = Quaternion.identity;
            // Clip names are full Animator paths and must exist in the controller's base layer.
            Animator.Play("Base Layer.Tap2");

            _stateProcess.Reset("STap");
        }
        /// <summary>
        /// Starts a diagonal swipe across the unit. The offset Euler(0,0,45)*left*100 rotates
        /// (-100,0,0) by 45° to about (-70.7,-70.7,0), so the finger starts below and to the left
        /// of the unit's centre slot and is tilted 45°.
        /// </summary>
        public void ActivateSwipe(UnitController unit)
        {
            // If a swipe is already running, the call returns without restarting the clip or
            // changing the target.
            if (_stateProcess.CurrentState == "SSwipe")
            {
                return;
            }
            Reset();

            gameObject.SetActive(true);
            MyRectTransform.anchoredPosition = WorldToCanvas(unit.Visual.CenterSlot.position);
            var offset = Quaternion.Euler(0, 0, 45) * Vector3.left * 100;
            this.MyRectTransform.localPosition += offset;
            MyRectTransform.localRotation = Quaternion.Euler(0, 0, 45);
            Animator.Play("Base Layer.Swipe_Right");
            _unit = unit;
            _swipeOffset = true;

            _stateProcess.Reset("SSwipe");
        }

        /// <summary>
        /// Unlike ActivateSwipe, this has no already-running check, so it always restarts the clip,
        /// unrotated and without the offset.
        /// </summary>
        public void ActivateSwipeRight(UnitController unit)
        {
            Reset();

            gameObject.SetActive(true);
            MyRectTransform.anchoredPosition = WorldToCanvas(unit.Visual.CenterSlot.position);
            MyRectTransform.localRotation = Quaternion.identity;
            Animator.Play("Base Layer.Swipe_Right");
            _unit = unit;
            _swipeOffset = false;

            _stateProcess.Reset("SSwipe");
        }

        public void ActivateSwipeLeft(UnitController unit)
        {
            Reset();

            gameObject.SetActive(true);
            MyRectTransform.anchoredPosition = WorldToCanvas(unit.Visual.CenterSlot.position);
            MyRectTransform.localRotation = Quaternion.identity;
            Animator.Play("Base Layer.Swipe_Left");
            _unit = unit;
            _swipeOffset = false;

            _stateProcess.Reset("SSwipe");
        }

        /// <summary>
        /// This does the same as ActivateSwipeRight. Activate passes the player's unit here.
        /// </summary>
        public void ActivatePlayerMove(UnitController unit)
        {
            Reset();

            gameObject.SetActive(true);
            MyRectTransform.anchoredPosition = WorldToCanvas(unit.Visual.CenterSlot.position);
            MyRectTransform.localRotation = Quaternion.identity;
            Animator.Play("Base Layer.Swipe_Right");
            _unit = unit;
            _swipeOffset = false;

            _stateProcess.Reset("SSwipe");
        }

        /// <summary>
        /// The target is stored before the early return, so calling this again while tapping moves
        /// the finger without restarting the Tap clip.
        /// </summary>
        public void ActivateTap(Vector3 groundPos, UnitController unit = null)
        {
            _unit = unit;
            _groundPos = groundPos;
            if(_stateProcess.CurrentState == "STap")
            {
                return;
            }
            Reset();

            gameObject.SetActive(true);
            Finger.rectTransform.anchoredPosition = Vector2.zero;

            this.MyRectTransform.localPosition = Vector3.zero;
            this.MyRectTransform.localRotation = Quaternion.identity;
            Animator.Play("Base Layer.Tap");

            _stateProcess.Reset("STap");
        }
        /// <summary>
        /// Here the ground point is stored only after the already-holding check, so a repeated call
        /// while holding keeps the old position.
        /// </summary>
        public void ActivateHold(Vector3 groundPos)
        {
            if (_stateProcess.CurrentState == "SHold")
            {
                return;
            }
            Reset();

            gameObject.SetActive(true);
            _groundPos = groundPos;
            Finger.rectTransform.anchoredPosition = Vector2.zero;

            this.MyRectTransform.localPosition = Vector3.zero;
            this.MyRectTransform.localRotation = Quaternion.identity;
            Animator.Play("Base Layer.Hold");
            _stateProcess.Reset("SHold");
        }

        /// <summary>
        /// Converts a world point to an offset from the canvas centre. Viewport coordinates in 0..1
        /// are scaled by the canvas size and shifted by half of it; for a 1080x1920 canvas,
        /// viewport (0.25, 0.75) gives (270-540, 1440-960) = (-270, 480). When no camera is given,
        /// it falls back to Camera.main.
        /// </summary>
        private Vector2 WorldToCanvas(Vector3 world_position, Camera camera = null)
        {
            if(camera == null)
            {
                camera = Camera.main;
            }
            var viewport_position = camera.WorldToViewportPoint(world_position);
            return new Vector2(viewport_position.x * CanvasRect.sizeDelta.x - CanvasRect.sizeDelta.x * 0.5f,
                viewport_position.y * CanvasRect.sizeDelta.y - CanvasRect.sizeDelta.y * 0.5f);
        }
        #region STATE
        /// <summary>
        /// Clears the process, then maps each state name to its handler and starts in SNone.
        /// </summary>
        public void RegisterStates()
        {
            _stateProcess.Clear();
            _stateProcess.RegisterState("SNone", SNone);
            _stateProcess.RegisterState("STap", STap);
            _stateProcess.RegisterState("SSwipe", SSwipe);
            _stateProcess.RegisterState("SHold", SHold);

            _stateProcess.Reset("SNone");
        }
        /// <summary>
        /// Idle state: it moves nothing and returns its own name, as every handler here does.
        /// </summary>
        public string SNone(StateProcess owner)
        {
            return "SNone";
        }
        /// <summary>
        /// When a unit is set, this follows the unit's root transform position rather than
        /// CenterSlot, which is what the swipe handler uses.
        /// </summary>
        public string STap(StateProcess owner)
        {
            if(_unit != null)
            {
                this.MyRectTransform.anchoredPosition = WorldToCanvas(_unit.Visual.transform.position);
            }
            else
            {
                this.MyRectTransform.anchoredPosition = WorldToCanvas(_groundPos);
            }
            return "STap";
        }
        public string SHold(StateProcess owner)
        {
            this.MyRectTransform.anchoredPosition = WorldToCanvas(_groundPos);
            return "SHold";
        }
        /// <summary>
        /// Needs _unit to be set; every activator that enters SSwipe assigns it from its unit
        /// argument. The diagonal offset is added again each frame because the line before it
        /// overwrites the position.
        /// </summary>
        public string SSwipe(StateProcess owner)
        {
            this.MyRectTransform.anchoredPosition = WorldToCanvas(_unit.Visual.CenterSlot.position);
            if (_swipeOffset)
            {
                var offset = Quaternion.Euler(0, 0, 45) * Vector3.left * 100;
                this.MyRectTransform.localPosition += offset;
            }
            return "SSwipe";
        }
        #endregion
        #region UPDATE
        private void Update()
        {
            _stateProcess.Update();
        }
        #endregion
    }
}
