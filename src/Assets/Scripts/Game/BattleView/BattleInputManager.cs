/*
 * Turns mouse input (in the editor and the Windows player) or one tracked finger into a single
 * static pointer state for battle. The TouchDown getter picks the tracked finger, which Touching,
 * TouchEnd, TouchedPos and IsPointerOverUI then follow. Each call to UpdateState fills the shared
 * GameTouch with a phase, screen and ground positions, per-call deltas and timings, and the object
 * under the pointer. UpdateState then runs UpdateSlash to spot fast swipes across enemy units.
 * Picking tries the small unit colliders first, then the larger unit colliders, and finally the
 * ground. CurTouch hands the same GameTouch instance to callers.
 */
using UnityEngine;




namespace Game
{
    public class BattleInputManager
    {
        public static float LastAtkDownTime = 0f;

        /// <summary>
        /// Finger whose touch began most recently as seen by TouchDown; the other touch queries
        /// ignore every other finger.
        /// </summary>
        public static int _startFingerId = 0;

        /// <summary>
        /// Mouse: true only on the frame the left button goes down. Touch: true if any touch is in
        /// Began, and that touch's finger becomes the tracked one. Because of this side effect,
        /// TouchDown must be read before the other queries in a frame.
        /// </summary>
        public static bool TouchDown
        {
            get
            {
                if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        return true;
                    }
                    return false;
                }
                if (Input.touchCount > 0)
                {
                    for (int i = 0; i < Input.touches.Length; i++)
                    {
                        Touch t = Input.touches[i];
                        if (t.phase == TouchPhase.Began)
                        {
                            // Only the first beginning touch in Input.touches is taken, so a
                            // second finger pressing on the same frame is ignored.
                            _startFingerId = t.fingerId;
                            return true;
                        }
                    }
                    return false;
                }
                return false;
            }
        }


        /// <summary>
        /// Touch builds pass the tracked finger id to the event system; with no touches at all the
        /// answer is false without a query.
        /// </summary>
        public static bool IsPointerOverUI
        {
            get
            {
                if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
                }
                if (Input.touchCount == 0)
                {
                    return false;
                }
                return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(_startFingerId);
            }
        }

        /// <summary>
        /// True while the mouse button is held, or while the tracked finger is Stationary or Moved.
        /// A finger in Began, Ended or Canceled returns false here.
        /// </summary>
        public static bool Touching
        {
            get
            {
                if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    if (Input.GetMouseButton(0))
                    {
                        return true;
                    }

                    return false;
                }

                if (Input.touchCount > 0)
                {
                    for (int i = 0; i < Input.touches.Length; i++)
                    {
                        Touch t = Input.touches[i];
                        if (t.fingerId == _startFingerId)
                        {
                            return t.phase == TouchPhase.Stationary || t.phase == TouchPhase.Moved;
                        }
                    }
                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// One instance shared by every call, so values from earlier frames remain in fields that
        /// the current phase does not overwrite.
        /// </summary>
        protected static GameTouch mCurTouch = new GameTouch();
        protected static Vector3 mBeginPos = Vector3.zero;
        protected static Vector3 mLastPos = Vector3.zero;
        protected static Vector3 mLastGroundPos = Vector3.zero;
        protected static float mLastTime = 0f;
        protected static float mPressStartTime = 0f;
        /// <summary>
        /// Starts at -11, so the first press gets a DeltaClickTime of at least 11 seconds instead
        /// of a small gap.
        /// </summary>
        protected static float mLastClickedTime = -11f;
        protected static float mlastUpTime = 0f;
        protected static float mCurDeltaTime = 0f;
        protected static GameObject mLastClickedObj = null;
        /// <summary>
        /// Ground units per second; UpdateSlash compares the swipe speed against it.
        /// </summary>
        public static float SLASH_VEL = 150f;

        /// <summary>
        /// 1600 is 40 squared, so this means the pointer is more than 40 screen pixels from where
        /// the press began.
        /// </summary>
        public static bool Moved
        {
            get
            {
                //增加点击的偏移路程，适应手指精度有偏移的情况
                return mCurTouch.MovedPos.sqrMagnitude > 1600f;
            }
        }

        /// <summary>
        /// Mouse: the frame the left button is released. Touch: the tracked finger is Ended or
        /// Canceled.
        /// </summary>
        public static bool TouchEnd
        {
            get
            {
                if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    return Input.GetMouseButtonUp(0);
                }

                if (Input.touchCount > 0)
                {
                    for (int i = 0; i < Input.touches.Length; i++)
                    {
                        Touch t = Input.touches[i];
                        if (t.fingerId == _startFingerId)
                        {
                            return t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
                        }
                    }
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// On touch builds this returns the tracked finger's position and falls back to
        /// Input.mousePosition when that finger is not among the current touches.
        /// </summary>
        public static Vector3 TouchedPos
        {
            get
            {
                // for the use the mouse on editors
                if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    return Input.mousePosition;
                }

                for (int i = 0; i < Input.touches.Length; i++)
                {
                    Touch t = Input.touches[i];
                    if ( t.fingerId == _startFingerId)
                    {
                        return t.position;
                    }
                }
                return (Input.mousePosition);
            }
        }

        /// <summary>
        /// Returns a ground point for a two-finger press. Mouse: right-button-down frame, hitting
        /// the ground under the cursor. Touch: exactly two touches, both hitting the ground within
        /// 25 units of each other, returning their midpoint. Touch phases are not checked, so on
        /// touch builds it returns true on each call while the condition holds.
        /// </summary>
        public static bool CheckTwoFingerTouchDown(out Vector3 center)
        {
            center = Vector3.zero;

            if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                if (Input.GetMouseButtonDown(1))
                {
                    Ray ray = GameManager.BattleMgr.CameraController.MyCamera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hitInfo;
                    if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 1 << GameDef.GroundLayer, QueryTriggerInteraction.Collide))
                    {
                        center = hitInfo.point;
                        return true;
                    }
                }
                return false;
            }

            // One, three or more touches all return false.
            if (Input.touchCount != 2)
            {
                return false;
            }

            Ray ray1 = GameManager.BattleMgr.CameraController.MyCamera.ScreenPointToRay(Input.touches[0].position);
            Vector3 pos1 = Vector3.zero;
            RaycastHit hitInfo1;
            if (Physics.Raycast(ray1, out hitInfo1, Mathf.Infinity, 1 << GameDef.GroundLayer, QueryTriggerInteraction.Collide))
            {
                pos1 = hitInfo1.point;
            }
            else
            {
                return false;
            }
            Ray ray2 = GameManager.BattleMgr.CameraController.MyCamera.ScreenPointToRay(Input.touches[1].position);
            Vector3 pos2 = Vector3.zero;
            RaycastHit hitInfo2;
            if (Physics.Raycast(ray2, out hitInfo2, Mathf.Infinity, 1 << GameDef.GroundLayer, QueryTriggerInteraction.Collide))
            {
                pos2 = hitInfo2.point;
            }
            else
            {
                return false;
            }

            // 625 is 25 squared. Example: hits at (0,0,0) and (20,0,10) are 500 apart when
            // squared, so the result is center (10,0,5).
            if ((pos1 - pos2).sqrMagnitude > 625f)
            {
                return false;
            }

            center = (pos1 + pos2) / 2f;
            return true;
        }

        /// <summary>
        /// Branches are exclusive and checked in the order press, hold, release, so a press and
        /// release reported on the same frame register only as Began.
        /// </summary>
        public static void UpdateState()
        {
            if (BattleInputManager.TouchDown)
            {
                mCurTouch.TouchPhase = ETouchPhase.Began;
                mBeginPos = BattleInputManager.TouchedPos;
                mLastPos = BattleInputManager.TouchedPos;
                mCurTouch.MovedPos = Vector3.zero;
                mLastTime = Time.time;
                mPressStartTime = Time.time;
                // Time since the previous press, which callers can compare to spot a double tap;
                // mCurDeltaTime repeats this value on every Touching frame of the same gesture.
                mCurTouch.DeltaClickTime = Time.time - mLastClickedTime;
                mCurDeltaTime = mCurTouch.DeltaClickTime;
                mLastClickedTime = Time.time;

                mCurTouch.StartScreenPos = mCurTouch.CurScreenPos = TouchedPos;
                // Screen position scaled to 0..1 on each axis; for example (960,540) on a
                // 1920×1080 screen gives (0.5,0.5,0).
                mCurTouch.StartScreenP = mCurTouch.CurrentScreenP = 
                    new Vector3(TouchedPos.x / Screen.width, TouchedPos.y /Screen.height, 0f);
                mCurTouch.LastScreenP = mCurTouch.CurrentScreenP;
                mCurTouch.ScreenMoveSpeed = 0f;

                mCurTouch.StartGroundTouchPos = mCurTouch.CurGroundTouchedPos = GameTool.GetCurrentGroundHitPos();
                mLastGroundPos = mCurTouch.StartGroundTouchPos;
                mCurTouch.StartTouchType = 0;
                // Taken before picking runs, so this is the object picked during the previous
                // gesture, not the current one.
                mCurTouch.LastClickedObj = mLastClickedObj;
                // Small unit colliders win. Only when none is hit are the larger colliders tried,
                // and StartTouchType becomes -1 to record that the small pick failed at the press.
                if (!UpdateTouchSmall())
                {
                    UpdateTouchBig();
                    mCurTouch.StartTouchType = -1;
                }

                mCurTouch.Slashed = false;

            }
            else if (BattleInputManager.Touching)
            {
                Vector3 curGroundPos = GameTool.GetCurrentGroundHitPos();

                mCurTouch.DeltaClickTime = mCurDeltaTime;
                mCurTouch.TouchPhase = ETouchPhase.Touching;
                mCurTouch.MovedPos = BattleInputManager.TouchedPos - mBeginPos;
                mCurTouch.DeltaPos = BattleInputManager.TouchedPos - mLastPos;
                mLastPos = BattleInputManager.TouchedPos;
                mCurTouch.DeltaTime = Time.time - mLastTime;
                mLastTime = Time.time;
                mCurTouch.CurrentScreenP = new Vector3(TouchedPos.x / Screen.width, TouchedPos.y / Screen.height, 0f);
                Vector3 screenVel = mCurTouch.CurrentScreenP - mCurTouch.LastScreenP;
                // Distance in normalised screen units moved since the last call, so it depends on
                // frame rate rather than being per second.
                mCurTouch.ScreenMoveSpeed = screenVel.magnitude;
                mCurTouch.LastScreenP = mCurTouch.CurrentScreenP;

                // PressedTime and CurScreenPos change only on Touching frames, so at Ended they
                // still hold the last held frame's values.
                mCurTouch.PressedTime = Time.time - mPressStartTime;
                mCurTouch.CurScreenPos = TouchedPos;
                mCurTouch.CurGroundTouchedPos = curGroundPos;
                mCurTouch.DeltaGroundPos = curGroundPos - mLastGroundPos;
                mCurTouch.MovedGroundPos = curGroundPos - mCurTouch.StartGroundTouchPos;
                mLastGroundPos = curGroundPos;
                if (!UpdateTouchSmall())
                {
                    UpdateTouchBig();
                }

            }
            else if (BattleInputManager.TouchEnd)
            {
                mCurTouch.TouchPhase = ETouchPhase.Ended;
                // Time since the previous release, measured the same way DeltaClickTime measures
                // presses.
                mCurTouch.DeltaUpTime = Time.time - mlastUpTime;
                mlastUpTime = Time.time;

                // The ground point at release; UpdateSlash pairs it with StartGroundTouchPos to
                // measure the swipe.
                mCurTouch.EndGroundTouchPos = GameTool.GetCurrentGroundHitPos();

            }
            else
            {
                mCurTouch.TouchPhase = ETouchPhase.None;
            }


            // check slash for better ux
            UpdateSlash();
        }

        /// <summary>
        /// Began clears the swept list. Touching adds each live Party2 unit under the pointer, once
        /// per unit thanks to the Contains check. Ended checks the swipe speed, shows the slash
        /// effect and picks a target from the swept units.
        /// </summary>
        public static void UpdateSlash()
        {
            if ( mCurTouch.TouchPhase == ETouchPhase.Began)
            {
                mCurTouch.SlashedParty2Units.Clear();
                mCurTouch.SlashedParty2Unit = null;
            } else if ( mCurTouch.TouchPhase == ETouchPhase.Touching)
            {
                // start slash unit
                UnitController curUnit = mCurTouch.TouchedUnit;
                if ( curUnit != null && mCurTouch.TouchType == ETouchType.Party2 && 
                    !curUnit.IsDead && !mCurTouch.SlashedParty2Units.Contains(curUnit))
               {
                    mCurTouch.SlashedParty2Units.Add(curUnit);
               }
            } else if ( mCurTouch.TouchPhase == ETouchPhase.Ended)
            {
                // slash ui
                Vector3 dir = mCurTouch.StartGroundTouchPos - mCurTouch.EndGroundTouchPos;
                // Straight-line ground distance over the last held duration. Example: 30 units in
                // 0.15 s give 200, above the default 150, so it counts as a slash.
                float vel = dir.magnitude / mCurTouch.PressedTime;
                if ( vel > SLASH_VEL)
                {
                    // slash here
                    BattleUIManager.Instance.UISlash.Activate(mCurTouch.StartScreenPos, mCurTouch.CurScreenPos);
                    mCurTouch.Slashed = true;
                    // The nearest unit to the swipe's midpoint is chosen from the units swept
                    // during this gesture; a null result leaves no slashed target.
                    UnitController c = GameTool.FindNearestUnitNear((mCurTouch.StartGroundTouchPos + mCurTouch.EndGroundTouchPos) / 2f, mCurTouch.SlashedParty2Units);
                    if ( c != null)
                    {
                        mCurTouch.SlashedParty2Unit = c;
                    }
                    else
                    {
                        mCurTouch.SlashedParty2Unit = null;
                    }

                }
            }
        }

        /// <summary>
        /// Casts through every collider on the larger unit layer. The UnitVisual sits on each
        /// collider's parent. The hit whose CenterSlot projects closest on screen to the pointer
        /// wins. It returns true only for a unit hit; a ground hit still fills TouchedObject and
        /// TouchType but returns false.
        /// </summary>
        public static bool UpdateTouchBig()
        {
            mCurTouch.TouchedObject = null;
            mCurTouch.TouchedUnit = null;
            mCurTouch.TouchedVisual = null;
            mCurTouch.IsBigTouched = false;

            RaycastHit[] rays;
            RaycastHit ray;

            // add some center check
            Ray r = GameManager.BattleMgr.CameraController.MyCamera.ScreenPointToRay(BattleInputManager.TouchedPos);
            rays = Physics.RaycastAll(r, Mathf.Infinity, 1 << GameDef.UnitLayerLayer2, QueryTriggerInteraction.Collide);
            if (rays != null && rays.Length > 0)
            {
                float minDist = Mathf.Infinity;
                for (int i = 0; i < rays.Length; i++)
                {
                    ray = rays[i];
                    UnitVisual visual = ray.collider.transform.parent.gameObject.GetComponent<UnitVisual>();
                    Vector3 screenPos = GameManager.BattleMgr.CameraController.MyCamera.WorldToScreenPoint(visual.CenterSlot.position);
                    float dist = (screenPos - BattleInputManager.TouchedPos).sqrMagnitude;
                    if (dist < minDist)
                    {
                        minDist = dist;
                        mCurTouch.TouchedObject = ray.collider.transform.parent.gameObject;
                        mCurTouch.TouchedVisual = mCurTouch.TouchedObject.GetComponent<UnitVisual>();
                        mCurTouch.TouchedUnit = mCurTouch.TouchedVisual.Controller;
                        mCurTouch.TouchedPos = mCurTouch.TouchedObject.transform.position;
                        mLastClickedObj = ray.collider.transform.parent.gameObject;
                    }
                }
                mCurTouch.IsBigTouched = true;
                // Party1 becomes Player or Party1, and Party2 becomes Party2; dead units become
                // Dead either way. Any other tag leaves TouchType as it was on the previous pick.
                if (mCurTouch.TouchedObject.tag == GameDef.Party1Tag)
                {
                    mCurTouch.TouchType = mCurTouch.TouchedUnit == GameManager.BattleMgr.Player ? ETouchType.Player : ETouchType.Party1;
                    if (mCurTouch.TouchedUnit.IsDead)
                    {
                        mCurTouch.TouchType = ETouchType.Dead;
                    }
                }
                else if (mCurTouch.TouchedObject.tag == GameDef.Party2Tag)
                {
                    mCurTouch.TouchType = ETouchType.Party2;
                    if (mCurTouch.TouchedUnit.IsDead)
                    {
                        mCurTouch.TouchType = ETouchType.Dead;
                    }
                }

                return true;
            }

          // With no unit hit, the ground under the pointer is recorded instead; a ground miss
          // leaves TouchedObject null with no log, unlike UpdateTouchSmall.
          if (Physics.Raycast(r, out ray, Mathf.Infinity, 1 << GameDef.GroundLayer, QueryTriggerInteraction.Collide))
            {
                mCurTouch.TouchedObject = ray.collider.gameObject;
                mCurTouch.TouchType = ETouchType.Ground;
                mCurTouch.TouchedPos = ray.point;
                mLastClickedObj = ray.collider.gameObject;
            }

            return false;

        }

        /// <summary>
        /// Same picking as UpdateTouchBig but on the main unit layer, where the UnitVisual sits on
        /// the hit collider's own object; sets IsSmallTouched instead of IsBigTouched.
        /// </summary>
        public static bool UpdateTouchSmall()
        {
            mCurTouch.TouchedObject = null;
            mCurTouch.TouchedUnit = null;
            mCurTouch.TouchedVisual = null;
            mCurTouch.IsSmallTouched = false;

            RaycastHit[] rays;
            RaycastHit ray;

            // add some center check
            Ray r = GameManager.BattleMgr.CameraController.MyCamera.ScreenPointToRay(BattleInputManager.TouchedPos);
            rays = Physics.RaycastAll(r, Mathf.Infinity, 1 << GameDef.UnitLayer, QueryTriggerInteraction.Collide);
            if (rays != null && rays.Length > 0)
            {
                float minDist = Mathf.Infinity;
                for (int i = 0; i < rays.Length; i++)
                {
                    ray = rays[i];
                    UnitVisual visual = ray.collider.transform.gameObject.GetComponent<UnitVisual>();
                    Vector3 screenPos = GameManager.BattleMgr.CameraController.MyCamera.WorldToScreenPoint(visual.CenterSlot.position);
                    float dist = (screenPos - BattleInputManager.TouchedPos).sqrMagnitude;
                    if (dist < minDist)
                    {
                        minDist = dist;
                        mCurTouch.TouchedObject = ray.collider.transform.gameObject;
                        mCurTouch.TouchedVisual = mCurTouch.TouchedObject.GetComponent<UnitVisual>();
                        mCurTouch.TouchedUnit = mCurTouch.TouchedVisual.Controller;
                        mCurTouch.TouchedPos = mCurTouch.TouchedObject.transform.position;
                        mLastClickedObj = ray.collider.transform.gameObject;
                    }
                }
                mCurTouch.IsSmallTouched = true;
                if (mCurTouch.TouchedObject.tag == GameDef.Party1Tag)
                {
                    mCurTouch.TouchType = mCurTouch.TouchedUnit == GameManager.BattleMgr.Player ? ETouchType.Player : ETouchType.Party1;
                    if (mCurTouch.TouchedUnit.IsDead)
                    {
                        mCurTouch.TouchType = ETouchType.Dead;
                    }
                }
                else if (mCurTouch.TouchedObject.tag == GameDef.Party2Tag)
                {
                    mCurTouch.TouchType = ETouchType.Party2;
                    if (mCurTouch.TouchedUnit.IsDead)
                    {
                        mCurTouch.TouchType = ETouchType.Dead;
                    }
                }

                return true;
            }

            if (Physics.Raycast(r, out ray, Mathf.Infinity, 1 << GameDef.GroundLayer, QueryTriggerInteraction.Collide))
            {
                mCurTouch.TouchedObject = ray.collider.gameObject;
                mCurTouch.TouchType = ETouchType.Ground;
                mCurTouch.TouchedPos = ray.point;
                mLastClickedObj = ray.collider.gameObject;
            }
            else
            {
                // TouchedObject stays null here, and TouchType keeps its value from the previous
                // pick.
                Debug.LogWarning("something wrong with input, please make sure ground is big enough!");
            }
            return false;
        }

        /// <summary>
        /// Returns the shared instance, not a snapshot, so its fields change on the next
        /// UpdateState call.
        /// </summary>
        public static GameTouch CurTouch()
        {
            return mCurTouch;
        }
    }
}
