// Stand-in for UnityEngine.GUI, GUIStyle, GUIStyleState, GUIContent, TextAnchor and Gizmos (Unity engine):
// immediate-mode GUI and gizmo calls draw nothing.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0 }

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

    // Nothing reads a content back.
    public class GUIContent
    {
        public GUIContent(string text) { }
        public GUIContent(string text, string tooltip) { }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
