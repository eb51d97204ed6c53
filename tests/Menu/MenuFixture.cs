using System;
using System.Collections.Generic;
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

        // the steps as lines: an action is taken when the host reads on past it
        static IEnumerable<string> Lines(object[] steps)
        {
            // Flattens one level only, so a list like CloseInfo is spread into its steps. Anything
            // left that is not an Action must be a string, or the cast throws.
            foreach (object step in steps.SelectMany(s => s as object[] ?? new[] { s }))
            {
                if (step is Action act)
                {
                    // Lines is lazy, so the action runs only when the host asks for the next line,
                    // after every command before it has run.
                    act();
                    continue;
                }
                yield return (string)step;
            }
        }

        // one run; the screens it printed, each from its "== SCENE" line
        protected List<List<string>> Play(params object[] steps)
        {
            string output = Run(Lines(steps));
            // Any printed line starting with "click: " fails the run, whatever step printed it.
            Assert.DoesNotContain(output.Split('\n'), line => line.StartsWith("click: "));
            return Screens(output);
        }

        // a run that sets the player up on the home screen, plays into the menu, then takes the steps
        protected List<List<string>> Menu(Action<PlayerData> setup, params object[] steps)
        {
            // Data is read when the action runs, after the first three seconds on the home screen,
            // not when Menu is called.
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
