// Stand-in for UnityEngine.GUI, GUIStyle, GUIStyleState, GUIContent, TextAnchor, FontStyle and Gizmos (Unity
// engine): immediate-mode GUI and gizmo calls are recorded (GUI.Labels, Gizmos.Lines), never drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal = 0, Bold, Italic, BoldAndItalic }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUIContent
    {
        public string text;
        public string tooltip;

        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public static class GUI
    {
        // The labels drawn since the last Clear (OnGUI is the caller's business).
        public static readonly List<KeyValuePair<Rect, string>> Labels = new List<KeyValuePair<Rect, string>>();

        public static void Label(Rect position, string text) { Labels.Add(new KeyValuePair<Rect, string>(position, text)); }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }
    }

    public static class Gizmos
    {
        public static readonly List<KeyValuePair<Vector3, Vector3>> Lines = new List<KeyValuePair<Vector3, Vector3>>();

        public static void DrawLine(Vector3 from, Vector3 to) { Lines.Add(new KeyValuePair<Vector3, Vector3>(from, to)); }
    }
}
