using System;
using System.Collections.Generic;
using System.Globalization;
using Game;
using UnityEngine;
using Xunit;

namespace Battle.Tests
{
    // A stage battle through the host's own entry: the game starts on the home screen with a save whose in-stage
    // tutorials are done, GameManager.LoadBattle loads the stage's BattleLevel as the level menu does, and the test's
    // lines (computed when the host reads them, so they see the game as it is) drive the fight.
    public abstract class BattleTest : Host.Tests.GameRun
    {
        /// <summary>
        /// Scene names in load order, recorded from a test's first Fight on.
        /// </summary>
        protected readonly List<string> Loaded = new List<string>();

        protected BattleTest(bool tutorialsDone = true)
        {
            // False leaves the save as it is, so the in-stage tutorials still run.
            if (!tutorialsDone)
            {
                return;
            }
            // Folder points at this run's save only around the two writes.
            ES2.Folder = Save;
            ES2.Save(true, Tag("TutorialDashFinished"));
            ES2.Save(true, Tag("TutorialAwakeFinished"));
            ES2.Folder = null;
        }

        /// <summary>
        /// Null until LoadBattle has built the battle, which is why Fight's loop checks it.
        /// </summary>
        protected static BattleManager Battle { get { return GameManager.BattleMgr; } }
        protected static UnitController Player { get { return Battle.Player; } }

        // from the home screen into the stage's battle, until its first wave fights, at most a minute (calm: then the enemies
        // stand still and their swings end); the scenes loaded are recorded
        protected IEnumerable<string> Fight(int stage, Action setup = null, bool calm = false)
        {
            // Lets the home screen come up before the battle is loaded.
            yield return "wait 2";
            Action<string> build = Engine.SceneBuilder;
            // Wraps the current builder so each scene is recorded, then built as before. It is set
            // before LoadBattle so that the battle scene is recorded too.
            Engine.SceneBuilder = name => { Loaded.Add(name); build(name); };
            // setup runs before LoadBattle, so changes to stage or player data apply to this
            // battle.
            if (setup != null)
            {
                setup();
            }
            GameManager.Instance.LoadBattle(stage);
            // At most 120 rounds of 0.5 s, which is the minute.
            for (int i = 0; i < 120 && (Battle == null || Battle.StateProcess.CurrentState != "SBattle"); i++)
            {
                yield return "wait 0.5";
                yield return "screen";
            }
            if (calm)
            {
                // EMode.None stops the enemies, and the second that follows lets any swing under
                // way end.
                Battle.Party2.ForEach(u => u.SetMode(UnitController.EMode.None));
                yield return "wait 1";
            }
        }

        protected static Vector3 OnScreen(UnitController u) { return Camera.main.WorldToScreenPoint(u.Visual.CenterSlot.position); }

        protected static string Command(string name, params float[] n)
        {
            // Invariant culture keeps '.' as the decimal point: Command("hold", 10, 20, 0.4f)
            // gives "hold 10 20 0.4".
            return name + " " + string.Join(" ", Array.ConvertAll(n, x => x.ToString(CultureInfo.InvariantCulture)));
        }

        protected static string Tap(UnitController u) { Vector3 p = OnScreen(u); return Command("tap", p.x, p.y); }

        // the states a unit goes through while the lines run
        protected static IEnumerable<string> Watch(UnitController u, List<string> states, IEnumerable<string> lines)
        {
            // Records a state only when it differs from the last one kept, so a state lasting many
            // frames counts once. Null is skipped.
            Action look = () =>
            {
                string s = u.State.CurrentState;
                if (s != null && (states.Count == 0 || states[states.Count - 1] != s))
                {
                    states.Add(s);
                }
            };
            // This is an iterator, so the hook is added only when the host starts reading these
            // lines. finally removes it even if reading stops early.
            Engine.BeforeFrame += look;
            try
            {
                foreach (string line in lines)
                {
                    yield return line;
                }
            }
            finally
            {
                Engine.BeforeFrame -= look;
            }
        }
    }
}
