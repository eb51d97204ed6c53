// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode (Unity engine). The host and the tests feed input for
// the coming frame; it takes effect when that frame starts (Engine.BeforeFrame):
//   Input.TouchBegin/TouchMove/TouchEnd(fingerId, position) - one finger at a time (on later frames Began/Moved
//                                                             become Stationary and Ended goes away by itself);
//   Input.PressKey(KeyCode) - down on the next frame, up on the one after;  Input.Clear() - nothing pressed, no touches.
// GetMouseButtonDown/Up and GetKeyDown are true for exactly the one frame where the state changed. The first touch
// drives mousePosition and mouse button 0 (as Unity does on a phone); no other mouse button is ever down.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    /// <summary>
    /// Only None and the letters; Unity's KeyCode also has digits, arrows, mouse buttons and more.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    /// <summary>
    /// Only fingerId, phase and position; Unity's Touch also has deltaPosition, deltaTime, tapCount
    /// and pressure.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly List<Touch> s_Touches = new List<Touch>();
        static readonly Dictionary<int, Touch> s_FingerEvents = new Dictionary<int, Touch>();
        static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_KeysPrev = new HashSet<KeyCode>(), s_KeysNext = new HashSet<KeyCode>();
        static bool s_Mouse, s_MousePrev;
        static Vector3 s_MousePos;

        public static Touch[] touches { get { return s_Touches.ToArray(); } }
        public static int touchCount { get { return s_Touches.Count; } }

        public static Vector3 mousePosition { get { return s_MousePos; } }
        public static bool GetMouseButton(int button) { return button == 0 && s_Mouse; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Mouse && !s_MousePrev; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !s_Mouse && s_MousePrev; }

        /// <summary>
        /// Unlike Unity, there is no GetKey or GetKeyUp.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key) && !s_KeysPrev.Contains(key); }

        // --- feeding (host and tests) ---

        public static void TouchBegin(int fingerId, Vector2 position) { Finger(fingerId, TouchPhase.Began, position); }
        public static void TouchMove(int fingerId, Vector2 position) { Finger(fingerId, TouchPhase.Moved, position); }
        public static void TouchEnd(int fingerId, Vector2 position) { Finger(fingerId, TouchPhase.Ended, position); }

        static void Finger(int id, TouchPhase phase, Vector2 pos) { s_FingerEvents[id] = new Touch { fingerId = id, phase = phase, position = pos }; }

        public static void PressKey(KeyCode key) { s_KeysNext.Add(key); }

        public static void Clear()
        {
            s_Touches.Clear(); s_FingerEvents.Clear();
            s_Keys.Clear(); s_KeysPrev.Clear(); s_KeysNext.Clear();
            s_Mouse = s_MousePrev = false;
            s_MousePos = Vector3.zero;
        }

        internal static void NextFrame()
        {
            // last frame's touches carried on, then this frame's finger events
            for (int i = s_Touches.Count - 1; i >= 0; i--)
            {
                Touch t = s_Touches[i];
                if (t.phase == TouchPhase.Ended) { s_Touches.RemoveAt(i); continue; }
                t.phase = TouchPhase.Stationary; s_Touches[i] = t;
            }
            foreach (Touch e in s_FingerEvents.Values)
            {
                int i = s_Touches.FindIndex(t => t.fingerId == e.fingerId);
                if (i >= 0) s_Touches[i] = e; else s_Touches.Add(e);
            }
            s_FingerEvents.Clear();
            // button 0 is down while the first finger is; the mouse stays where that finger last was
            s_MousePrev = s_Mouse;
            s_Mouse = s_Touches.Count > 0 && s_Touches[0].phase != TouchPhase.Ended;
            if (s_Touches.Count > 0) s_MousePos = s_Touches[0].position;
            s_KeysPrev.Clear(); s_KeysPrev.UnionWith(s_Keys);
            s_Keys.Clear(); s_Keys.UnionWith(s_KeysNext); s_KeysNext.Clear();
        }
    }
}
