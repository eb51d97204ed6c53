/*
 * Keeps a battle camera rig following the current player on the ground plane. This transform is
 * the ground focus point, and CameraParent sits at a local offset above and behind it, turned to
 * look at it each frame. ActivateForBattle or ActivateImmediately places the rig, measures how
 * much ground the view covers with CalculateFieldSize and clears Stopped. After that, Update first
 * runs an optional one-second pull-in from the START offset to the DISTANCE offset. It then eases
 * the focus toward the player, shifted toward the other active units by a clamped amount. MoveTo
 * sets Stopped, which suspends following while a tween moves the focus instead.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using System;

namespace Game
{
    public class BattleCamera : MonoBehaviour
    {
        public Camera MyCamera;
        /// <summary>
        /// Positioned in local space relative to this transform and pointed at it, so this
        /// transform marks the point on the ground the view centres on.
        /// </summary>
        public Transform CameraParent;

        /// <summary>
        /// Fractions of the half field width (OffsetW) and of the forward and backward ground
        /// extents (OffsetTop, OffsetDown) that cap how far the focus may shift away from the
        /// player; both Activate methods overwrite these with 0.03 and 0.034.
        /// </summary>
        [UnityEngine.Range(0f, 1f)]
        public float OffsetW = 0.5f;
        [UnityEngine.Range(0f, 1f)]
        public float OffsetTop = 0.5f;
        [UnityEngine.Range(0f, 1f)]
        public float OffsetDown = 0.5f;

        /// <summary>
        /// Target for the focus point; Update eases transform.position toward it.
        /// </summary>
        protected Vector3 mGoalPos = Vector3.zero;
        /// <summary>
        /// Ground extents set by CalculateFieldSize: full visible width, and the distance from the
        /// focus to the top and to the bottom edge of the view.
        /// </summary>
        protected float mFieldWidth = 0f, mFieldHeightUp = 0f, mFieldHeightDown = 0f;
        /// <summary>
        /// Final local offset of CameraParent (height, pull-back); Update re-applies it on every
        /// follow frame, so changing these values takes effect at once.
        /// </summary>
        public float DISTANCE_Y = 28f;
        public float DISTANCE_Z = 20f;

        /// <summary>
        /// Local offset of CameraParent at the start of the fade-in, higher and further back than
        /// the DISTANCE pair.
        /// </summary>
        protected float START_Y = 80f;
        protected float START_Z = 40f;

        public GlitchImageEffect GlitchImg;
        public Camera EnvCamera;
        public Camera EnvTransCamera;
        public Animator EnvBackground;

        /// <summary>
        /// While true, Update only lerps CameraParent in over one second, timed by _elapsedTime.
        /// </summary>
        public bool IsFadeIn = false;
        protected float _elapsedTime = 0f;

        public UnitController Player
        {
            get { return GameManager.BattleMgr.Player; }
        }
        /// <summary>
        /// Player being framed; when GameManager.BattleMgr.Player changes, Update keeps framing the
        /// old one until _checkTime passes one second.
        /// </summary>
        protected UnitController _curPlayer;
        protected float _checkTime = 0f;
        protected bool _slowTriggered = false;

        /// <summary>
        /// With flag true, the environment layers move from MyCamera to the two environment
        /// cameras. With flag false, they are handed back and those cameras are hidden. useBkg only
        /// toggles the background animator and plays its "WinTrans" state.
        /// </summary>
        public void ActivateTransition(bool flag, bool useBkg = false)
        {
            EnvBackground.gameObject.SetActive(useBkg);
            if (useBkg)
            {
                EnvBackground.Play("WinTrans");
            }
            if ( flag)
            {
                MyCamera.cullingMask &= ~(1 << GameDef.EnvLayer);
                MyCamera.cullingMask &= ~(1 << GameDef.EnvTransLayer);
                // MyCamera now clears only depth, so colour already drawn in the frame is not
                // wiped before MyCamera renders.
                MyCamera.clearFlags = CameraClearFlags.Depth;
                EnvCamera.gameObject.SetActive(true);
                EnvTransCamera.gameObject.SetActive(true);
                EnvCamera.cullingMask = 1 << GameDef.EnvLayer;
                EnvTransCamera.cullingMask = 1 << GameDef.EnvTransLayer;
            }
            else
            {
                MyCamera.cullingMask |= (1 << GameDef.EnvLayer);
                MyCamera.cullingMask |= (1 << GameDef.EnvTransLayer);

                EnvCamera.gameObject.SetActive(false);
                EnvTransCamera.gameObject.SetActive(false);
                MyCamera.clearFlags = CameraClearFlags.Skybox;
                // Leaving transition mode also turns off the broken-glass filter on MyCamera.
                MyCamera.gameObject.GetComponent<CameraFilterPack_TV_BrokenGlass>().enabled = false;
            }
        }

	    /// <summary>
	    /// Casts rays from the bottom-left and top-right viewport corners onto the ground layer and
	    /// measures their hit points against the focus along z. Width comes from the camera's
	    /// field-of-view angle and the focus-to-CameraParent distance. The results depend on where
	    /// CameraParent is when this runs.
	    /// </summary>
	    private void CalculateFieldSize()
        {
            Ray lb = MyCamera.ViewportPointToRay(new Vector3(0f, 0f, 0f));
            Ray tr = MyCamera.ViewportPointToRay(new Vector3(1f, 1f, 0f));
            Vector3 lbPoint = Vector3.zero;
            Vector3 trPoint = Vector3.zero;
            RaycastHit hit;
            // On a miss the corner point stays at the world origin, so the matching height is
            // measured from there after the error is logged.
            if (Physics.Raycast(lb, out hit, float.PositiveInfinity, 1 << GameDef.GroundLayer))
            {
                lbPoint = hit.point;
            }
            else
            {
                Debug.LogError("can't get the correct camera field size, please check the camera and ground!");
            }
            if (Physics.Raycast(tr, out hit, float.PositiveInfinity, 1 << GameDef.GroundLayer))
            {
                trPoint = hit.point;
            }
            else
            {
                Debug.LogError("can't get the correct camera field size, please check the camera and ground!");
            }
		    mFieldHeightUp = Mathf.Abs(trPoint.z - transform.position.z);
		    mFieldHeightDown = Mathf.Abs(lbPoint.z - transform.position.z);
		    Vector3 offset = transform.position - CameraParent.transform.position;
		    float height = offset.magnitude;
		    // Example: DISTANCE 28 and 20 give a height of about 34.4; with a 60° field of view,
		    // tan(30°)≈0.577, so the width is 0.577 × 34.4 × 2 ≈ 39.7.
		    mFieldWidth = Mathf.Tan((MyCamera.fieldOfView / 2) * Mathf.PI / 180f) * height * 2;
	    }

        /// <summary>
        /// Centres the focus between the two team slot groups, or on the player in a tutorial, and
        /// starts the fade-in from the far START offset.
        /// </summary>
        public void ActivateForBattle(BattleManager bm)
        {
            _curPlayer = bm.Player;
            _checkTime = 0f;
            _slowTriggered = false;

            OffsetW = OffsetTop = 0.03f;
            OffsetDown = 0.034f;

            Vector3 center = (bm.Team1Slots.transform.position + bm.Team2Slots.transform.position) / 2f;
            if ( bm.InTutorial)
            {
                center = bm.Player.transform.position;
            }
            transform.position = center;

            IsFadeIn = true;
            _elapsedTime = 0f;
            // Start from the far offset; Update lerps from here toward the DISTANCE offset.
            CameraParent.localPosition = new Vector3(0f, START_Y, -START_Z);
            CameraParent.transform.LookAt(transform);
            
            mGoalPos = transform.position;

		    // Measured at the far start offset here; Update measures again once the fade-in ends.
		    CalculateFieldSize();
            ActivateTransition(false);
            // Update does nothing while Stopped is set, so following resumes only from this point.
            Stopped = false;
        }

        /// <summary>
        /// Like ActivateForBattle, but centres on the player and jumps straight to the final offset
        /// with no fade-in. It also resets DISTANCE_Y and DISTANCE_Z, overriding any inspector
        /// values.
        /// </summary>
        public void ActivateImmediately(BattleManager bm)
        {
            _curPlayer = bm.Player;
            _checkTime = 0f;
            _slowTriggered = false;

            OffsetW = OffsetTop = 0.03f;
            OffsetDown = 0.034f;
            DISTANCE_Y = 28f;
            DISTANCE_Z = 18f;

            Vector3 center = bm.Player.transform.position;
            transform.position = center;

            IsFadeIn = false;
            _elapsedTime = 0f;
            Vector3 startPos = new Vector3(0f, START_Y, -START_Z);
            Vector3 endPos = new Vector3(0f, DISTANCE_Y, -DISTANCE_Z);
            CameraParent.localPosition = endPos;
            CameraParent.transform.LookAt(transform);

            mGoalPos = transform.position;

            CalculateFieldSize();
            ActivateTransition(false);
            Stopped = false;
        }

        protected Vector3 mPlayersCenter = Vector3.zero;
        /// <summary>
        /// Averages VisualPos over units other than Player that are alive and not AI-paused.
        /// Example: two such units at (10,0,0) and (20,0,4) give (15,0,2). With none, it falls back
        /// to the player's position.
        /// </summary>
        private void CalculatePlayersCenter()
        {
            // calculate the center
            mPlayersCenter = Vector3.zero;
            int alive = 0;
            for (int i = 0; i < GameManager.BattleMgr.AllUnits.Count; i++)
            {
                UnitController c = GameManager.BattleMgr.AllUnits[i];
                if (c != Player && !c.IsDead && !c.Data.AIPaused)
                {
                    mPlayersCenter += c.VisualPos;
                    alive++;
                }
            }
            if (alive == 0)
            {
                mPlayersCenter = Player.transform.position;
            }
            else
            {
                mPlayersCenter /= alive;
            }
        }

        public bool Stopped = false;
        /// <summary>
        /// Setting Stopped makes Update skip all following while the tween moves the focus. Nothing
        /// here clears it; it stays set until one of the Activate methods or other code resets it.
        /// cb may be null.
        /// </summary>
        public void MoveTo(Vector3 pos, System.Action cb, float duration = 1f)
        {
            Stopped = true;
            transform.DOMove(pos, duration)
                .OnComplete(() =>
                {
                    if ( cb != null)
                    {
                        cb();
                    }
                });
        }

        /// <summary>
        /// Each frame runs either the fade-in, the one-second hold after a player change, or the
        /// follow step, in that order of priority.
        /// </summary>
        private void Update()
        {
            if ( Stopped || GameManager.BattleMgr == null || !GameManager.BattleMgr.BattleInited || Player == null)
            {
                return;
            }

            if (IsFadeIn)
            {
                _elapsedTime += Time.deltaTime;
                // Divided by a one-second duration. Vector3.Lerp clamps percent to 1, so
                // CameraParent rests at the end offset until percent passes 1 and the fade-in
                // ends.
                float percent = _elapsedTime / 1.0f;
                Vector3 startPos = new Vector3(0f, START_Y, -START_Z);
                Vector3 endPos = new Vector3(0f, DISTANCE_Y, -DISTANCE_Z);
                CameraParent.localPosition = Vector3.Lerp(startPos, endPos, percent);
                CameraParent.transform.LookAt(transform);
                if ( percent > 1f)
                {
                    IsFadeIn = false;
                    // The field size is measured again now that the camera is at its final
                    // distance.
                    CalculateFieldSize();
                }
                return;
            }


            // delay 1s for camera focus change
            if (_curPlayer != Player)
            {
                // The camera holds still until the change has lasted one second; then the new
                // player is adopted and the timer resets.
                _slowTriggered = true;
                _checkTime += Time.deltaTime;
                if (_checkTime < 1f)
                {
                    return;
                }

                _curPlayer = Player;
                _checkTime = 0f;
                _slowTriggered = false;

            }


            // player position
		    Vector3 offset = Player.Visual.transform.position - transform.position;
		    float offsetW = 0f;
		    float offsetZ = 0f;
		    float maxW = (mFieldWidth * 0.5f * OffsetW);
		    float maxOffsetH = (mFieldHeightUp * OffsetTop);
		    float minOffsetH = (mFieldHeightDown * OffsetDown);
		    if (offset.x > maxW) {
			    offsetW = offset.x - maxW;
		    } else if (offset.x < -maxW) {
			    offsetW = offset.x + maxW;
		    }
		    if (offset.z > maxOffsetH) {
			    offsetZ = offset.z - maxOffsetH;
		    } else if (offset.z < -minOffsetH) {
			    offsetZ = offset.z + minOffsetH;
			}

            CalculatePlayersCenter();
            mGoalPos = Player.Visual.transform.position;
            // Midpoint between the player and the other units' centre; the focus leans toward it,
            // within the clamps below.
            Vector3 averageCenter = (Player.Visual.transform.position + mPlayersCenter) / 2f ;
            // Zeroing y makes diff.y equal to minus the player's height, so the goal always lies
            // at y = 0 whatever the player's visual height.
            averageCenter.y = 0f;
            Vector3 diff = averageCenter - Player.Visual.transform.position;
            // Example: width 40 and OffsetW 0.03 give a maximum sideways lean of 40 × 0.5 × 0.03 =
            // 0.6.
            if (diff.x < -mFieldWidth * 0.5f * OffsetW) {
                diff.x = -mFieldWidth * 0.5f * OffsetW;
            } else  if (diff.x > mFieldWidth * 0.5f * OffsetW) {
                diff.x = mFieldWidth * 0.5f * OffsetW;
            }

            // Forward lean is capped by the top extent and backward lean by the bottom extent,
            // each scaled by its own fraction.
            if ( diff.z > mFieldHeightUp * OffsetTop)
            {
                diff.z = mFieldHeightUp * OffsetTop;
            } else if ( diff.z < -mFieldHeightDown * OffsetDown)
            {
                diff.z = -mFieldHeightDown * OffsetDown;
            }


            mGoalPos = Player.Visual.transform.position + diff;
            CameraParent.localPosition = new Vector3(0f, DISTANCE_Y, -DISTANCE_Z);
            CameraParent.transform.LookAt(transform);
            // t = deltaTime × 6, about 0.1 at 60 fps, so the focus eases toward the goal over
            // several frames instead of snapping.
            transform.position = Vector3.Slerp(transform.position, mGoalPos, Time.deltaTime * 6f);
        }

    }
}
