// Stand-in for UnityEngine.Application, Screen, PlayerPrefs, RuntimePlatform, SystemLanguage
// (Unity engine): an Android phone's fixed facts, the save folder (Engine.SaveDir), the data folder (the folder the
// environment variable GAME_DATA_DIR names, else the save folder), the log event.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage { Chinese = 6, English = 10, Japanese = 22, ChineseSimplified = 40, ChineseTraditional = 41 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        /// <summary>
        /// Unity reports the platform and language the player runs on; here both are constants, so
        /// branches on them only take the Android and English paths.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static string dataPath { get { return System.Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Engine.SaveDir; } }
        public static string persistentDataPath { get { return Engine.SaveDir; } }
        public static int targetFrameRate { get; set; }
        public static readonly List<string> OpenedURLs = new List<string>();    // recorded: no browser opens
        public static void OpenURL(string url) { OpenedURLs.Add(url); }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity gives the current screen or window size; here it is always 1280 by 720.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    // kept in memory, written to <save folder>/playerprefs.json on every Set
    public static class PlayerPrefs
    {
        static Dictionary<string, int> s_Values;
        static string File_ { get { return Path.Combine(Engine.SaveDir, "playerprefs.json"); } }
        static Dictionary<string, int> Values
        {
            get
            {
                if (s_Values == null)
                    s_Values = File.Exists(File_) ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(File_)) : new Dictionary<string, int>();
                return s_Values;
            }
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            File.WriteAllText(File_, JsonConvert.SerializeObject(Values));
        }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out int v) ? v : defaultValue; }
        internal static void Unload() { s_Values = null; }
    }
}
