using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Host.Tests
{
    // A test's runs of the game through the host's own entry (Program.Run): its own save folder and log, the game's save
    // read and written by tag, and the engine set back to its start afterwards.
    public abstract class GameRun : IDisposable
    {
        /// <summary>
        /// The folder is not created here; Dispose deletes it only if a run made it.
        /// </summary>
        protected readonly string Save = Path.Combine(Path.GetTempPath(), "game_" + Guid.NewGuid().ToString("N"));
        protected readonly StringWriter Log = new StringWriter();

        public void Dispose()
        {
            // Every static the host may have set is put back, so the next test starts from a clean
            // engine.
            Engine.Reset();
            Engine.SaveDir = null;
            Engine.LogWriter = null;
            Engine.SceneBuilder = null;
            Engine.DebugBuild = false;
            ES2.Folder = null;
            if (Directory.Exists(Save))
            {
                Directory.Delete(Save, true);
            }
        }

        // PlayerData's path of a tag in the save folder
        protected static string Tag(string tag) { return "config.db?tag=" + tag + "&encrypt=true&password=SAVE_PASSWORD_PLACEHOLDER"; }

        // a tag of the game's save; missing: the value when the save has none
        protected T Saved<T>(string tag, T missing = default(T))
        {
            // The folder is set only for this read and cleared in finally, even if Load throws,
            // because the host runs use their own save dir.
            ES2.Folder = Save;
            try
            {
                return ES2.Exists(Tag(tag)) ? ES2.Load<T>(Tag(tag)) : missing;
            }
            finally
            {
                ES2.Folder = null;
            }
        }

        /// <summary>
        /// This writes a value into the game's save before a run, for example a starting amount of
        /// gems.
        /// </summary>
        protected void Store<T>(string tag, T value)
        {
            ES2.Folder = Save;
            ES2.Save(value, Tag(tag));
            ES2.Folder = null;
        }

        // lines computed when the host reads them, so they see the game as it is
        sealed class Lines : TextReader
        {
            /// <summary>
            /// The enumerator advances only when the host asks for a line, so a generator's code
            /// between yields runs at that moment. Null ends the input.
            /// </summary>
            readonly IEnumerator<string> _lines;
            public Lines(IEnumerable<string> lines) { _lines = lines.GetEnumerator(); }
            public override string ReadLine() { return _lines.MoveNext() ? _lines.Current : null; }
        }

        // one run over the lines; what the host printed. tolerated: a pattern of the methods whose exceptions the run allows
        protected string Run(IEnumerable<string> lines, string scene = null, bool debug = false, string tolerated = null)
        {
            var output = new StringWriter();
            // Exit code 0 is required.
            Assert.Equal(0, Program.Run(new Lines(lines), output, Save, Log, scene, debug));
            // Without a pattern, any exception thrown by the game fails the run; the message
            // carries the log.
            Assert.True(Engine.Exceptions.TrueForAll(e => tolerated != null && System.Text.RegularExpressions.Regex.IsMatch(e.StackTrace, tolerated)), "the game threw:\n" + Log);
            return output.ToString();
        }

        // the screens a run printed, each from its "== SCENE" line
        protected static List<List<string>> Screens(string output)
        {
            var screens = new List<List<string>>();
            // Empty lines are dropped and a trailing "\r" is trimmed, so output with Windows line
            // endings splits the same way.
            foreach (string line in output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0))
            {
                if (line.StartsWith("== "))
                {
                    screens.Add(new List<string>());
                }
                // Lines before the first "== " belong to no screen and are dropped.
                screens.LastOrDefault()?.Add(line);
            }
            return screens;
        }
    }
}
