// Stand-in for UnityEngine.RenderSettings, QualitySettings and Light (Unity engine): values kept for the callers
// to read back; nothing is lit or drawn.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Material skybox;
    }

    public static class QualitySettings
    {
        static int s_Level = 1;

        public static string[] names { get { return new[] { "Fastest", "Good" }; } }

        public static int GetQualityLevel() { return s_Level; }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            s_Level = Mathf.Clamp(index, 0, names.Length - 1);
        }
    }

    public sealed class Light : Behaviour
    {
        public float intensity = 1f;
        public float range = 10f;
    }
}
