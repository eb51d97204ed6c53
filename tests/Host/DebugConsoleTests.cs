using System;
using System.IO;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

namespace Host.Tests
{
    // Job 8 of issue 11, through the host's own entry: key D opens UIDebugConsole (prefab "DebugConsole") on the home
    // screen of a debug build only; its controls set the values of the chosen unit and save them.
    public class DebugConsoleTests : IDisposable
    {
        readonly string _save = Path.Combine(Path.GetTempPath(), "debug_" + Guid.NewGuid().ToString("N"));
        readonly StringWriter _log = new StringWriter();

        public void Dispose()
        {
            Engine.Reset();
            Engine.SaveDir = null;
            Engine.LogWriter = null;
            Engine.SceneBuilder = null;
            Engine.DebugBuild = false;
            ES2.Folder = null;
            if (Directory.Exists(_save))
            {
                Directory.Delete(_save, true);
            }
        }

        string Play(bool debug, params string[] commands)
        {
            var output = new StringWriter();
            Assert.Equal(0, Program.Run(new StringReader(string.Join("\n", commands)), output, _save, _log, null, debug));
            Assert.True(Engine.Exceptions.Count == 0, "the game threw:\n" + _log);
            return output.ToString();
        }

        T Saved<T>(string tag)
        {
            ES2.Folder = _save;
            T value = ES2.Load<T>("config.db?tag=" + tag + "&encrypt=true&password=SAVE_PASSWORD_PLACEHOLDER");
            ES2.Folder = null;
            return value;
        }

        [Fact]
        public void TheDebugConsole_SetsGemsInADebugBuild_AndStaysClosedInANormalOne()
        {
            Assert.DoesNotContain("DebugConsole", Play(false, "wait 3", "key D", "screen"));

            string output = Play(true, "wait 3", "key D", "screen", "type Gem 500", "click SetGem", "click Close", "screen");

            int closed = output.LastIndexOf("== Home");
            Assert.Contains("<DebugConsole(Clone)/Panel>", output.Substring(0, closed));
            Assert.Contains("[DebugConsole(Clone)/Panel/SetGem]", output);
            Assert.DoesNotContain("DebugConsole", output.Substring(closed));
            Assert.Equal(500, Saved<int>("Gems"));
            Assert.Contains("Home/Canvas/GemsBar/Gems: 500", Play(false, "wait 3", "screen"));
        }

        [Fact]
        public void TheChosenUnit_IsSavedUnderItsOwnTag()
        {
            Play(true, "wait 3", "key D", "type Unit 2", "type Level 7", "click SetLevel", "type Stage 3", "click SetStage",
                "type Item2 4", "click SetItems");

            UnitData unit = Saved<UnitData>("P3");
            Assert.Equal(7, unit.Level);
            Assert.Equal(3, unit.CurStage);
            Assert.Equal("Item4", unit.ItemMgr.ItemList.Single().PrefId);
        }
    }
}
