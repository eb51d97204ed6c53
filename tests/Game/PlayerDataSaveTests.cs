/*
 * Each test gets its own temp folder as ES2.Folder, and Dispose restores the earlier folder and
 * deletes the temp one; the xUnit collection runs these tests one at a time. Fresh builds the
 * roster that every save and load starts from. The Tags table pairs each tag with a setter that
 * moves its value off the default and a getter that reads it back. A theory runs once per tag: it
 * saves that tag alone and loads it into a second fresh PlayerData. Describe flattens a unit, with
 * its skills, items and buffs, into one string, so a whole saved unit can be compared in one
 * assert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // PlayerData.Save(tag) writes one value of the save file (config.db, encrypted); Load() on start reads every tag that
    // exists back. A unit is saved under its PrefId through ES2_UnitData (with its skills, items and buffs) and replaces
    // the roster's entry of that PrefId on load; units never saved stay as the roster has them.
    [Collection("PlayerDataSave")]
    public class PlayerDataSaveTests : IDisposable
    {
        /// <summary>
        /// a GUID per test instance keeps each test's save file apart.
        /// </summary>
        readonly string _saveFolder = Path.Combine(Path.GetTempPath(), "playerdatasave_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// captured before the constructor swaps in the temp folder, so Dispose can restore it.
        /// </summary>
        readonly string _oldFolder = ES2.Folder;

        public PlayerDataSaveTests()
        {
            Engine.Reset();
            ES2.Folder = _saveFolder;
        }

        public void Dispose()
        {
            Engine.Reset();
            ES2.Folder = _oldFolder;
            // a test that never saves may leave no folder behind, hence the check.
            if (Directory.Exists(_saveFolder))
            {
                Directory.Delete(_saveFolder, true);
            }
        }

        // a PlayerData as the GameManager prefab holds it: a roster of two units, the second locked
        static PlayerData Fresh()
        {
            // PlayerData is a component, so it needs a GameObject to live on.
            var pd = new GameObject("PlayerData").AddComponent<PlayerData>();
            pd.Units.Add(new UnitData { PrefId = "P1" });
            pd.Units.Add(new UnitData { PrefId = "P2", IsLocked = true });
            return pd;
        }

        // tag -> (set a value other than the default, read it)
        static readonly Dictionary<string, (Action<PlayerData> set, Func<PlayerData, object> get)> Tags =
            new Dictionary<string, (Action<PlayerData>, Func<PlayerData, object>)>
        {
            { "TutorialPartnerFinished", (p => p.TutorialPartnerFinished = true, p => p.TutorialPartnerFinished) },
            { "TutorialBonusCDFinished", (p => p.TutorialBonusCDFinished = true, p => p.TutorialBonusCDFinished) },
            { "TutorialBattleFinished", (p => p.TutorialBattleFinished = true, p => p.TutorialBattleFinished) },
            { "TutorialDashFinished", (p => p.TutorialDashFinished = true, p => p.TutorialDashFinished) },
            { "TutorialAwakeFinished", (p => p.TutorialAwakeFinished = true, p => p.TutorialAwakeFinished) },
            { "TutorialUpgradeFinished", (p => p.TutorialUpgradeFinished = true, p => p.TutorialUpgradeFinished) },
            { "TutorialBatteryRefreshFinished", (p => p.TutorialBatteryRefreshFinished = true, p => p.TutorialBatteryRefreshFinished) },
            { "TutorialChallengeFinished", (p => p.TutorialChallengeFinished = true, p => p.TutorialChallengeFinished) },
            { "ShowHint", (p => p.ShowHint = false, p => p.ShowHint) },
            { "LastBatteryCallTime", (p => p.LastBatteryCallTime = new DateTime(2021, 3, 4, 5, 6, 7), p => p.LastBatteryCallTime) },
            { "LastEXPCallTime", (p => p.LastEXPCallTime = new DateTime(2022, 4, 5, 6, 7, 8), p => p.LastEXPCallTime) },
            { "LastChallengeTime", (p => p.LastChallengeTime = new DateTime(2023, 5, 6, 7, 8, 9), p => p.LastChallengeTime) },
            { "Exp", (p => p._Exp = 4567, p => p.Exp) },
            { "Gems", (p => p.Gems = 321, p => (int)p.Gems) },
            { "ChallengeSuccessCount", (p => p.ChallengeSuccessCount = 6, p => p.ChallengeSuccessCount) },
            { "BattleUnit", (p => p.BattleUnit = 1, p => p.BattleUnit) },
            { "Language", (p => p.Language = LOCTABLE.ELANGUAGE.Japanese, p => p.Language) },
            { "Quality", (p => p.Quality = PlayerData.EQuality.Low, p => p.Quality) },
        };

        /// <summary>
        /// MemberData expects rows of object[]: one row per key, so the theory runs 18 cases.
        /// </summary>
        public static IEnumerable<object[]> TagNames => Tags.Keys.Select(k => new object[] { k });

        [Theory]
        [MemberData(nameof(TagNames))]
        public void EachTag_SavedAlone_IsLoadedBack(string tag)
        {
            var (set, get) = Tags[tag];
            PlayerData saved = Fresh();
            set(saved);
            // guards the test itself: if the setter left the default in place, a load that read
            // nothing would still pass.
            Assert.NotEqual(get(Fresh()), get(saved));
            // only this one tag is written, so Load below is shown to restore it alone.
            saved.Save(tag);

            PlayerData loaded = Fresh();
            // a second fresh instance, so the value can only come from the file.
            loaded.Load();

            Assert.Equal(get(saved), get(loaded));
        }

        [Fact]
        public void NothingSaved_LoadKeepsTheRoster()
        {
            PlayerData loaded = Fresh();
            loaded.Load();

            // with no save at all, Load keeps both roster entries in order, P2 stays locked, and
            // Gems stays 0.
            Assert.Equal(new[] { "P1", "P2" }, loaded.Units.Select(u => u.PrefId));
            Assert.True(loaded.Units[1].IsLocked);
            Assert.Equal(0, (int)loaded.Gems);
        }

        // every member ES2_UnitData writes, with its skills, items and buffs
        static string Describe(UnitData u)
        {
            // ?. gives null when the unit has no FixData, which Describe writes as "-".
            UnitAttribute f = u.FixData?.FixData;
            return string.Join(";", u.Spec, u.PrefId, u.SoulId, u.CurStage, u.CurStageFailed, u.Exp, u.Reborn, u.Level,
                       u.AILevel, u.PosIndex, u.IsLocked, u.MustExplode, u.UseEmote, u.ProvokeP, u.HurtP, u.AngryP,
                       u.DropHeart, u.AIPaused, u.NoTakeDamage, u.UseFixData)
                   + "|fix:" + (f == null ? "-" : string.Join(";", f.Hp, f.Atk, f.AgiSpeed, f.DamageAddition, f.DamageCut, f.AnimSpeedMultiplier, f.CDReduction))
                   + "|skills:" + string.Join(",", u.SkillMgr.SkillList.Select(s => s.PrefId + ":" + s.Level + ":" + s.Triggered + ":" + s.Locked))
                   + "|items:" + string.Join(",", u.ItemMgr.ItemList.Select(i => i.PrefId + ":" + i.Level))
                   + "|buffs:" + string.Join(",", u.BuffMgr.BuffList.Select(b => b.PrefId + ":" + b.Level));
        }

        [Fact]
        public void Unit_SavedUnderItsPrefId_ReplacesThatRosterEntryOnLoad()
        {
            PlayerData saved = Fresh();
            UnitData u = saved.Units[1];
            // every member that Describe reads is moved off its default, and P2 is unlocked, so a
            // field that is not restored changes the string.
            u.Spec = UnitData.ESpec.Strong; u.SoulId = "S2"; u.CurStage = 4; u.CurStageFailed = true; u.Exp = 900;
            u.Reborn = 2; u.Level = 33; u.AILevel = 1; u.PosIndex = 2; u.IsLocked = false; u.MustExplode = true;
            u.UseEmote = true; u.ProvokeP = 0.5f; u.HurtP = 0.25f; u.AngryP = 0.75f; u.DropHeart = true; u.AIPaused = true;
            u.NoTakeDamage = true; u.UseFixData = true;
            u.FixData = new UnitDataFix { FixData = new UnitAttribute { Hp = 50, Atk = 7, AgiSpeed = 0.1f, DamageAddition = 0.2f, DamageCut = 0.3f, AnimSpeedMultiplier = 0.4f, CDReduction = 0.05f } };
            u.SkillMgr.SkillList.Add(new SkillData { PrefId = "Skill3", Level = 2, Triggered = true });
            u.SkillMgr.SkillList.Add(new SkillData { PrefId = "Skill37", Level = 1, Locked = true });
            u.ItemMgr.AddItem("Item3");
            u.ItemMgr.ItemList[0].Level = 2;
            u.ItemMgr.AddItem("Item13");
            u.BuffMgr.BuffList.Add(new BuffData("BornBuffIronSkin", 3));
            // the tag is the unit's PrefId, which tells Load which roster entry to replace.
            saved.Save("P2");

            PlayerData loaded = Fresh();
            // captured before Load, so the last assert proves that P1, never saved, stays as the
            // roster has it.
            string untouched = Describe(loaded.Units[0]);
            loaded.Load();

            Assert.Equal(Describe(u), Describe(loaded.Units[1]));
            // shows that the loaded P2 differs from the roster's own P2, so the first assert
            // cannot pass on untouched data.
            Assert.NotEqual(Describe(Fresh().Units[1]), Describe(loaded.Units[1]));
            Assert.Equal(untouched, Describe(loaded.Units[0]));
        }
    }
}
