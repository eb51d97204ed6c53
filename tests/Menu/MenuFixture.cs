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
    public abstract class MenuFixture : GameRun
    {
        protected const string UI = "MenuUI(Clone)/";

        protected static PlayerData Data { get { return GameManager.Instance.PlayerData; } }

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
            var screens = new List<List<string>>();
            foreach (string line in base.Play(new Script(steps)).Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0))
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
    }
}
