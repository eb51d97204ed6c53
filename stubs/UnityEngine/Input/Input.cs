// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode (Unity engine). The host and the tests feed input for
// the coming frame; it takes effect when that frame starts (Engine.BeforeFrame):
//   Input.SetTouches(params Touch[])  - the exact touches of the next frame (then Began/Moved become Stationary and
//                                       Ended/Canceled go away by themselves on later frames);
//   Input.TouchBegin/TouchMove/TouchEnd(fingerId, position) - one finger at a time (phase and deltaPosition computed);
//   Input.SetMouse(Vector3 position, bool leftDown)  and  Input.SetMouseButton(button, down)  - held state;
//   Input.PressKey(KeyCode) - down on the next frame, up on the one after;  Input.SetKey(KeyCode, down) - held state;
//   Input.Clear() - nothing pressed, no touches.
// GetMouseButtonDown/Up and GetKeyDown/Up are true for exactly the one frame where the state changed. While there are
// touches, the first one also drives mousePosition and mouse button 0 (as Unity does on a phone).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode
    {
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static readonly List<Touch> s_Touches = new List<Touch>();
        static List<Touch> s_PendingTouches;
        static readonly Dictionary<int, Touch> s_FingerEvents = new Dictionary<int, Touch>();
        static readonly bool[] s_Mouse = new bool[3], s_MousePrev = new bool[3], s_MouseNext = new bool[3];
        static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_KeysPrev = new HashSet<KeyCode>(),
            s_KeysNext = new HashSet<KeyCode>(), s_KeysRelease = new HashSet<KeyCode>();
        static Vector3 s_MousePos, s_MousePosNext;

        public static bool multiTouchEnabled = true;

        public static Touch[] touches { get { return s_Touches.ToArray(); } }
        public static int touchCount { get { return s_Touches.Count; } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }

        public static Vector3 mousePosition { get { return s_MousePos; } }
        public static bool GetMouseButton(int button) { return s_Mouse[button]; }
        public static bool GetMouseButtonDown(int button) { return s_Mouse[button] && !s_MousePrev[button]; }
        public static bool GetMouseButtonUp(int button) { return !s_Mouse[button] && s_MousePrev[button]; }

        public static bool GetKey(KeyCode key) { return s_Keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key) && !s_KeysPrev.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !s_Keys.Contains(key) && s_KeysPrev.Contains(key); }
        public static bool anyKey { get { return s_Keys.Count > 0 || s_Mouse[0] || s_Mouse[1] || s_Mouse[2]; } }

        // --- feeding (host and tests) ---

        public static void SetTouches(params Touch[] touches) { s_PendingTouches = new List<Touch>(touches); s_FingerEvents.Clear(); }

        public static void TouchBegin(int fingerId, Vector2 position) { Finger(fingerId, TouchPhase.Began, position); }
        public static void TouchMove(int fingerId, Vector2 position) { Finger(fingerId, TouchPhase.Moved, position); }
        public static void TouchEnd(int fingerId, Vector2 position) { Finger(fingerId, TouchPhase.Ended, position); }

        static void Finger(int id, TouchPhase phase, Vector2 pos)
        {
            Vector2 last = pos;
            foreach (Touch t in s_Touches) if (t.fingerId == id) last = t.position;
            s_FingerEvents[id] = new Touch { fingerId = id, phase = phase, position = pos, deltaPosition = phase == TouchPhase.Began ? Vector2.zero : pos - last, tapCount = 1 };
        }

        public static void SetMouse(Vector3 position, bool leftDown) { s_MousePosNext = position; s_MouseNext[0] = leftDown; }
        public static void SetMouseButton(int button, bool down) { s_MouseNext[button] = down; }

        public static void PressKey(KeyCode key) { s_KeysNext.Add(key); s_KeysRelease.Add(key); }
        public static void SetKey(KeyCode key, bool down) { if (down) s_KeysNext.Add(key); else s_KeysNext.Remove(key); s_KeysRelease.Remove(key); }

        public static void Clear()
        {
            s_Touches.Clear(); s_PendingTouches = null; s_FingerEvents.Clear();
            for (int i = 0; i < 3; i++) s_Mouse[i] = s_MousePrev[i] = s_MouseNext[i] = false;
            s_Keys.Clear(); s_KeysPrev.Clear(); s_KeysNext.Clear(); s_KeysRelease.Clear();
            s_MousePos = s_MousePosNext = Vector3.zero;
        }

        internal static void NextFrame()
        {
            // touches: either the exact set given, or last frame's carried on plus the per-finger events
            if (s_PendingTouches != null) { s_Touches.Clear(); s_Touches.AddRange(s_PendingTouches); s_PendingTouches = null; }
            else
            {
                for (int i = s_Touches.Count - 1; i >= 0; i--)
                {
                    Touch t = s_Touches[i];
                    if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) { s_Touches.RemoveAt(i); continue; }
                    t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; s_Touches[i] = t;
                }
                foreach (Touch e in s_FingerEvents.Values)
                {
                    int i = s_Touches.FindIndex(t => t.fingerId == e.fingerId);
                    if (i >= 0) s_Touches[i] = e; else s_Touches.Add(e);
                }
            }
            s_FingerEvents.Clear();
            // mouse and keys: held state with one-frame edges
            for (int i = 0; i < 3; i++) { s_MousePrev[i] = s_Mouse[i]; s_Mouse[i] = s_MouseNext[i]; }
            s_MousePos = s_MousePosNext;
            if (s_Touches.Count > 0)
            {
                // touches drive the mouse as on a phone: button 0 is down while the first finger is
                s_MousePos = s_MousePosNext = s_Touches[0].position;
                s_Mouse[0] = s_Touches[0].phase != TouchPhase.Ended && s_Touches[0].phase != TouchPhase.Canceled;
            }
            s_KeysPrev.Clear(); s_KeysPrev.UnionWith(s_Keys);
            s_Keys.Clear(); s_Keys.UnionWith(s_KeysNext);
            s_KeysNext.ExceptWith(s_KeysRelease); s_KeysRelease.Clear();
        }
    }
}
