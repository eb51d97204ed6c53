/*
 * Collects damage events during a battle in a static list and turns them into a text report in
 * battle_logs.txt under Application.dataPath. LogBattle appends a LogItem for each hit, stamped
 * with real time. WriteLogToFile groups those items by attacker and skill, sorts units and skills
 * by damage, adds idle and disabled times, overwrites the file and empties the list. LogWin and
 * LogLose append a one-line result summary to the same file, so they must run after WriteLogToFile
 * or their line is overwritten. DeleteFile removes the file, and Reset empties the list without
 * writing anything.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game;
using UnityEngine;

namespace Game
{
    public class BattleLog
    {
        /// <summary>
        /// One damage event, timed with Time.realtimeSinceStartup, which keeps advancing even when
        /// Time.timeScale is changed.
        /// </summary>
        public class LogItem
        {
            public UnitController Attacker;
            public UnitController Receiver;
            public string Skill;
            public int Damage;
            public float LogTime;

            public LogItem(UnitController attacker, UnitController receiver, string skill, int damage)
            {
                Attacker = attacker;
                Receiver = receiver;
                Skill = skill;
                Damage = damage;
                LogTime = Time.realtimeSinceStartup;
            }

            /// <summary>
            /// Formats one pipe-separated row: elapsed seconds, attacker -&gt; receiver, skill,
            /// damage, and damage as a percentage of the receiver's MaxHP. Elapsed time uses the
            /// BattleStartTime current when this is called, not when the item was logged.
            /// </summary>
            public override string ToString()
            {
                // The cast to float comes before the division, so 250 damage against 1000 MaxHP
                // gives 0.25 (then 25.0%) instead of integer 0.
                float percentage = (float) Damage/Receiver.Data.MaxHP;
                percentage *= 100;
                float timeFromBattleStart = LogTime - GameManager.BattleMgr.BattleStartTime;
                string result =
                    "|" + timeFromBattleStart.ToString("0.0") + "s|" + Attacker.gameObject.name + " -> " +
                    Receiver.gameObject.name + "|" + Skill + "|" + Damage + "|" + percentage.ToString("0.0") + "%|";
                return result;
            }
        }

        public static void Reset()
        {
            _battleLogs.Clear();
        }

        /// <summary>
        /// Static, so every BattleLog instance and all the static methods share one list until
        /// Reset or WriteLogToFile clears it.
        /// </summary>
        protected static List<LogItem> _battleLogs = new List<LogItem>();

        /// <summary>
        /// Uses the same path that WriteLogToFile, LogWin and LogLose write to. It does nothing if
        /// the file is absent.
        /// </summary>
        public static void DeleteFile()
        {
            string filePath = Application.dataPath + "/battle_logs.txt";
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public static void LogBattle(UnitController attacker, UnitController receiver, string skill, int damage)
        {
            _battleLogs.Add(new LogItem(attacker, receiver, skill, damage));
        }
        /// <summary>
        /// Running totals for one skill of one unit: how many times it was logged and the damage
        /// summed over those uses.
        /// </summary>
        public class SkillLog
        {
            public int UsedCount;
            public int Damage;

            public SkillLog(int count, int damage)
            {
                UsedCount = count;
                Damage = damage;
            }
        }
        /// <summary>
        /// Sums one unit's damage over all its skills. It is used as the sort key for the per-unit
        /// ranking.
        /// </summary>
        int GetUnitTotalDamage(KeyValuePair<UnitController, Dictionary<string, SkillLog>> damageMap)
        {
            int result = 0;
            foreach (var item in damageMap.Value)
            {
                result += item.Value.Damage;
            }
            return result;
        }
        public void WriteLogToFile(string winner,List<UnitController> oriUnits)
        {
            string filePath = Application.dataPath + "/battle_logs.txt";
            
            Dictionary<UnitController,Dictionary<string, SkillLog>> damageMap = new Dictionary<UnitController, Dictionary<string, SkillLog>>();
            List<string> totalStatsInfoForTeam1 = new List<string>();
            List<string> totalStatsInfoForTeam2 = new List<string>();
            List<string> unitStatsInfo = new List<string>();
            // A single pass builds the attacker -> skill -> SkillLog map and the per-team row
            // lists, keeping log order within each team.
            foreach (var item in _battleLogs)
            {
                //kepp records for usage lists
                if (!damageMap.ContainsKey(item.Attacker))
                {
                    Dictionary<string, SkillLog> newDic = new Dictionary<string, SkillLog>();
                    // The first use of a skill starts at count 1 with that hit's damage, so later
                    // hits only add to it.
                    SkillLog newSkillLog = new SkillLog(1,item.Damage);
                    newDic.Add(item.Skill,newSkillLog);
                    damageMap.Add(item.Attacker,newDic);
                }
                else
                {
                    Dictionary<string, SkillLog> curDic = damageMap[item.Attacker];
                    if (!curDic.ContainsKey(item.Skill))
                    {
                        SkillLog newSkillLog = new SkillLog(1,item.Damage);
                        curDic.Add(item.Skill,newSkillLog);
                    }
                    else
                    {
                        // The damage and the use count grow together. Three hits of 40 end as
                        // Damage 120, UsedCount 3.
                        curDic[item.Skill].Damage += item.Damage;
                        curDic[item.Skill].UsedCount++;
                    }
                }

                //regular log info
                if (item.Attacker.tag == GameDef.Party1Tag)
                {
                    totalStatsInfoForTeam1.Add(item.ToString());
                }
                else
                {
                    // Every attacker not tagged Party1Tag, whatever its tag, is listed under Team
                    // 2.
                    totalStatsInfoForTeam2.Add(item.ToString());
                }
            }
            //total stat analysis
            List<KeyValuePair<UnitController, Dictionary<string, SkillLog>>> sortedDamageMaps = damageMap.ToList();
            // The comparison is reversed (pair2 against pair1) to sort in descending order: units
            // totalling 300 and 500 come out 500 first. Each comparison recomputes both totals.
            sortedDamageMaps.Sort((pair1,pair2) => GetUnitTotalDamage(pair2).CompareTo(GetUnitTotalDamage(pair1)));
            foreach (var damageMapPair in sortedDamageMaps)
            {
                int total = 0;
                foreach (var skillPair in damageMapPair.Value)
                {
                    total += skillPair.Value.Damage;
                }
                // PHP is multiplied by 100 for display, so a value of 0.42 prints as "HP: 42.0%".
                string perCharInfo = "|" + damageMapPair.Key.gameObject.name + "|" + total +"|HP: "
                                     + (damageMapPair.Key.Data.PHP*100).ToString("0.0") + "%|";
                //details lists
                List<KeyValuePair<string, SkillLog>> sortedSkillLogs = damageMapPair.Value.ToList();
                // Skills are also sorted by damage in descending order, so each unit's heaviest
                // skill is listed first.
                sortedSkillLogs.Sort((pair1,pair2) => pair2.Value.Damage.CompareTo(pair1.Value.Damage));
                foreach (var skillPair in sortedSkillLogs)
                {
                    // Each skill line reads "name:damage [uses]|". For example, a skill used 3
                    // times for 120 damage gives "name:120 [3]|".
                    perCharInfo += "\n" + skillPair.Key + ":" + skillPair.Value.Damage + " [" + skillPair.Value.UsedCount +"]|";
                }
                perCharInfo += "\n---------------------------------------------------------------";
                unitStatsInfo.Add(perCharInfo);
            }

            //idle and disabled stat
            string idleInfo = string.Empty;
            // Built from oriUnits rather than from the log, so units that never dealt damage still
            // appear here.
            foreach (var unit in oriUnits)
            {
                idleInfo += "|" + unit.gameObject.name + ":" + unit.NoSkillTime.ToString("0.0");
            }
            // Same format as the idle line, using DisabledTime instead of NoSkillTime.
            string disabledInfo = string.Empty;
            foreach (var unit in oriUnits)
            {
                disabledInfo += "|" + unit.gameObject.name + ":" + unit.DisabledTime.ToString("0.0");
            }
            // Fixed section order: winner, team 1 rows, team 2 rows, per-unit ranking, idle times,
            // disabled times.
            List<string> saveList = new List<string>();
            saveList.Add("Winner:" + winner);
            saveList.Add("Team1 Stats:");
            saveList.AddRange(totalStatsInfoForTeam1);
            saveList.Add("Team2 Stats:");
            saveList.AddRange(totalStatsInfoForTeam2);
            saveList.Add("Per unit stats:");
            saveList.Add("---------------------------------------------------------------");
            saveList.AddRange(unitStatsInfo);
            saveList.Add("Idle Info:");
            saveList.Add(idleInfo);
            saveList.Add("Disabled Info:");
            saveList.Add(disabledInfo);
            saveList.Add("\n");
            // WriteAllLines replaces any earlier content in the file, including summaries appended
            // by LogWin or LogLose.
            System.IO.File.WriteAllLines(filePath, saveList.ToArray());
            // Clearing here means a second call without new LogBattle calls writes empty team and
            // unit sections.
            _battleLogs.Clear();
        }
        /// <summary>
        /// Appends a defeat summary covering stage, wave, player prefab id, level and reborn count,
        /// plus the time since BattleStartTime. It starts with a newline so it begins its own line
        /// after the report.
        /// </summary>
        public static void LogLose(int wave)
        {
            float timeUsed = Time.realtimeSinceStartup - GameManager.BattleMgr.BattleStartTime;
            string statInfo = "\n***Defeat***" +
                              "|STAGE:" + GameManager.Instance.CurBattleStage +
                              "|WAVE:" + wave + "|Player:" + GameManager.BattleMgr.Player.Data.PrefId +
                              "|LEVEL:" + GameManager.Instance.PlayerData.Player.Level +
                              "|REBORN:" + GameManager.Instance.PlayerData.Player.Reborn;
                
            // The aid unit's level and reborn count are added only when the current stage's data
            // has NeedAid set.
            if (GameManager.Instance.PlayerData.GetStageDataByIndex(GameManager.Instance.CurBattleStage).NeedAid)
            {
                UnitData aidData = GameManager.Instance.PlayerData.Aid;
                statInfo += "---------------------------" + "|PLEVEL:" + aidData.Level + "|PREBORN:" +
                            aidData.Reborn;
            }
            statInfo += "|TIME:" + timeUsed.ToString("0.0");
            string filePath = Application.dataPath + "/battle_logs.txt";
            File.AppendAllText(filePath, statInfo);
        }
        /// <summary>
        /// Same fields and aid rule as LogLose. Only the leading marker "|Win" differs, so the two
        /// kinds of line can be told apart in the file.
        /// </summary>
        public static void LogWin(int wave)
        {
            float timeUsed = Time.realtimeSinceStartup - GameManager.BattleMgr.BattleStartTime;
            string statInfo = "\n|Win" +
                              "|STAGE:" + GameManager.Instance.CurBattleStage +
                              "|WAVE:" + wave + "|Player:" + GameManager.BattleMgr.Player.Data.PrefId +
                              "|LEVEL:" + GameManager.Instance.PlayerData.Player.Level +
                              "|REBORN:" + GameManager.Instance.PlayerData.Player.Reborn;
                
            if (GameManager.Instance.PlayerData.GetStageDataByIndex(GameManager.Instance.CurBattleStage).NeedAid)
            {
                UnitData aidData = GameManager.Instance.PlayerData.Aid;
                statInfo += "---------------------------" + "|PLEVEL:" + aidData.Level + "|PREBORN:" +
                            aidData.Reborn;
            }
            statInfo += "|TIME:" + timeUsed.ToString("0.0");
            string filePath = Application.dataPath + "/battle_logs.txt";
            File.AppendAllText(filePath, statInfo);
        }
    }
}
