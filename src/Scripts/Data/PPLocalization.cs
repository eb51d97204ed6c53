/*
 * Loads key/value text pairs from a Resources text asset into one shared dictionary and serves
 * lookups from it. STR and GUI each reload the default English file when the dictionary is empty.
 * A missing key logs a warning; STR then returns the key itself, while GUI returns empty content.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PP
{
    public static class PPLOC
    {
        public enum ELanguages
        {
            English,
            Japanese,
            Chinese,
        }

        public static Dictionary<string, string> Data = new Dictionary<string, string>();

        /// <summary>
        /// Clears Data before parsing, so strings from any earlier file are dropped even when the
        /// new file has fewer keys.
        /// </summary>
        public static void Reload(string fileName = "PP_English")
        {
            TextAsset textAsset = Resources.Load<TextAsset>(fileName);
            Data.Clear();

            using (var textReader = new StringReader(textAsset.text))
            {
                var line = string.Empty;
                while ((line = textReader.ReadLine()) != null)
                {
                    var split = line.Split('|');
                    // A line is kept only if it splits into exactly two parts on '|' and has no
                    // '#' anywhere; "a|b|c" or "key|x#y" is skipped.
                    if (split == null || split.Length != 2 || line.Contains("#")) continue;
                    // On a duplicate key, the first occurrence in the file wins.
                    if (!Data.ContainsKey(split[0]))
                    {
                        Data.Add(split[0], split[1]);
                    }
                }
            }
        }

        public static string STR(string key)
        {
            if (Data == null || Data.Count == 0)
            {
                Reload();
            }
            if (!Data.ContainsKey(key))
            {
                Debug.LogWarning("can't find key for localization: " + key);
                return key;
            }
            return Data[key];
        }

        public static GUIContent GUI(string key)
        {
            if (Data == null || Data.Count == 0)
            {
                Reload();
            }
            if (!Data.ContainsKey(key))
            {
                Debug.LogWarning("can't find key for localization: " + key);
                return new GUIContent(string.Empty);
            }
            var str = Data[key];
            // A value "Save@Writes the file" becomes text "Save" with tooltip "Writes the file";
            // zero or several '@' characters give the whole string as text.
            var split = str.Split('@');

            if (split == null || split.Length != 2) return new GUIContent(str);
            return new GUIContent(split[0], split[1]);
        }
    }
}
