using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Host.Tests.Menu
{
    // Runs of the game through the host's own entry, from the home screen into the level menu. A run's steps are host
    // commands, actions that set or check the game between two commands, and lists of those.
    public abstract class MenuFixture : IDisposable
    {
        protected const string UI = "MenuUI(Clone)/";
        const string Tag = "config.db?tag={0}&encrypt=true&password=SAVE_PASSWORD_PLACEHOLDER";

        readonly string _save = Path.Combine(Path.GetTempPath(), "menu_" + Guid.NewGuid().ToString("N"));
        readonly StringWriter _log = new StringWriter();

        protected static PlayerData Data { get { return GameManager.Instance.PlayerData; } }

        public void Dispose()
        {
            Engine.Reset();
            Engine.SaveDir = null;
            Engine.LogWriter = null;
            Engine.SceneBuilder = null;
            ES2.Folder = null;
            if (Directory.Exists(_save))
            {
                Directory.Delete(_save, true);
            }
        }

        sealed class Script : TextReader
        {
            readonly object[] _steps;
            int _next;

            public Script(object[] steps) { _steps = steps.SelectMany(s => s as object[] ?? new[] { s }).ToArray(); }

            public override string ReadLine()
            {
                while (_next < _steps.Length)
                {
                    object step = _steps[_next++];
                    if (step is Action act)
                    {
                        act();
                        continue;
                    }
                    return (string)step;
                }
                return null;
            }
        }

        // one run; the screens it printed, each from its "== SCENE" line
        protected List<List<string>> Play(params object[] steps)
        {
            var output = new StringWriter();
            Assert.Equal(0, Program.Run(new Script(steps), output, _save, _log));
            Assert.True(Engine.Exceptions.Count == 0, "the game threw:\n" + _log);
            var screens = new List<List<string>>();
            foreach (string line in output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0))
            {
                Assert.False(line.StartsWith("click: "), line);
                if (line.StartsWith("== "))
                {
                    screens.Add(new List<string>());
                }
                screens.Last().Add(line);
            }
            return screens;
        }

        // a run that sets the player up on the home screen, plays into the menu, then takes the steps
        protected List<List<string>> Menu(Action<PlayerData> setup, params object[] steps)
        {
            return Play(new object[] { "wait 3", (Action)(() => setup(Data)), "click Play", "wait 12" }.Concat(steps).ToArray());
        }

        // the steps that close an info popup: it takes a tap once it has been up for a second
        protected static readonly object[] CloseInfo = { "wait 1", "tap 5 5", "wait 1" };

        protected static Action SceneIs(string path)
        {
            return () => Assert.Equal(path, SceneManager.GetActiveScene().path);
        }

        protected T Saved<T>(string tag)
        {
            ES2.Folder = _save;
            try
            {
                return ES2.Load<T>(string.Format(Tag, tag));
            }
            finally
            {
                ES2.Folder = null;
            }
        }

        protected void Save<T>(string tag, T value)
        {
            ES2.Folder = _save;
            ES2.Save(value, string.Format(Tag, tag));
            ES2.Folder = null;
        }
    }
}
