/*
 * Keeps a serialized table that maps a link key to resource paths with load counts, and turns it
 * into path-to-count dictionaries. A link key is a unit, skill, buff or item name, or a scene key
 * such as Common, Battle, Home or Menu. The GetResourceMap overloads collect counts per scene
 * source and battle mode. _AddUnit expands each unit through its own links, its skills' links, its
 * Born buffs and its items, recursing into summoned units. It also stores a per-unit dictionary in
 * UnitData.ResourceDic. Counts add up whenever a path is reached more than once. FixLinkCount and
 * Refresh are inspector actions that tidy the table, and AddItem appends entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace Game
{
    public class ResourceLinks : MonoBehaviour
    {
        [Serializable]
        public class SubItem
        {
            public string Path;
            /// <summary>
            /// Amount added to a path's total each time its owning link is counted; new entries
            /// start at 1.
            /// </summary>
            public int LoadCount = 1;

            public SubItem(string path)
            {
                Path = path;
            }
        }

        [Serializable]
        public class ResourceItem
        {
            /// <summary>
            /// The same Link value may appear on several items; every lookup loop visits all of
            /// them, so their counts sum.
            /// </summary>
            public string Link;
            public List<SubItem> SubList = new List<SubItem>();

            public override string ToString()
            {
                return Link;
            }
        }

        public string FixLink = string.Empty;
        public int FixCount = 1;

        public List<ResourceItem> Links = new List<ResourceItem>();

        /// <summary>
        /// Chooses which branch of the scene-level GetResourceMap runs.
        /// </summary>
        public enum ESource
        {
            Menu,
            Battle,
            Home,
        }

        // 判断是否为攻击召唤怪物
        bool IsSummonedUnit(string path, out string unitPrefab)
        {
            // unitPrefab is the text between the first and last underscore. For example,
            // "unit_abc_2" gives "abc". Paths that do not start with "unit_" return false with an
            // empty name.
            unitPrefab = string.Empty;
            if (!path.StartsWith("unit_"))
            {
                return false;
            }
            int leftSplitIndex = path.IndexOf("_");
            int rightSplitIndex = path.LastIndexOf("_");
            unitPrefab = path.Substring(leftSplitIndex + 1, rightSplitIndex - leftSplitIndex - 1);
            return true;
        }
        
        /// <summary>
        /// Builds a fresh dictionary from the unit's own links and its skills' links only. It skips
        /// buffs and items, does not recurse into summoned units and writes nothing back to the
        /// unit.
        /// </summary>
        public Dictionary<string, int> GetResourceDics(UnitData unit)
        {
            Dictionary<string, int> resDic = new Dictionary<string, int>();
            foreach (var res in Links)
            {
                if (res.Link == unit.PrefId)
                {
                    foreach (var sub in res.SubList)
                    {
                        if (resDic.ContainsKey(sub.Path))
                        {
                            resDic[sub.Path] = resDic[sub.Path] + sub.LoadCount;
                        }
                        else
                        {
							resDic.Add(sub.Path, sub.LoadCount);
                        }
                    }
                }
            }

            foreach (var res in Links)
            {
                // The skill loop sits inside the link loop, so a skill listed twice on a unit
                // contributes its paths twice.
                foreach (var skill in unit.SkillMgr.SkillList)
                {
                    if (res.Link == skill.PrefId)
                    {
                        foreach (var sub in res.SubList)
                        {
                            if (resDic.ContainsKey(sub.Path))
                            {
                                resDic[sub.Path] = resDic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                resDic.Add(sub.Path, sub.LoadCount);
                            }
                        }
                    }
                }
            }

            return resDic;
        }

        /// <summary>
        /// Adds everything the unit needs to the shared dic and, in parallel, to a new per-unit
        /// resDic that replaces unit.ResourceDic at the end. The lookups run in order: own links,
        /// then skill links with summon recursion, then Born buffs and items.
        /// </summary>
        void _AddUnit(Dictionary<string, int> dic, UnitData unit)
        {
            Dictionary<string, int> resDic = new Dictionary<string, int>();
            foreach (var res in Links)
            {
                if (res.Link == unit.PrefId)
                {
                    foreach (var sub in res.SubList)
                    {
                        if (dic.ContainsKey(sub.Path))
                        {
                            dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                        }
                        else
                        {
                            dic.Add(sub.Path, sub.LoadCount);
                        }

                        if (resDic.ContainsKey(sub.Path))
                        {
                            resDic[sub.Path] = resDic[sub.Path] + sub.LoadCount;
                        }
                        else
                        {
                            resDic.Add(sub.Path, sub.LoadCount);
                        }
                    }
                }
            }

            foreach (var res in Links)
            {
                foreach (var skill in unit.SkillMgr.SkillList)
                {
                    // This check runs inside the Links loop, so for a unit with Skill35 the
                    // skybox1 load is issued once per entry in Links.
                    if (skill.PrefId == "Skill35")
                    {
                        Resources.Load("skybox1");
                    }

                    if (res.Link == skill.PrefId)
                    {
                        foreach (var sub in res.SubList)
                        {
                            // 领域技能检测召唤唤怪物
                            string unitPrefab = string.Empty;
                            // A summoned unit is found by loading the prefab "Controllers/C" plus
                            // the upper-cased name, for example "abc" becomes "Controllers/CABC".
                            // Its UnitData is then expanded into the same shared dic. Its
                            // resources go only to dic and to its own ResourceDic, not to this
                            // unit's resDic. The summon path itself is still counted below.
                            if (IsSummonedUnit(sub.Path, out unitPrefab))
                            {   
                                Debug.LogWarning("load additional unit:" + unitPrefab);
                                GameObject prefab = Resources.Load("Controllers/C" + unitPrefab.ToUpper()) as GameObject;
                                UnitData extraUnit = prefab.GetComponent<ControllerSlot>().Data;
                                _AddUnit(dic, extraUnit);
                            }

                            if (dic.ContainsKey(sub.Path))
                            {
                                dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                dic.Add(sub.Path, sub.LoadCount);
                            }

                            if (resDic.ContainsKey(sub.Path))
                            {
                                resDic[sub.Path] = resDic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                resDic.Add(sub.Path, sub.LoadCount);
                            }
                        }
                    }
                }
            }

            foreach (var res in Links)
            {
                foreach (var buff in unit.BuffMgr.BuffList)
                {
                    // Only buffs of type Born are matched, by the buff data's object name.
                    if (buff.DataPref.Type == EBuffType.Born && res.Link == buff.DataPref.name)
                    {
                        foreach (var sub in res.SubList)
                        {
                            if (dic.ContainsKey(sub.Path))
                            {
                                dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                dic.Add(sub.Path, sub.LoadCount);
                            }

                            if (resDic.ContainsKey(sub.Path))
                            {
                                resDic[sub.Path] = resDic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                resDic.Add(sub.Path, sub.LoadCount);
                            }
                        }
                    }
                }

                foreach (var item in unit.ItemMgr.ItemList)
                {
                    // Items are matched by their data's object name with no type filter.
                    if (res.Link == item.DataPref.name)
                    {
                        foreach (var sub in res.SubList)
                        {
                            if (dic.ContainsKey(sub.Path))
                            {
                                dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                dic.Add(sub.Path, sub.LoadCount);
                            }

                            if (resDic.ContainsKey(sub.Path))
                            {
                                resDic[sub.Path] = resDic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                resDic.Add(sub.Path, sub.LoadCount);
                            }
                        }
                    }
                }
            }

            // The previous ResourceDic is replaced, not merged.
            unit.ResourceDic = resDic;
        }

        /// <summary>
        /// Combines all listed units into one dictionary and, as a side effect, refreshes each
        /// unit's ResourceDic. A unit listed twice doubles its counts.
        /// </summary>
        public Dictionary<string, int> GetResourceMap(List<UnitData> units)
        {
            Dictionary<string, int> resDic = new Dictionary<string, int>();
            foreach (var unit in units)
            {
                _AddUnit(resDic, unit);
            }
            return resDic;
        }

        /// <summary>
        /// Scene-level map. Every source first adds the Common links plus its own scene key's
        /// links. Battle then adds units chosen by mode and one count for the music, Home adds
        /// every owned unit, and Menu adds the selected team plus the current stage's boss.
        /// </summary>
        public Dictionary<string, int> GetResourceMap(GameManager gmgr, ESource source, EBattleMode mode)
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            if (source == ESource.Battle)
            {
                foreach (var res in Links)
                {
                    if (res.Link == "Common")
                    {
                        foreach (var sub in res.SubList)
                        {
                            if (dic.ContainsKey(sub.Path))
                            {
                                dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                dic.Add(sub.Path, sub.LoadCount);
                            }
                        }
                    }
                    if (res.Link == "Battle")
                    {
                        foreach (var sub in res.SubList)
                        {
                            if (dic.ContainsKey(sub.Path))
                            {
                                dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                dic.Add(sub.Path, sub.LoadCount);
                            }
                        }
                    }
                }

                // common resource 添加玩家选择的Unit
                if (mode == EBattleMode.Normal || mode == EBattleMode.Continue)
                {
                    // BattleUnits entries are used as indexes into PlayerData.Units. Every unit in
                    // every wave of the current stage is added after the team.
                    foreach (var unit in gmgr.PlayerData.BattleUnits)
                    {
                        UnitData selectedUnit = gmgr.PlayerData.Units[unit];
                        _AddUnit(dic, selectedUnit);
                    }

                    {
                        // The stage number comes from GameManager.Instance, while the lookup goes
                        // through the passed-in gmgr.
                        int stage = GameManager.Instance.CurBattleStage;
                        LevelData.LevelItem stageItem = gmgr.GetStage(stage);
                        foreach (var wave in stageItem.Waves)
                        {
                            foreach (var unit in wave.Units)
                            {
                                _AddUnit(dic, unit);
                            }
                        }
                    }
                }
                else if (mode == EBattleMode.Practice)
                {
                    // Practice adds the player's practice unit and the waves already held by the
                    // battle manager.
                    _AddUnit(dic, GameManager.Instance.PlayerData.PlayerPractice);
                    foreach (var wave in gmgr.mBattleMgr.Waves)
                    {
                        foreach (var unit in wave.Units)
                        {
                            _AddUnit(dic, unit);
                        }
                    }
                }
                else if (mode == EBattleMode.Single)
                {
                    // Single adds the DebugTeam1 units and the battle manager's waves.
                    foreach (var unit in gmgr.mBattleMgr.DebugTeam1)
                    {
                        _AddUnit(dic, unit);
                    }

                    foreach (var wave in gmgr.mBattleMgr.Waves)
                    {
                        foreach (var unit in wave.Units)
                        {
                            _AddUnit(dic, unit);
                        }
                    }
                }
                else if (mode == EBattleMode.Challenge)
                {
                    // Challenge adds the player's chosen team and the waves in ChallengeData.
                    // Battle modes not listed in these branches get only the Common, Battle and
                    // music entries.
                    foreach (var unit in gmgr.PlayerData.BattleUnits)
                    {
                        UnitData selectedUnit = gmgr.PlayerData.Units[unit];
                        _AddUnit(dic, selectedUnit);
                    }

                    foreach (var wave in gmgr.ChallengeData.Waves)
                    {
                        foreach (var unit in wave.Units)
                        {
                            _AddUnit(dic, unit);
                        }
                    }
                }

                // The battle manager's BGM is used when set; otherwise GetBattleBGM is the
                // fallback. Either adds 1 to any existing count for that key.
                if (!string.IsNullOrEmpty(gmgr.mBattleMgr.BGM))
                {
                    dic[gmgr.mBattleMgr.BGM] = dic.ContainsKey(gmgr.mBattleMgr.BGM) ? dic[gmgr.mBattleMgr.BGM] + 1 : 1;
                }
                else if (!string.IsNullOrEmpty(GameManager.Instance.GetBattleBGM()))
                {
                    dic[GameManager.Instance.GetBattleBGM()] = dic.ContainsKey(GameManager.Instance.GetBattleBGM()) ? dic[GameManager.Instance.GetBattleBGM()] + 1 : 1;
                }
            }
            else if (source == ESource.Home)
            {
                foreach (var res in Links)
                {
                    if (res.Link == "Common")
                    {
                        foreach (var sub in res.SubList)
                        {
                            if (dic.ContainsKey(sub.Path))
                            {
                                dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                dic.Add(sub.Path, sub.LoadCount);
                            }
                        }
                    }

                    if (res.Link == "Home")
                    {
                        foreach (var sub in res.SubList)
                        {
                            if (dic.ContainsKey(sub.Path))
                            {
                                dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                dic.Add(sub.Path, sub.LoadCount);
                            }
                        }
                    }
                }

                // Each owned unit's PrefId itself is counted as a path with 1, plus the unit's own
                // links. Skills, buffs and items are not expanded here, and ResourceDic is not
                // written.
                foreach (var res in gmgr.PlayerData.Units)
                {
                    // player unit item
                    if (dic.ContainsKey(res.PrefId))
                    {
                        dic[res.PrefId] = dic[res.PrefId] + 1;
                    }
                    else
                    {
                        dic.Add(res.PrefId, 1);
                    }

                    foreach (var link in Links)
                    {
                        if (link.Link == res.PrefId)
                        {
                            foreach (var sub in link.SubList)
                            {
                                if (dic.ContainsKey(sub.Path))
                                {
                                    dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                                }
                                else
                                {
                                    dic.Add(sub.Path, sub.LoadCount);
                                }
                            }
                        }
                    }
                }
            }
            else if (source == ESource.Menu)
            {
                foreach (var res in Links)
                {
                    if (res.Link == "Common")
                    {
                        foreach (var sub in res.SubList)
                        {
                            if (dic.ContainsKey(sub.Path))
                            {
                                dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                dic.Add(sub.Path, sub.LoadCount);
                            }
                        }
                    }

                    if (res.Link == "Menu")
                    {
                        foreach (var sub in res.SubList)
                        {
                            if (dic.ContainsKey(sub.Path))
                            {
                                dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                            }
                            else
                            {
                                dic.Add(sub.Path, sub.LoadCount);
                            }
                        }
                    }
                }

                // Like Home, but only for the selected battle team: each PrefId is counted once
                // plus its direct links.
                foreach (var unit in gmgr.PlayerData.BattleUnits)
                {
                    UnitData selectedUnit = gmgr.PlayerData.Units[unit];
                    if (dic.ContainsKey(selectedUnit.PrefId))
                    {
                        dic[selectedUnit.PrefId] = dic[selectedUnit.PrefId] + 1;
                    }
                    else
                    {
                        dic.Add(selectedUnit.PrefId, 1);
                    }

                    foreach (var link in Links)
                    {
                        if (link.Link == selectedUnit.PrefId)
                        {
                            foreach (var sub in link.SubList)
                            {
                                if (dic.ContainsKey(sub.Path))
                                {
                                    dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                                }
                                else
                                {
                                    dic.Add(sub.Path, sub.LoadCount);
                                }
                            }
                        }
                    }
                }

                {
                    int stage = GameManager.Instance.CurBattleStage;
                    LevelData.LevelItem stageItem = gmgr.GetStage(stage);
                    
                    // battle boss
                    if (stageItem != null)
                    {
                        string bossId = stageItem.BossData.PrefId;
                        if (dic.ContainsKey(bossId))
                        {
                            dic[bossId] = dic[bossId] + 1;
                        }
                        else
                        {
                            dic.Add(bossId, 1);
                        }
                        foreach (var link in Links)
                        {
                            if (link.Link == bossId)
                            {
                                foreach (var sub in link.SubList)
                                {
                                    if (dic.ContainsKey(sub.Path))
                                    {
                                        dic[sub.Path] = dic[sub.Path] + sub.LoadCount;
                                    }
                                    else
                                    {
                                        dic.Add(sub.Path, sub.LoadCount);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return dic;

        }

        [AdvancedInspector.Inspect()]
        public void FixLinkCount()
        {
            // Raises every LoadCount below 3 up to 3, except for paths starting with "E" or "P"
            // (case-sensitive), which keep their counts. For example, a path "fx_hit" at 1 becomes
            // 3, while "E3" at 1 stays 1.
            foreach (var link in Links)
            {
                foreach (var sub in link.SubList)
                {
                    if (sub.Path.StartsWith("E") || sub.Path.StartsWith("P"))
                    {
                        continue;
                    }
                    if (sub.LoadCount < 3)
                    {
                        sub.LoadCount = 3;
                    }
                }
            }
        }

        [AdvancedInspector.Inspect()]
        public void Refresh()
        {
            // Matches are gathered first and removed afterwards, because removing from a List
            // while a foreach walks it throws InvalidOperationException.
            List<ResourceItem> removeList = new List<ResourceItem>();
            foreach (var link in Links)
            {
                if (string.IsNullOrEmpty(link.Link))
                {
                    removeList.Add(link);
                }
            }

            foreach (var item in removeList)
            {
                Links.Remove(item);
            }

            foreach (var link in Links)
            {
                List<SubItem> removelist = new List<SubItem>();
                foreach (var sub in link.SubList)
                {
                    if (string.IsNullOrEmpty(sub.Path))
                    {
                        removelist.Add(sub);
                    }
                    // Logs the owning link's name for any path containing "E11", so every link
                    // that references it shows up in the console.
                    if (sub.Path.Contains("E11"))
                    {
                        Debug.LogError(link.Link);
                    }
                }

                foreach (var sub in removelist)
                {
                    link.SubList.Remove(sub);
                }
            }
        }

        /// <summary>
        /// return false if already exist;
        /// </summary>
        public bool AddItem(string link, string path)
        {
            ResourceItem item = null;
            // Every item with a matching Link is searched for the path, and any hit returns false.
            // If several items match, item ends up as the last one, which receives the new path.
            foreach (var res in Links)
            {
                if (res.Link == link)
                {
                    item = res;
                    foreach (var sub in res.SubList)
                    {
                        if (sub.Path == path)
                        {
                            return false;
                        }
                    }
                }
            }

            if (item == null)
            {
                item = new ResourceItem();
                Links.Add(item);
            }

            // Setting Link here names a newly created item; on an existing item it writes the same
            // value back.
            item.Link = link;
            item.SubList.Add(new SubItem(path));
            return true;
        }
    }
}
