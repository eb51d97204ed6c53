/*
 * Keeps every localized string in one serialized dictionary whose keys are a text key, an
 * underscore and a language name, and serves lookups through a static instance set in Awake. Init
 * picks the active language once player data exists: a saved choice comes first, then the device
 * language, and TapTap builds are forced to Chinese. GetString needs Awake to have run, and
 * Language decides which key suffix it reads. The export methods are inspector buttons that dump
 * one language's texts to a file under the assets folder.
 */
using UnityEngine;
using System.Collections.Generic;
using AdvancedInspector;

namespace Game
{
    public class LOCTABLE : MonoBehaviour
    {

        [System.Serializable]
        public class LOCDictionary : UDictionary<string, string> { }

        /// <summary>
        /// Member names become the key suffix through string concatenation, so renaming one breaks
        /// every lookup for that language; None marks that no language was saved.
        /// </summary>
        public enum ELANGUAGE
        {
            None,
            English,
            Japanese,
            Chinese,
            ChineseTraditional,
        }
        /// <summary>
        /// Stays English until Init runs, so early lookups read the _English entries.
        /// </summary>
        public static ELANGUAGE Language = ELANGUAGE.English;
        protected static LOCTABLE _instance;


        public LOCDictionary Dic = new LOCDictionary();

        [AdvancedInspector.Inspect(Priority = 0)]
        public void ExportJanpanese()
        {
            string path = UnityEngine.Application.dataPath + "/LOCString.txt";
            string str = string.Empty;
            // Values are joined with no separator into a single line, and all three exports
            // overwrite the same file.
            foreach (var item in Dic)
            {
                if (item.Key.Contains("_Japanese"))
                {
                    str += item.Value;
                }
            }
            List<string> lines = new List<string>();
            lines.Add(str);
            System.IO.File.WriteAllLines(path, lines.ToArray());
        }

        [AdvancedInspector.Inspect(Priority = 0)]
        public void ExportCN()
        {
            string path = UnityEngine.Application.dataPath + "/LOCString.txt";
            string str = string.Empty;
            foreach (var item in Dic)
            {
                // EndsWith is used rather than Contains, so keys ending in _ChineseTraditional are
                // left out.
                if (item.Key.EndsWith("_Chinese"))
                {
                    str += item.Value;
                }
            }
            List<string> lines = new List<string>();
            lines.Add(str);
            System.IO.File.WriteAllLines(path, lines.ToArray());
        }

        [AdvancedInspector.Inspect(Priority = 0)]
        public void ExportCN_Traditional()
        {
            string path = UnityEngine.Application.dataPath + "/LOCString.txt";
            string str = string.Empty;
            foreach (var item in Dic)
            {
                if (item.Key.Contains("_ChineseTraditional"))
                {
                    str += item.Value;
                }
            }
            List<string> lines = new List<string>();
            lines.Add(str);
            System.IO.File.WriteAllLines(path, lines.ToArray());
        }


        public static LOCTABLE Instance { get { return _instance; } }

        void Awake()
        {
            _instance = this;
        }

        public void Init()
        {
            if (GameManager.Instance.PlayerData.Language == ELANGUAGE.None)
            {
                if (Application.systemLanguage == SystemLanguage.Japanese)
                {
                    Language = ELANGUAGE.Japanese;
                }
                else if (Application.systemLanguage == SystemLanguage.ChineseTraditional)
                {
                    Language = ELANGUAGE.ChineseTraditional;
                }
                else if (Application.systemLanguage == SystemLanguage.Chinese)
                {
                    Language = ELANGUAGE.Chinese;
                }
                else if (Application.systemLanguage == SystemLanguage.ChineseSimplified)
                {
                    Language = ELANGUAGE.Chinese;
                }
                else
                {
                    Language = ELANGUAGE.English;
                }

                // Applied after the device check and only when nothing was saved, so a saved
                // language still wins on TapTap.
                if (GameDef.BUILD_STORE == GameDef.EStore.TapTap)
                {
                    Language = ELANGUAGE.Chinese;
                }
            }
            else
            {
                Language = GameManager.Instance.PlayerData.Language;
            }
        }

        public static string GetString(string key)
        {
            // With key ui_loading and Language Chinese, this looks up ui_loading_Chinese; a
            // missing entry logs a warning and returns the bare key.
            string locKey = key + "_" + Language;
            if (!_instance.Dic.ContainsKey(locKey))
            {
                Debug.LogWarning("str key doesn't exit! " + locKey);
                return key;
            }
            else
            {
                string ret = _instance.Dic[locKey];
                // Turns the two-character sequence backslash-n stored in the data into a real line
                // break.
                ret = ret.Replace("\\n", "\n");
                return ret;
            }
        }
    }
}
