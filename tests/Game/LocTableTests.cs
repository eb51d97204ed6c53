using System;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // LOCTABLE.GetString(key) answers the entry "key_<Language>" of the table, with "\n" written in the text turned into
    // a line break; a key without an entry in the current language answers the key itself (and logs a warning).
    // A LOCText shows its key's text, also when it starts before the table (which comes with GameManager) exists.
    [Collection("LocTable")]
    public class LocTableTests : IDisposable
    {
        /// <summary>
        /// Every test starts on a fresh engine.
        /// </summary>
        public LocTableTests()
        {
            Engine.Reset();
        }

        public void Dispose()
        {
            // Language is static and outlives the test, so it is set back to English for the next
            // test in the collection.
            LOCTABLE.Language = LOCTABLE.ELANGUAGE.English;
            Engine.Reset();
        }

        static LOCTABLE MakeTable()
        {
            var table = new GameObject("DRAVEZA_LOCALIZATION").AddComponent<LOCTABLE>();
            table.Dic["ui_yes_English"] = "Yes";
            table.Dic["ui_yes_Japanese"] = "はい";
            table.Dic["ui_yes_Chinese"] = "是";
            table.Dic["ui_yes_ChineseTraditional"] = "是的";
            table.Dic["ui_only_en_English"] = "English only";
            // The C# literal holds a backslash and an n, as the table's text is written; GetString
            // must turn that into a real line break.
            table.Dic["support_body_English"] = "Line one\\nLine two";
            return table;
        }

        [Theory]
        [InlineData(LOCTABLE.ELANGUAGE.English, "Yes")]
        [InlineData(LOCTABLE.ELANGUAGE.Japanese, "はい")]
        [InlineData(LOCTABLE.ELANGUAGE.Chinese, "是")]
        [InlineData(LOCTABLE.ELANGUAGE.ChineseTraditional, "是的")]
        public void GetString_AnswersTheCurrentLanguage(LOCTABLE.ELANGUAGE language, string expected)
        {
            MakeTable();
            LOCTABLE.Language = language;

            Assert.Equal(expected, LOCTABLE.GetString("ui_yes"));
        }

        [Fact]
        public void GetString_TurnsWrittenNewlinesIntoLineBreaks()
        {
            MakeTable();

            Assert.Equal("Line one\nLine two", LOCTABLE.GetString("support_body"));
        }

        [Theory]
        [InlineData(LOCTABLE.ELANGUAGE.English, "no_such_key")]
        [InlineData(LOCTABLE.ELANGUAGE.Japanese, "ui_only_en")]
        public void MissingKey_AnswersTheKeyItself(LOCTABLE.ELANGUAGE language, string key)
        {
            MakeTable();
            LOCTABLE.Language = language;

            Assert.Equal(key, LOCTABLE.GetString(key));
        }

        [Fact]
        public void LOCText_StartedBeforeTheTable_ShowsItsTextOnceTheTableExists()
        {
            var label = new GameObject("Label", typeof(RectTransform));
            TextMeshProUGUI text = label.AddComponent<TextMeshProUGUI>();
            label.AddComponent<LOCText>().LOCKey = "ui_yes";
            // One frame runs before any table exists, so the text has to be filled in on a later
            // frame.
            Engine.Step(1 / 30f);

            // Language is set before the table is made, so the label must use the language current
            // when the table appears.
            LOCTABLE.Language = LOCTABLE.ELANGUAGE.Japanese;
            MakeTable();
            Engine.Step(1 / 30f);

            Assert.Equal("はい", text.text);
        }
    }
}
