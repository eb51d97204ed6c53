// Stand-in for UnityEngine.Application, Screen, PlayerPrefs, RuntimePlatform, SystemLanguage, SleepTimeout
// (Unity engine): settable platform facts, the save folder (Engine.SaveDir), recorded OpenURL/Quit, log event.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
        Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
        Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40,
        ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor { get; set; }
        public static bool isPlaying { get { return true; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string dataPath { get { return Engine.SaveDir; } }
        public static string persistentDataPath { get { return Engine.SaveDir; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string version { get; set; } = "1.0";
        public static void OpenURL(string url) { Engine.OpenedURLs.Add(url); }
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 160f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    // kept in memory, written to <save folder>/playerprefs.json on Save (and on every Set)
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;
        static string File_ { get { return Path.Combine(Engine.SaveDir, "playerprefs.json"); } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                try { s_Values = File.Exists(File_) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(File_)) : null; }
                catch (Exception) { s_Values = null; }
                return s_Values ?? (s_Values = new Dictionary<string, string>());
            }
        }
        static void Set(string key, string value) { Values[key] = value; Save(); }
        static string Get(string key) { return Values.TryGetValue(key, out string v) ? v : null; }

        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key) ?? defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            try { File.WriteAllText(File_, JsonConvert.SerializeObject(Values)); } catch (Exception) { }
        }
        internal static void Unload() { s_Values = null; }
    }
}
