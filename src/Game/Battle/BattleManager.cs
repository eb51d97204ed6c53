/*
 * Runs one battle scene as a string-keyed state machine. Start registers the state functions,
 * loads battle resources and moves to SLoadingResources; after that Update calls
 * StateProcess.Update every frame, and each state function returns the name of the state to run
 * next. The usual path is loading, flash-in, an optional tutorial, wave generation, battle and
 * result; in Continue mode SContinueWin and SContinueLose rebuild the teams and move on to the
 * next stage instead of ending. Every state shares the party lists, and RemoveUnit changes them
 * and starts SResult as soon as either side is empty. Wave data comes from GetWaveData and depends
 * on BattleMode.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

namespace Game
{
    /// <summary>
    /// Start has to run before the first Update that matters, because RegisterStateFunctions is
    /// what gives _stateProcess its states. Until Start resets it to SLoadingResources, the machine
    /// idles in SNone.
    /// </summary>
    public class BattleManager : MonoBehaviour
    {
        public GameObject EnvRoot;
        [AdvancedInspector.Group("Debug", 1.0f, 0.5f, 0.0f)]public bool DebugNoCD;
        [AdvancedInspector.Group("Debug")]public bool DebugTimeScale;
        /// <summary>
        /// Update applies this value every frame, but only in debug builds with DebugTimeScale set.
        /// It is written after the slow-motion restore, so it overrides TimeSlow.
        /// </summary>
        [AdvancedInspector.Group("Debug")]public float TimeScale = 1.0f;
        [AdvancedInspector.Group("Debug")]public bool DebugNoDamage;
        [AdvancedInspector.Group("Debug")]public bool ShowUnitState;
        [AdvancedInspector.Group("Debug")]public bool ShowAttackRange;
        /// <summary>
        /// When this is set at Start, an arc is taken from the UI cache. Once resources are ready,
        /// Update draws it around the Player as a full 360-degree circle with radius TestDistance.
        /// </summary>
        [AdvancedInspector.Group("Debug")]public bool ShowTestDistance;
        [AdvancedInspector.Group("Debug")]public float TestDistance = 10;
        /// <summary>
        /// Each time SWaveGenerate is entered, BattleWave is overwritten with DebugWaveCount.
        /// </summary>
        [AdvancedInspector.Group("Debug")]public bool DebugWave;
        [AdvancedInspector.Group("Debug")]public int DebugWaveCount;
        [AdvancedInspector.Group("Debug")]public int PlayerDamageDebug;
        /// <summary>
        /// Only assigned in Start, and only when ShowTestDistance is on; Update checks it for null.
        /// </summary>
        protected UIArcArea _testArcArea;

        /// <summary>
        /// One damage event. The timestamp comes from real time at construction, so slow motion
        /// does not stretch it.
        /// </summary>
        public class LogItem
        {
            public UnitController Attacker;
            public UnitController Receiver;
            public string Skill;
            public int Damage;
            public float LogTime;

            public LogItem(UnitController attacker, UnitController receiver, string skill,int damage)
            {
                Attacker = attacker;
                Receiver = receiver;
                Skill = skill;
                Damage = damage;
                LogTime = Time.realtimeSinceStartup;
            }

            public override string ToString()
            {
                // Damage is cast to float before dividing so the result is not truncated to zero
                // by integer division. For example, 250 damage against a MaxHP of 1000 gives 0.25,
                // which becomes 25 after the multiply.
                float percent = (float)Damage / Receiver.Data.MaxHP;
                percent *= 100;
                // Measured from BattleStartTime. That value is reset whenever a Continue stage
                // changes or is lost, so times are relative to the current stage.
                float batttleElapse = LogTime - GameManager.BattleMgr.BattleStartTime;
                // Produces a pipe-separated row. With the numbers above at 12.34 s it reads like
                // "|12.3s|attacker -> receiver|skill|250|25.0%|".
                string str = "|" + batttleElapse.ToString("0.0") + "s|" + Attacker.gameObject.name + " -> " + Receiver.gameObject.name + "|" + Skill +"|" + Damage + "|" + percent.ToString("0.0") + "%|";
                return str;
            }
        }

        /// <summary>
        /// Holds a use count and a damage total for one skill. Nothing in this class updates it.
        /// </summary>
        public class SkillLog
        {
            public int UsedCount;
            public int Damage;

            public SkillLog(int count,int damage)
            {
                UsedCount = count;
                Damage = damage;
            }
        }
        public BattleCamera CameraController;
        public GameObstacle Bounds;
        public Transform Team1Slots;
        public Transform Team2Slots;
        /// <summary>
        /// Holds the registered state functions. CurBool, Flag and CurStateElapsedTime on it are
        /// what the states use to sequence their own steps.
        /// </summary>
        protected StateProcess _stateProcess = new StateProcess(false);
        public string BGM = string.Empty;

        public EBattleMode BattleMode;
        /// <summary>
        /// Zero-based index into GetWaveData(). The UI always shows BattleWave + 1, so index 0
        /// appears as wave 1.
        /// </summary>
        public int BattleWave = 0;
        public List<UnitWave> Waves;
        /// <summary>
        /// Party 1 source used only in Single mode.
        /// </summary>
        public List<UnitData> DebugTeam1 = new List<UnitData>();

        public bool InTutorial;
        /// <summary>
        /// Taken from real time. InitBattle sets it, and SContinueWin and SContinueLose reset it
        /// for each new stage.
        /// </summary>
        protected float _battleStartTime = 0;
        public StateProcess StateProcess { get { return _stateProcess;} }
        protected bool _battleFinished;
        public bool BattleFinished { get { return _battleFinished; } }
        public float BattleStartTime
        {
            get { return _battleStartTime; }
        }

        /// <summary>
        /// Team-1 units still in the fight. The public field and Party1 are the same list.
        /// RemoveUnit takes units out, and an empty list counts as a loss.
        /// </summary>
        public List<UnitController> mParty1 = new List<UnitController>();
        public List<UnitController> Party1 { get { return mParty1; } }

        public UnitController Player
        {
            get
            {
                //先尝试找已经出场的玩家
                for(int i = 0;i < mOriUnits.Count;i++)
                {
                    UnitController unit = mOriUnits[i];
                    // First choice is a living Player-type unit. mOriUnits can still hold dead
                    // units, so IsDead has to be checked.
                    if (unit.ControlType == UnitController.EType.Player && !unit.IsDead)
                        return unit;
                }
                //再尝试找即将出场的玩家
                if (mParty1.Count > 0)
                    return mParty1[0];
                //还找不到，debug下再找一次
                for (int i = 0; i < mOriUnits.Count; i++)
                {
                    // Last fallback: accepts a Player-type unit even if it is dead. This only
                    // happens when no living player exists and party 1 is empty.
                    UnitController unit = mOriUnits[i];
                    if (unit.ControlType == UnitController.EType.Player)
                        return unit;
                }
                // Reached only when mOriUnits holds no Player-type unit and mParty1 is empty.
                Debug.LogError("can't find proper player in the battle!");
                return null;
            }
        }

        public List<UnitController> mParty2 = new List<UnitController>();
        public List<UnitController> Party2
        {
            get
            {
                return mParty2;
            }
        }

        /// <summary>
        /// Every active unit on both sides. RemoveUnit removes from it together with the party
        /// lists.
        /// </summary>
        protected List<UnitController> mAllUnits = new List<UnitController>();
        public List<UnitController> AllUnits
        {
            get
            {
                return mAllUnits;
            }
        }

        /// <summary>
        /// Every unit spawned in the current stage. RemoveUnit does not touch it, so dead units
        /// stay in it. It is pruned only in SContinueWin and cleared on a lose or a re-init, and
        /// SContinueLose destroys everything in it.
        /// </summary>
        protected List<UnitController> mOriUnits = new List<UnitController>();
        public List<UnitController> OriUnits
        {
            get
            {
                return mOriUnits;
            }
        }

        /// <summary>
        /// How long SResult pauses, in seconds, after the last enemy falls.
        /// </summary>
        protected float _waitTime;
        /// <summary>
        /// The scale last passed to TimeSlow. Update divides by it to turn scaled deltaTime back
        /// into real seconds.
        /// </summary>
        protected float _timeScale;

        /// <summary>
        /// Becomes true when the resource load callback fires, or at once in DebugResourceCache
        /// mode. SLoadingResources waits on it.
        /// </summary>
        protected bool _resourceInited;
        public bool BattleInited { get { return _resourceInited; } 
            set
            {
                _resourceInited = false;
            }
        }
        /// <summary>
        /// 战斗初始化
        /// </summary>
        void InitBattle()
        {
            GameManager.Instance.OnBattleLevelLoaded(this);
            InitPlayer();
            BattleUIManager.Instance.Init();
            SetAutoUI();
            // Passing -1 asks for a random wait. _deliverCount was zeroed in InitResources, so
            // this first wait is 8 to 14 seconds, unless the stage-0 rule in ResetBonusCounter
            // sets it to zero.
            ResetBonusCounter(-1);
            _battleStartTime = Time.realtimeSinceStartup;
            BattleLog.Reset();

            
            _battleFinished = false;
            BattleWave = 0;
            // Shows wave 1 of the total. It reads GetWaveData, which depends on BattleMode and the
            // current stage.
            BattleUIManager.Instance.BattleOption.SetWave(1, GetWaveData().Count);
            Shader.WarmupAllShaders();

            System.TimeSpan timeSpan;
            // The battery bonus in SBattle is allowed only when the player data reports a battery
            // available and the mode is not Practice.
            _canUseBattery = GameManager.Instance.PlayerData.CheckBatteryAvailable(out timeSpan) && BattleMode != EBattleMode.Practice;

            // The tutorial spawns its only wave straight onto Team2Slots here. Other battles
            // pre-create every wave hidden, and SWaveGenerate later places them.
            if (InTutorial)
            {
                List<UnitData> party2 = GetParty2Datas(0);
                for (int i = 0; i < party2.Count; i++)
                {
                    UnitData data = party2[i];
                    //根据不同的单位
                    //创建不同的controller
                    string controllerName = "C" + data.PrefId;
                    // Prefabs are found by name: a PrefId of X loads "Controllers/CX".
                    GameObject gControllerPref = Resources.Load("Controllers/" + controllerName) as GameObject;
                    ControllerSlot slog = GameObject.Instantiate(gControllerPref).GetComponent<ControllerSlot>();
                    slog.gameObject.tag = GameDef.Party2Tag;
                    slog.Type = UnitController.EType.AI;
                    // Slots are collected in child order. Index i is the default, and PosIndex
                    // overrides it. slots[i] is read first in either case, so Team2Slots needs at
                    // least as many children as the wave has units.
                    List<Transform> slots = new List<Transform>();
                    foreach (Transform child in Team2Slots)
                        slots.Add(child);
                    Vector3 pos = slots[i].position;
                    if (data.PosIndex >= 0)
                    {
                        pos = slots[data.PosIndex].position;
                    }
                    // Height is forced to 0, so only the slot's x and z count.
                    slog.transform.position = new Vector3(pos.x, 0, pos.z);
                    UnitController controller = slog.Init(data);

                    controller.transform.rotation = Quaternion.LookRotation(Vector3.left);

                    mParty2.Add(controller);

                    mAllUnits.Add(controller);
                    mOriUnits.Add(controller);

                    controller.gameObject.tag = GameDef.Party2Tag;
                    controller.Visual.gameObject.tag = GameDef.Party2Tag;
                    // Stays idle in EMode.None until SWaveGenerate sets party 2 to Auto, one
                    // second after placement.
                    controller.SetMode(UnitController.EMode.None);
                }
            }
            else
            {
                PreInitEnemies();
            }
        }

        /// <summary>
        /// Zeroes the bonus counter and registers this manager with GameManager before loading.
        /// InitBattle runs from the load callback, or right away when DebugResourceCache skips
        /// loading.
        /// </summary>
        void InitResources()
        {
            _resourceInited = false;
            ResourceCache.Create();

            _deliverCount = 0;
            GameManager.Instance.SetBattleManager(this);

            if (!GameManager.Instance.DebugResourceCache)
            {
                ResourceCache.Instance.Load(GameTool.GetResourceMap(false, ResourceLinks.ESource.Battle, BattleMode), () =>
                {
                    _resourceInited = true;
                    InitBattle();
                }, true);
            }
            else
            {
                _resourceInited = true;
                InitBattle();
            }            
        }

        /// <summary>
        /// Names passed to Reset and returned by state functions have to match these keys exactly.
        /// The machine starts idle in SNone.
        /// </summary>
        void RegisterStateFunctions()
        {
            _stateProcess.RegisterState("SNone", new StateProcess.StateFunction(SNone));
            _stateProcess.RegisterState("SBattle", new StateProcess.StateFunction(SBattle));
            _stateProcess.RegisterState("SLoadingResources", new StateProcess.StateFunction(SLoadingResources));
            _stateProcess.RegisterState("SResult", new StateProcess.StateFunction(SResult));
            _stateProcess.RegisterState("STutorial", new StateProcess.StateFunction(STutorial));
            _stateProcess.RegisterState("SBattleFlashIn", new StateProcess.StateFunction(SBattleFlashIn));
            _stateProcess.RegisterState("SContinueWin", new StateProcess.StateFunction(SContinueWin));
            _stateProcess.RegisterState("SContinueLose", new StateProcess.StateFunction(SContinueLose));
            _stateProcess.RegisterState("SWaveGenerate", new StateProcess.StateFunction(SWaveGenerate));

            _stateProcess.Reset("SNone");
        }
        
        /// <summary>
        /// Continue-mode loss. It boosts the aid unit or the player, destroys every unit, reloads
        /// resources, and then rebuilds party 1 and wave 0 of the same stage before going back to
        /// SBattle.
        /// </summary>
        public string SContinueLose(StateProcess owner)
        {
            if (owner.Flag(0))
            {
                if (RenderSettings.skybox != null && RenderSettings.skybox.name == "skybox1")
                    RenderSettings.skybox = null;

                BattleLog.LogLose(BattleWave);

                // Whether the current stage uses an aid partner.
                bool needAid = GameManager.Instance.PlayerData.GetStageDataByIndex(GameManager.Instance.CurBattleStage).NeedAid;

                // The aid is boosted only if its level is not above the player's and it has been
                // reborn fewer than 3 times. Otherwise the player is boosted.
                if (needAid && GameManager.Instance.PlayerData.Aid.Level <= GameManager.Instance.PlayerData.Player.Level && GameManager.Instance.PlayerData.Aid.Reborn < 3)
                {
                    // At REBORN_LEVEL the aid gains a rebirth and refreshes its data. Below that
                    // it gains 10 levels, so for example 20 becomes 30.
                    if (GameManager.Instance.PlayerData.Aid.Level >= UnitData.REBORN_LEVEL)
                    {
                        GameManager.Instance.PlayerData.Aid.Reborn++;
                        GameManager.Instance.PlayerData.Aid.RefreshDataPref();
                    }
                    else
                    {
                        GameManager.Instance.PlayerData.Aid.Level += 10;
                    }
                }
                else if (GameManager.Instance.PlayerData.Player.Level >= UnitData.REBORN_LEVEL && GameManager.Instance.PlayerData.Player.Reborn < 3)
                {
                    GameManager.Instance.PlayerData.Player.Reborn++;
                    GameManager.Instance.PlayerData.Player.RefreshDataPref();
                }
                else
                {
                    // The fallback is +5 player levels, e.g. 12 to 17. This also applies to a
                    // player at REBORN_LEVEL who has already been reborn 3 times.
                    GameManager.Instance.PlayerData.Player.Level += 5;
                }
                


                // Uses mOriUnits so that units already removed by RemoveUnit, including the dead,
                // are destroyed as well.
                foreach (UnitController unit in this.mOriUnits)
                {
                    unit.Destroy(UnitController.EDestroy.ContinuesLose);
                }

                ResourceCache.Instance.Clear();//做reborn重刷资源用
                
                _battleFinished = false;

                mParty1.Clear();
                mParty2.Clear();
                mAllUnits.Clear();
                mOriUnits.Clear();
                BattleWave = 0;

                // The callback unloads unused assets and then raises flag 1. The CurBool[1] block
                // below waits for that before building anything.
                ResourceCache.Instance.Load(GameTool.GetResourceMap(false, ResourceLinks.ESource.Battle, BattleMode), () =>
                {
                    Resources.UnloadUnusedAssets();
                    owner.Flag(1);
                }, true);
                _battleStartTime = Time.realtimeSinceStartup;
                BattleLog.Reset();
            }

            if (owner.CurBool[1])
            {
                // Flag(2) makes the rebuild run only once, even though the state is called every
                // frame.
                if (owner.Flag(2))
                {
                    List<Transform> slots = new List<Transform>();
                    foreach (Transform child in Team1Slots)
                        slots.Add(child);

                    // Slot positions are read first, and only then is the slot group hidden.
                    Team1Slots.gameObject.SetActive(false);

                    //创建1队
                    List<UnitData> party1 = GetParty1Datas();
                    for (int i = 0; i < party1.Count; i++)
                    {
                        UnitData data = party1[i];
                        //根据不同的单位
                        //创建不同的controller
                        string controllerName = "C" + data.PrefId;
                        GameObject gControllerPref = Resources.Load("Controllers/" + controllerName) as GameObject;
                        ControllerSlot slog = GameObject.Instantiate(gControllerPref).GetComponent<ControllerSlot>();
                        slog.gameObject.tag = GameDef.Party1Tag;
                        // Only the first entry of the party data becomes the player-controlled
                        // unit. The rest are AI.
                        if (i == 0)
                        {
                            slog.Type = UnitController.EType.Player;
                        }
                        else
                        {
                            slog.Type = UnitController.EType.AI;
                        }
                        Vector3 pos = slots[i].position;
                        if (data.PosIndex >= 0)
                        {
                            pos = slots[data.PosIndex].position;
                        }
                        slog.transform.position = new Vector3(pos.x, 0, pos.z);
                        UnitController controller = slog.Init(data);
                        // The tutorial faces party 1 along +x. Normal battles face -z.
                        if (InTutorial)
                        {
                            controller.transform.rotation = Quaternion.LookRotation(Vector3.right);
                        }
                        else
                        {
                            controller.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
                        }
                        mParty1.Add(controller);

                        mAllUnits.Add(controller);
                        mOriUnits.Add(controller);

                        controller.gameObject.tag = GameDef.Party1Tag;
                        controller.Visual.gameObject.tag = GameDef.Party1Tag;


                    }
                    // Here every party-1 unit, the player included, is put in Auto. InitPlayer
                    // gives the player EMode.Player instead.
                    foreach (UnitController unit in this.mParty1)
                    {
                        unit.SetMode(UnitController.EMode.Auto);
                    }
                    // Wave 0 is spawned directly on Team2Slots in Auto mode. This path skips the
                    // pre-created enemies and SWaveGenerate.
                    List<UnitData> party2 = this.GetWaveData()[this.BattleWave].Units;
                    {
                        List<Transform> slots2 = new List<Transform>();
                        foreach (Transform child in Team2Slots)
                            slots2.Add(child);
                        for (int i = 0; i < party2.Count; i++)
                        {
                            UnitData data = party2[i];
                            string controllerName = "C" + data.PrefId;
                            GameObject gControllerPref = Resources.Load("Controllers/" + controllerName) as GameObject;
                            ControllerSlot slog = GameObject.Instantiate(gControllerPref).GetComponent<ControllerSlot>();
                            slog.gameObject.tag = GameDef.Party2Tag;
                            slog.Type = UnitController.EType.AI;
                            Vector3 pos = slots2[i].position;
                            if (data.PosIndex >= 0)
                            {
                                pos = slots2[data.PosIndex].position;
                            }
                            slog.transform.position = new Vector3(pos.x, 0, pos.z);
                            UnitController controller = slog.Init(data);

                            controller.transform.rotation = Quaternion.LookRotation(Vector3.left);
                            mParty2.Add(controller);

                            mAllUnits.Add(controller);
                            mOriUnits.Add(controller);

                            controller.gameObject.tag = GameDef.Party2Tag;
                            controller.Visual.gameObject.tag = GameDef.Party2Tag;
                            controller.SetMode(UnitController.EMode.Auto);
                        }
                        return "SBattle";
                    }
                }
            }

            return "SContinueLose";
        }
        /// <summary>
        /// Continue-mode wave win. It heals and refreshes the party, advances the wave or stage,
        /// removes the old enemies (and the aid partner when it leaves), loads the next units, and
        /// spawns them once loading is done.
        /// </summary>
        public string SContinueWin(StateProcess owner)
        {
            if (owner.Flag(0))
            {
                if (RenderSettings.skybox != null && RenderSettings.skybox.name == "skybox1")
                    RenderSettings.skybox = null;

                // Read before BattleWave is incremented, so this is the wave that was just
                // cleared.
                List<UnitData> party2 = this.GetWaveData()[this.BattleWave].Units;

                bool hadDrop = false;
                // A single DropHeart unit in the cleared wave is enough to heal to full every unit
                // still listed in mOriUnits.
                foreach (UnitData battleWaveData in party2)
                {
                    if (battleWaveData.DropHeart)
                    {
                        hadDrop = true;
                        break;
                    }
                }

                //每一波结束后，我方恢复血量
                foreach (UnitController unit in this.mOriUnits)
                {
                    // Party-1 skills are refreshed after every cleared wave, whether or not a
                    // heart dropped.
                    if (unit.tag == GameDef.Party1Tag)
                    {
                        unit.Data.SkillMgr.RefreshSkills();
                    }

                    if (hadDrop)
                    {
                        unit.AddHP(unit, "Continue", unit.Data.MaxHP);
                    }

                }
                // The wave count is taken before the increment. Afterwards GetWaveData may refer
                // to the next stage.
                int tmpWave = GetWaveData().Count;
                BattleWave++;
                bool isNextAid = false;
                bool isNextLeave = false;
                // All waves of the stage are cleared, so the stage ends and CurBattleStage moves
                // forward.
                if (BattleWave >= tmpWave)
                {
                    BattleLog.LogWin(BattleWave);

                    bool needAidNow = GameManager.Instance.PlayerData.GetStageDataByIndex(GameManager.Instance.CurBattleStage).NeedAid;
                    // Both lookups use the old stage index, so the next stage's aid setting is
                    // read before the increment.
                    bool needAidNext = GameManager.Instance.PlayerData.GetStageDataByIndex(GameManager.Instance.CurBattleStage+1).NeedAid;

                    // isNextAid marks a move from a stage without aid into one with aid.
                    // isNextLeave marks the opposite. When both stages agree, both flags are
                    // false.
                    isNextAid = (!needAidNow && needAidNext);
                    isNextLeave = (needAidNow && !needAidNext);

                    GameManager.Instance.CurBattleStage++;
                    if (GameManager.Instance.CurBattleStage == 81)
                        Debug.Break();
                    // Back to wave 0. From here on, GetWaveData returns the new stage's waves.
                    BattleWave = 0;
                    _battleStartTime = Time.realtimeSinceStartup;
                    //下一关、刷新玩家的技能
                    foreach (UnitController unit in this.mOriUnits)
                    {
                        if (unit.tag == GameDef.Party1Tag)
                        {
                            unit.Data.SkillMgr.RefreshSkills();
                            if (unit.ControlType == UnitController.EType.AI)
                            {
                                unit.SetMode(UnitController.EMode.Auto);
                            }
                            if (unit.ControlType == UnitController.EType.Player)
                            {
                                // A dead player at a stage change turns the win into a Continue
                                // loss. That returns before any cleanup or loading below.
                                if (unit.IsDead)
                                    return "SContinueLose";
                            }
                            // At a stage change, every party-1 unit is healed to full.
                            unit.AddHP(unit, "Continue", unit.Data.MaxHP);
                        }
                    }
                    BattleLog.Reset();
                }
                BattleUIManager.Instance.BattleOption.SetWave(BattleWave + 1, GetWaveData().Count);

                // Past the last stage nothing is spawned, and the state keeps returning itself.
                if (GameManager.Instance.CurBattleStage > GameManager.Instance.StageCount - 1)
                {
                    return "SContinueWin";
                }


                //清敌人
                List<UnitController> deletedList = new List<UnitController>();
                // Units are collected first and removed in a second loop, because removing from
                // mOriUnits inside this foreach would throw.
                foreach (UnitController unit in this.mOriUnits)
                {
                    //有敌人的情况下
                    if (unit.tag == GameDef.Party2Tag)
                    {
                        deletedList.Add(unit);
                    }
                    if (isNextLeave)
                    {
                        if (unit.tag == GameDef.Party1Tag)
                        {
                            // When leaving aid stages, every party-1 unit except the player is
                            // removed from the lists and destroyed.
                            if (unit != GameManager.BattleMgr.Player)
                            {
                                deletedList.Add(unit);
                                mParty1.Remove(unit);
                                mAllUnits.Remove(unit);
                            }
                        }
                    }
                }
                foreach (UnitController deadUnit in deletedList)
                {
                    this.mOriUnits.Remove(deadUnit);
                    if (isNextLeave)
                    {
                        deadUnit.Destroy(UnitController.EDestroy.ContinuesWinNoPartner);
                    }
                    else
                    {
                        deadUnit.Destroy(UnitController.EDestroy.ContinuesWin);
                    }
                    
                }

                // Buffs do not carry over into the next wave.
                foreach (UnitController unit in this.mParty1)
                {
                    unit.Data.BuffMgr.ClearBuff();
                }
                //创建下一批unit资源

                List<UnitData> nextLoad = GetWaveData()[this.BattleWave].Units;
                _nextUnits.Clear();
                foreach (UnitData data in nextLoad)
                {
                    _nextUnits.Add(data);
                }
                // The aid is added to the enemy spawn list. In the spawn loop below, matching its
                // PrefId tags it as party 1.
                if (isNextAid)
                {
                    _nextUnits.Add(GameManager.Instance.PlayerData.Aid);
                }
                ResourceLinks linkers = ResourceCache.Links;
                // Only the resources for the listed units are loaded. The callback raises flag 1
                // and shows party-1 visuals again.
                ResourceCache.Instance.Load(linkers.GetResourceMap(_nextUnits), () =>
                {
                    Resources.UnloadUnusedAssets();
                    owner.Flag(1);
                    foreach (UnitController unit in mParty1)
                    {
                        unit.Visual.gameObject.SetActive(true);
                    }
                }, false);
            }
            if (owner.CurBool[1])
            {
                if (owner.Flag(2))
                {
                    List<Transform> slots2 = new List<Transform>();
                    foreach (Transform child in Team2Slots)
                        slots2.Add(child);

                    //创建下一波
                    for (int i = 0; i < this._nextUnits.Count; i++)
                    {
                        UnitData data = _nextUnits[i];
                        string controllerName = "C" + data.PrefId;
                        GameObject gControllerPref = Resources.Load("Controllers/" + controllerName) as GameObject;
                        ControllerSlot slog = GameObject.Instantiate(gControllerPref).GetComponent<ControllerSlot>();
                        string tag = string.Empty;
                        // Any unit whose PrefId equals the aid's becomes party 1, but only while
                        // an aid unit is set (AidUnit >= 0). Every other unit joins party 2.
                        if (GameManager.Instance.PlayerData.AidUnit >= 0)
                        {
                            if (GameManager.Instance.PlayerData.Aid.PrefId == data.PrefId)
                            {
                                tag = GameDef.Party1Tag;
                            }
                            else
                            {
                                tag = GameDef.Party2Tag;
                            }
                        }
                        else
                        {
                            tag = GameDef.Party2Tag;
                        }
                        slog.gameObject.tag = tag;
                        slog.Type = UnitController.EType.AI;
                        // The aid was appended last, so it takes the slot after the wave's units
                        // unless its PosIndex says otherwise.
                        Vector3 pos = slots2[i].position;
                        if (data.PosIndex >= 0)
                        {
                            pos = slots2[data.PosIndex].position;
                        }
                        slog.transform.position = new Vector3(pos.x, 0, pos.z);
                        UnitController controller = slog.Init(data);

                        controller.transform.rotation = Quaternion.LookRotation(Vector3.left);

                        if (tag == GameDef.Party1Tag)
                            mParty1.Add(controller);
                        else
                            mParty2.Add(controller);

                        mAllUnits.Add(controller);
                        mOriUnits.Add(controller);

                        controller.gameObject.tag = tag;
                        controller.Visual.gameObject.tag = tag;
                        controller.SetMode(UnitController.EMode.Auto);
                    }

                    // AI partners are put back in Auto. The player's mode is left alone.
                    foreach (UnitController unit in this.mParty1)
                    {
                        if (unit.ControlType == UnitController.EType.AI)
                        {
                            unit.SetMode(UnitController.EMode.Auto);
                        }
                    }
                    return "SBattle";
                }
            }

            return "SContinueWin";
        }

        /// <summary>
        /// True once the bonus has been shown for the current counter period. ResetBonusCounter
        /// clears it.
        /// </summary>
        protected bool _bonusDelivered;
        /// <summary>
        /// Seconds after _lastDeliverTime before SBattle starts checking skill counts.
        /// </summary>
        protected float _deliverWaitTime;
        /// <summary>
        /// How many times the counter has been reset. Each reset lengthens the next random wait.
        /// </summary>
        protected int _deliverCount;
        /// <summary>
        /// Decided once in InitBattle. When false, SBattle never offers the bonus.
        /// </summary>
        protected bool _canUseBattery;

        /// <summary>
        /// Creates every wave's enemies up front, parked at (999, 0, 999) in EMode.None and then
        /// deactivated. They join no party list here, so RemoveUnit cannot count them until
        /// SWaveGenerate places them.
        /// </summary>
        protected void PreInitEnemies()
        {
            _preInitedEnemies.Clear();
            int wave = GetWaveData().Count;
            for (int i = 0; i < wave; i++)
            {
                // The outer index matches the wave index, which is how SWaveGenerate later finds a
                // wave's list through BattleWave.
                List<UnitData> party2 = GetParty2Datas(i);
                List<UnitController> singleWave = new List<UnitController>();
                for (int j = 0; j < party2.Count; j++)
                {
                    UnitData data = party2[j];
                    //根据不同的单位
                    //创建不同的controller
                    string controllerName = "C" + data.PrefId;
                    GameObject gControllerPref = Resources.Load("Controllers/" + controllerName) as GameObject;
                    ControllerSlot slog = GameObject.Instantiate(gControllerPref).GetComponent<ControllerSlot>();
                    slog.gameObject.tag = GameDef.Party2Tag;
                    slog.Type = UnitController.EType.AI;
                    slog.transform.position = new Vector3(999, 0, 999);

                    UnitController controller = slog.Init(data);
                    controller.gameObject.tag = GameDef.Party2Tag;
                    controller.Visual.gameObject.tag = GameDef.Party2Tag;
                    controller.SetMode(UnitController.EMode.None);

                    singleWave.Add(controller);
                }
                _preInitedEnemies.Add(singleWave);
            }

            foreach (List<UnitController> ls in _preInitedEnemies)
            {
                foreach (UnitController controller in ls)
                {
                    controller.gameObject.name = controller.gameObject.name + "_NOPOOL";
                    controller.Visual.gameObject.name = controller.Visual.gameObject.name + "_NOPOOL";
                    controller.gameObject.SetActive(false);
                    controller.Visual.gameObject.SetActive(false);
                }
            }
        }


        /// <summary>
        /// Time.time of the last ResetBonusCounter. It uses scaled time, unlike the battle clock.
        /// </summary>
        protected float _lastDeliverTime = -1;
        /// <summary>
        /// Real seconds of slow motion left. Zero or below means none is running.
        /// </summary>
        protected float _timeSlowDuration = -1;
        /// <summary>
        /// SBattle shows the bonus when the player's available skill count is at or below this
        /// number.
        /// </summary>
        protected int _skillMin = 1;

        /// <summary>
        /// Filled in SContinueWin's first step and spawned after its resource load finishes.
        /// </summary>
        protected List<UnitData> _nextUnits = new List<UnitData>();
        /// <summary>
        /// One list of pre-created enemies per wave, filled by PreInitEnemies and indexed by
        /// BattleWave.
        /// </summary>
        private List<List<UnitController>> _preInitedEnemies = new List<List<UnitController>>();

        /// <summary>
        /// Announces the wave at once, places its enemies after 2 seconds, and after more than one
        /// more second switches both sides to Auto and goes to SBattle.
        /// </summary>
        public string SWaveGenerate(StateProcess owner)
        {
            // This first-entry block uses flag 1. Flag 0 is kept for the placement step below.
            if (owner.Flag(1))
            {
                int wave = GetWaveData().Count;
                if(DebugWave)
                {
                    BattleWave = this.DebugWaveCount;
                }
                // With 3 waves: at BattleWave 0 or 1 a "wave n of 3" banner shows, and at
                // BattleWave 2 (the last) the ready animation plays.
                if (BattleWave + 1 == wave)
                { 
                    BattleUIManager.Instance.BattleReady.Play("BattleReady");
                    SoundManager.Play("audio_getready|Battle");
                }
                else  if (BattleWave + 1 < wave)
                {
                    BattleUIManager.Instance.BattleWave.gameObject.SetActive(true);
                    BattleUIManager.Instance.BattleWave.Activate(BattleWave + 1, wave);
                    SoundManager.Play("audio_info4|Battle");
                }

                //第二波以上，就判断一次
                if(BattleWave > 0)
                {
                    // From the second wave on, the counter restarts. Passing 0.1 sets threshold 6,
                    // so the bonus can appear almost at once if the player has 6 or fewer skills
                    // available.
                    _deliverCount = 0;
                    ResetBonusCounter(0.1f);
                }
            }
            // Nothing is placed until 2 seconds after entering the state, which leaves the banner
            // on screen.
            if (owner.CurStateElapsedTime < 2.0f)
                return "SWaveGenerate";

            if (owner.Flag(0))
            {
                BattleUIManager.Instance.BattleWave.gameObject.SetActive(false);
                // In the tutorial the enemies were spawned by InitBattle, so an empty list is
                // placed here.
                List<UnitController> store = InTutorial ? new List<UnitController>() : _preInitedEnemies[BattleWave];
                UnitController player = GameManager.BattleMgr.Player;
                float startAngle = 0;
                // If the player is right of the arena centre on x, the ring starts at 180 degrees;
                // otherwise it starts at 0.
                Vector3 dif = player.transform.position - GameManager.BattleMgr.Bounds.WorldBound.center;
                if(dif.x > 0)
                {
                    startAngle = 180;
                }
                else
                {
                    startAngle = 0;
                }
                // Gives one position per stored enemy around the Player. The list is indexed in
                // step with store.
                List<Vector3> posList = GameTool.GetSummonPos(this.Player, store.Count, startAngle, 20);

                for(int i = 0;i < store.Count;i++)
                {
                    UnitController preinitCt = store[i];
                    Vector3 pos = posList[i];
                    preinitCt.transform.position = new Vector3(pos.x, 0, pos.z);
                    preinitCt.transform.rotation = Quaternion.LookRotation(Vector3.left);
                    // The visual is moved together with its controller so it does not start away
                    // from it.
                    preinitCt.Visual.transform.position = new Vector3(pos.x, 0, pos.z);
                    preinitCt.gameObject.SetActive(true);
                    preinitCt.Visual.gameObject.SetActive(true);
                    mParty2.Add(preinitCt);
                    mAllUnits.Add(preinitCt);
                    mOriUnits.Add(preinitCt);
                    preinitCt.LookAtPos(player.transform.position);
                    GameTool.ReleaseEffectAt("eft_appear_red|Battle", preinitCt.Visual.CenterSlot.position);
                    if(preinitCt.Data.UseEmote)
                    {
                        preinitCt.Visual.ShowEmotion(UnitVisual.EEmotion.Provoke, true, true);
                        preinitCt.Visual.PlayProvokeSound();
                    }
                    // Enemies stay passive until the one-second step below sets Auto.
                    preinitCt.SetMode(UnitController.EMode.None);
                }
            }

            if (owner.CurBool[0])
            {
                // Auto starts only after more than one second has passed relative to
                // owner.LastFlagTime.
                if(owner.CurStateElapsedTime - owner.LastFlagTime > 1)
                {
                    foreach (UnitController unit in this.mParty2)
                    {
                        unit.SetMode(UnitController.EMode.Auto);
                    }
                    foreach (UnitController unit in this.mParty1)
                    {
                        if (unit.ControlType == UnitController.EType.AI)
                        {
                            unit.SetMode(UnitController.EMode.Auto);
                        }
                    }
                    return "SBattle";
                }
            }

            return "SWaveGenerate";
        }

        public string SNone(StateProcess owner)
        {
            return "SNone";
        }
        /// <summary>
        /// Starts a new bonus period. A negative waitTime gives a random wait that grows with each
        /// delivery: with _deliverCount 2 it is 8–14 + 2 × 6–9, so 20 to 32 seconds. A non-negative
        /// waitTime is used as is, and the threshold becomes 6.
        /// </summary>
        public void ResetBonusCounter(float waitTime = -1)
        {
            _bonusDelivered = false;
            // The integer Random.Range excludes its maximum, so this is 2 or 3.
            _skillMin = Random.Range(2, 4);
            _lastDeliverTime = Time.time;
            if(waitTime < 0)
            {
                _deliverWaitTime = Random.Range(8f, 14f) + _deliverCount * UnityEngine.Random.Range(6f, 9f);
            }
            else
            {
                _deliverWaitTime = waitTime;
                _skillMin = 6;
            }
            
            // On the first reset in a stage-0 battle, the check runs at once with threshold 2,
            // whatever was chosen above.
            if(_deliverCount == 0 && GameManager.Instance.PlayerData.CurStage == 0)
            {
                _skillMin = 2;
                //第一次来的时候，优先考虑是否投放福利而非判定时间
                _deliverWaitTime = 0;
            }
            // Incremented last, so the first call always sees 0.
            _deliverCount++;
        }
        public string SBattle(StateProcess owner)
        {
            if(_canUseBattery && !_bonusDelivered && (Time.time - _lastDeliverTime >= _deliverWaitTime))
            {
                // Example: with _skillMin 3 and 2 skills available, the bonus opens once and stays
                // off until the next reset.
                int count = this.Player.Data.SkillMgr.AvailableSkillCount();
                if(count <= _skillMin)
                {
                    BattleUIManager.Instance.BattleBonus.Activate();
                    _bonusDelivered = true;
                }
            }

            //调试模式
            if(Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                // Only in the editor or a Windows player, a right click triggers the automatic
                // action.
                if(Input.GetMouseButtonDown(1))
                {
                    BattleUIManager.Instance.OnAutoAction();
                }
            }
            // Practice skill help starts 0.4 seconds into SBattle. Flag(0) makes it run once per
            // entry into the state.
            if(NeedSkillHelp && owner.CurStateElapsedTime > 0.4f)
            {
                if (owner.Flag(0))
                {
                    // Marks the skill pin at the tutorial index on the skill bar.
                    BattleUIManager.Instance.UISkillBar.SkillPins[GameManager.Instance.SkillTutorial].SetIdentifier(true);
                    // Expects at least one party-2 unit. It serves as the target for gestures 0, 1
                    // and 3.
                    UnitController partner = mParty2[0];
                    if(GameManager.Instance.SkillTutorial == 0)
                    {
                        TutorialUIManager.Instance.Pics.Activate("tutorial_attack", "TutorialPics/attack", () =>
                         {
                             owner.Flag(1);
                         });
                        TutorialUIManager.Instance.Guesture.ActivateTap(partner.transform.position, partner);
                    }
                    else if(GameManager.Instance.SkillTutorial == 1)
                    {
                        TutorialUIManager.Instance.Guesture.ActivateSwipe(partner);
                        TutorialUIManager.Instance.Pics.Activate("tutorial_slash", "TutorialPics/slash", () =>
                        {
                            owner.Flag(1);
                        });
                    }
                    else if(GameManager.Instance.SkillTutorial == 2)
                    {
                        TutorialUIManager.Instance.Guesture.ActivateSwipeRight(this.Player);
                        TutorialUIManager.Instance.Pics.Activate("tutorial_tap_ground", "TutorialPics/tap_ground",() =>
                        {
                            owner.Flag(1);
                        });
                    }
                    else if(GameManager.Instance.SkillTutorial == 3)
                    {
                        TutorialUIManager.Instance.Guesture.ActivateHold(partner.transform.position);
                        TutorialUIManager.Instance.Pics.Activate("tutorial_press", "TutorialPics/press_ground", () => 
                        {
                            owner.Flag(1);
                        });
                    }
                    else if(GameManager.Instance.SkillTutorial == 4)
                    {
                        //这个得手动点击
                        TutorialUIManager.Instance.Guesture.ActivateTap(this.Player.transform.position, this.Player);
                        TutorialUIManager.Instance.Pics.Activate("tutorial_awake", "TutorialPics/awake", () =>
                        {
                            owner.Flag(1);
                        }); 
                    }
                    else if(GameManager.Instance.SkillTutorial == 5)
                    {
                        // The double-tap target is 15 units to the player's left.
                        TutorialUIManager.Instance.Guesture.ActivateDoubleTap(this.Player.transform.position - Vector3.right * 15);
                        TutorialUIManager.Instance.Pics.Activate("tutorial_dash", "TutorialPics/dash", () =>
                        {
                            owner.Flag(1);
                        });
                    }
                }
            }

            return "SBattle";
        }

        /// <summary>
        /// Plays the entry effects and music after 1 second. After 2.5 seconds it goes to a
        /// tutorial or sets unit modes and moves to SWaveGenerate.
        /// </summary>
        public string SBattleFlashIn(StateProcess owner)
        {
            if(owner.CurStateElapsedTime > 1.0f)
            {
                if(owner.Flag(0))
                {
                    BattleUIManager.Instance.GlitchEffect.Active();
                    this.Player.Visual.DoBright(Color.white, 1, 0.2f, 0.2f);
                    GameTool.ReleaseEffectAt("eft_glitch_trail|Battle", this.Player.Visual.CenterSlot.position);

                    // The scene's BGM field wins. If it is empty, GameManager's battle music is
                    // used, and if both are empty no music starts.
                    if (!string.IsNullOrEmpty(this.BGM))
                        SoundManager.PlayMusic(this.BGM + "|none", 0.3f, 1, -1);
                    else if (!string.IsNullOrEmpty(GameManager.Instance.GetBattleBGM()))
                        SoundManager.PlayMusic(GameManager.Instance.GetBattleBGM() + "|none", 0.3f, 1, -1);
                    SoundManager.Play("audio_glitch1|Battle");
                }
                if(owner.CurStateElapsedTime > 2.5f)
                {
                    if (owner.Flag(1))
                    {
                        // Tutorial routes leave modes as they are and continue through STutorial
                        // to SWaveGenerate.
                        if (InTutorial || NeedDashTutorial || NeedAwakeTutorial)
                            return "STutorial";

                        foreach(UnitController unit in this.AllUnits)
                        {
                            if (unit.ControlType == UnitController.EType.AI)
                            {
                                unit.SetMode(UnitController.EMode.Auto);
                            }
                            else
                            {
                                // Only units still in EMode.None get player control, so a mode set
                                // earlier is kept.
                                if (unit.Mode == UnitController.EMode.None)
                                    unit.SetMode(UnitController.EMode.Player);
                            }
                        }
                        return "SWaveGenerate";
                    }
                }
            }
            return "SBattleFlashIn";
        }

        /// <summary>
        /// Waits for both the battle resources and the loading manager before it activates the
        /// camera.
        /// </summary>
        public string SLoadingResources(StateProcess owner)
        {
            if (_resourceInited)
            {
                if (GameManager.Instance.LoadingMgr.LoadReday)
                {
                    CameraController.ActivateImmediately(this);
                    return "SBattleFlashIn";
                }
            }
            return "SLoadingResources";
        }


        /// <summary>
        /// Entered through RemoveUnit. Outside Continue mode it either moves on to the next wave or
        /// ends the battle with stage clear or game over. In Continue mode it hands off to
        /// SContinueWin or SContinueLose.
        /// </summary>
        public string SResult(StateProcess owner)
        {
            if (owner.Flag(0))
            {
                // 1.4 seconds between waves, shortened to 0.5 on the last wave.
                _waitTime = 1.4f;

                if (BattleWave + 1 == GetWaveData().Count)
                {
                    _waitTime = 0.5f;
                }
            }

            // The pause only applies when the enemies are gone. A loss moves on at once.
            if (this.mParty2.Count == 0 && owner.CurStateElapsedTime < _waitTime)
                return "SResult";

            if (BattleMode != EBattleMode.Continue)
            {
                //下一波
                BattleWave++;
                //战斗进入下一波
                if (BattleWave < GetWaveData().Count && mParty1.Count != 0)
                {
                    BattleUIManager.Instance.BattleOption.SetWave(BattleWave + 1, GetWaveData().Count);
                    foreach (UnitController unit in this.mParty1)//等待fadeout
                    {
                        // Party 1 is sent to idle before the next wave appears.
                        unit.GoalState = "SIdle";
                    }
                    return "SWaveGenerate";
                }

                if (mParty1.Count == 0)
                {
                    BattleUIManager.Instance.GameOver.Activate(false, 0.3f, 1f);
                    return "SNone";
                }
            }
            else
            {
                if(mParty1.Count != 0)
                    return "SContinueWin";
                else
                    return "SContinueLose";
            }

            // Reached only outside Continue mode once no further wave will be generated.
            CameraController.Stopped = true;

            if (mParty2.Count == 0)
            {
                foreach (UnitController unit in this.mParty1)
                {
                    // On a full clear, the surviving party-1 units are destroyed with the Victory
                    // reason.
                    unit.Destroy(UnitController.EDestroy.Victory);
                }
            }

            if (mParty2.Count == 0)
            {
                BattleUIManager.Instance.StageClear.Activate();
                return "SNone";
            }
            else
            {
                //默认失败了
                BattleUIManager.Instance.GameOver.Activate(false, 0.3f, 1f);
                return "SNone";
            }
        }

        /// <summary>
        /// Takes a unit out of play and checks for a finished battle. It is removed from the party
        /// lists and mAllUnits but stays in mOriUnits.
        /// </summary>
        public void RemoveUnit(UnitController unit)
        {
            // Losing the player also hides the auto-battle controls.
            if (unit.ControlType == UnitController.EType.Player)
                DisableAuto();

            if (mParty1.Contains(unit))
                mParty1.Remove(unit);
            if (mParty2.Contains(unit))
                mParty2.Remove(unit);
            if (mAllUnits.Contains(unit))
                mAllUnits.Remove(unit);

            // The tutorial never reaches a result from here, whatever is left on the field.
            if (GameManager.BattleMgr.InTutorial)
                return;

            // The win check comes first, so if both sides are empty at once the battle counts as
            // won.
            if (mParty2.Count == 0)
            {
                GameManager.Instance.LastBattleResult = GameManager.EBattleResult.Win;
                foreach (UnitController member in this.mParty1)
                {
                    if (member.ControlType == UnitController.EType.AI)
                    {
                        member.SetMode(UnitController.EMode.None);
                        member.Data.SkillMgr.RefreshSkills();
                    }
                }
                _battleFinished = true;
                _stateProcess.Reset("SResult");
                // The final wave outside Continue mode gets a slow-motion finish: scale 0.3 for
                // 0.5 real seconds, plus a sound and a camera transition.
                if (BattleWave + 1 == GetWaveData().Count && BattleMode != EBattleMode.Continue)
                {
                    GameManager.BattleMgr.TimeSlow(0.3f, 0.5f);
                    SoundManager.Play("audio_final|Battle");
                    CameraController.ActivateTransition(true, true);
                }
            }
            else if (mParty1.Count == 0)
            {
                GameManager.Instance.LastBattleResult = GameManager.EBattleResult.Lose;
                _stateProcess.Reset("SResult");
                foreach (UnitController member in this.mParty2)
                {
                    if (member.ControlType == UnitController.EType.AI)
                    {
                        member.SetMode(UnitController.EMode.None);
                    }
                }
                _battleFinished = true;
            }
        }

        /// <summary>
        /// Dash tutorial: a non-tutorial Normal battle on stage 0 that has not yet been marked
        /// finished.
        /// </summary>
        public bool NeedDashTutorial
        {
            get
            {
                return (!InTutorial) && BattleMode == EBattleMode.Normal && (GameManager.Instance.PlayerData.CurStage == 0) && !GameManager.Instance.PlayerData.TutorialDashFinished;
            }
        }

        /// <summary>
        /// Awake tutorial: a Normal battle on stage 1 whose player unit has PrefId "P1" and that
        /// has not been marked finished.
        /// </summary>
        public bool NeedAwakeTutorial
        {
            get
            {
                return (!InTutorial) && BattleMode == EBattleMode.Normal && (GameManager.Instance.PlayerData.CurStage == 1)
                     && GameManager.Instance.PlayerData.Player.PrefId == "P1" && !GameManager.Instance.PlayerData.TutorialAwakeFinished;
            }
        }
        /// <summary>
        /// Practice battles show skill help while SkillTutorial holds an index of 0 or more.
        /// </summary>
        public bool NeedSkillHelp
        {
            get
            {
                return BattleMode == EBattleMode.Practice && GameManager.Instance.SkillTutorial >= 0;
            }
        }

        /// <summary>
        /// Starts exactly one tutorial sequence, checking InTutorial first, then dash, then awake.
        /// It moves to SWaveGenerate once the tutorial UI reports it has finished.
        /// </summary>
        public string STutorial(StateProcess owner)
        {
            if (owner.Flag(0))
            {
                if (InTutorial)
                {
                    TutorialUIManager.Instance.Activate("SIntro");
                }
                else if(this.NeedDashTutorial)
                {
                    TutorialUIManager.Instance.Activate("SDashTutorial");
                }
                else if(this.NeedAwakeTutorial)
                {
                    TutorialUIManager.Instance.Activate("SAwakeTutorial");
                }
            }

            if (owner.CurBool[0] && TutorialUIManager.Instance.Finished())
            {
                return "SWaveGenerate";
            }
            return "STutorial";
        }


        void Start()
        {
            // Has to come before any Reset call, because Reset looks states up by name.
            RegisterStateFunctions();
            // This only logs the mismatch. Nothing is changed.
            if (EnvRoot != null && EnvRoot.gameObject.layer != GameDef.EnvLayer)
            {
                Debug.LogError("enviroment layer is not correct, please fix it");
            }

            // If the scene was opened without a GameManager, one is created so that the
            // GameManager.Instance calls below work.
            if (GameManager.Instance == null) //用来debug
            {
                GameManager gm = GameObject.Instantiate(Resources.Load("GameManager") as GameObject).GetComponent<GameManager>();
                gm.gameObject.name = "GameManager";
            }
            if (BattleUIManager.Instance == null)
            {
                GameObject.Instantiate(Resources.Load("BattleUI") as GameObject).GetComponent<GameManager>();
            }
            // The tutorial UI is created only when some tutorial or skill help applies, and its
            // gesture object starts hidden.
            if ((InTutorial || this.NeedDashTutorial || this.NeedSkillHelp || this.NeedAwakeTutorial) && TutorialUIManager.Instance == null)
            {
                TutorialUIManager tui = GameObject.Instantiate(Resources.Load("TutorialUI") as GameObject).GetComponent<TutorialUIManager>();
                tui.Guesture.gameObject.SetActive(false);//不在tutorial的时候永不释放
            }

            // In DebugResourceCache mode this runs InitBattle at once, before the state reset on
            // the next line.
            InitResources();

            _stateProcess.Reset("SLoadingResources");

            if(ShowTestDistance)
            {
                GameObject arcGo = BattleUIManager.Instance.UIArcCache.GetObject("ArcRange|none", false);
                _testArcArea = arcGo.GetComponent<UIArcArea>();
                _testArcArea.Hide();
            }

            if(InTutorial)
            {
                BattleUIManager.Instance.BattleOption.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// Changes the global Time.timeScale. Update counts duration down in real seconds and then
        /// sets the scale back to 1.
        /// </summary>
        public void TimeSlow(float timeScale,float duration)
        {
            Time.timeScale = timeScale;
            _timeScale = timeScale;
            _timeSlowDuration = duration;
        }

        void Update()
        {
            if (_timeSlowDuration > 0)
            {
                // deltaTime is scaled, so dividing by the scale recovers real time. At 0.3 and 60
                // fps, each frame gives 0.005 / 0.3 ≈ 0.0167, so 0.5 seconds lasts about 30
                // frames.
                _timeSlowDuration -= Time.deltaTime / _timeScale;
                if (_timeSlowDuration < 0)
                {
                    Time.timeScale = 1;
                }
            }
            if(Debug.isDebugBuild && DebugTimeScale)
            {
                Time.timeScale = TimeScale;
            }

            // Runs the current state function, which can switch states.
            _stateProcess.Update();
            // Drawn only after resources are ready, because Player depends on the party lists that
            // InitBattle builds.
            if (ShowTestDistance && _testArcArea != null && BattleInited)
            {
                _testArcArea.Show(this.Player.transform, 360f, TestDistance);
            }
        }

        /// <summary>
        /// Real time since the stage clock started. Slow motion does not affect it.
        /// </summary>
        public float BattleElapsedTime { get { return Time.realtimeSinceStartup - _battleStartTime; } }

        public bool IsOutBound(Vector3 pos)
        {
            return !this.Bounds.IsInBound(pos);
        }

        /// <summary>
        /// Returns goal unchanged when it is inside the arena. Otherwise it pulls goal back along
        /// the line from start until it is 3 units inside the boundary.
        /// </summary>
        public Vector3 ClampInBounds(Vector3 start, Vector3 goal)
        {
            Bounds bd = this.Bounds.WorldBound;
            if (bd.Contains(goal))
            {
                return goal;
            }
            Vector3 dif = goal - start;
            float mag = dif.magnitude;
            // The ray runs from the outside goal back toward start, so dist is how far goal lies
            // beyond the box face. Unity normalizes the ray direction, so dist is in world units.
            Ray ray = new Ray(goal, -dif);
            float dist = 0;
            if (Bounds.WorldBound.IntersectRay(ray, out dist))
            {
                // Example: start at x 0, goal at x 50, boundary at x 40. dist is 10, so the result
                // is 0 + (50 − 10 − 3) = 37.
                goal = start + dif.normalized * (mag - dist - 3);
                return goal;
            }

            // When the line never meets the box, the unit stays at start.
            Debug.LogError("running out of bounds?");
            return start;
        }
        /// <summary>
        /// Resets all four unit lists and builds party 1 from GetParty1Datas. The first entry
        /// becomes the player and is put under player control.
        /// </summary>
        void InitPlayer()
        {
            mParty1.Clear();
            mParty2.Clear();
            mAllUnits.Clear();
            mOriUnits.Clear();

            List<Transform> slots = new List<Transform>();
            foreach (Transform child in Team1Slots)
                slots.Add(child);

            Team1Slots.gameObject.SetActive(false);

            //创建1队
            List<UnitData> party1 = GetParty1Datas();
            for (int i = 0; i < party1.Count; i++)
            {
                UnitData data = party1[i];
                //根据不同的单位
                //创建不同的controller
                string controllerName = "C" + data.PrefId;
                GameObject gControllerPref = Resources.Load("Controllers/" + controllerName) as GameObject;
                ControllerSlot slog = GameObject.Instantiate(gControllerPref).GetComponent<ControllerSlot>();
                slog.gameObject.tag = GameDef.Party1Tag;
                if (i == 0)
                {
                    slog.Type = UnitController.EType.Player;
                }
                else
                {
                    slog.Type = UnitController.EType.AI;
                }
                // slots[i] is read before PosIndex is checked, so Team1Slots needs at least as
                // many children as party 1 has units.
                Vector3 pos = slots[i].position;
                if (data.PosIndex >= 0)
                {
                    pos = slots[data.PosIndex].position;
                }
                slog.transform.position = new Vector3(pos.x, 0, pos.z);

                UnitController controller = slog.Init(data);
                if (InTutorial)
                {
                    controller.transform.rotation = Quaternion.LookRotation(Vector3.right);
                }
                else
                {
                    controller.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
                }
                mParty1.Add(controller);

                mAllUnits.Add(controller);
                mOriUnits.Add(controller);

                controller.gameObject.tag = GameDef.Party1Tag;
                controller.Visual.gameObject.tag = GameDef.Party1Tag;
            }

            // Player finds the living Player-type unit that was just built at index 0.
            Player.SetMode(UnitController.EMode.Player);
        }

        /// <summary>
        /// The tutorial hides the auto controls. The auto-battle panel opens only in debug builds
        /// with UseAutoMode set. Otherwise only the toggle button shows.
        /// </summary>
        public void SetAutoUI()
        {
            if(InTutorial)
            {
                BattleUIManager.Instance.BattleAuto.Deactivate();
                BattleUIManager.Instance.AutoButton.gameObject.SetActive(false);
            }
            else if (GameManager.Instance.UseAutoMode && Debug.isDebugBuild)
            {
                BattleUIManager.Instance.BattleAuto.Activate();
                BattleUIManager.Instance.AutoButton.gameObject.SetActive(true);
                BattleUIManager.Instance.BattleAuto.ActivateManual();
            }
            else
            {
                BattleUIManager.Instance.BattleAuto.Deactivate();
                BattleUIManager.Instance.AutoButton.gameObject.SetActive(true);
            }

        }

        public void DisableAuto()
        {
            BattleUIManager.Instance.BattleAuto.Deactivate();
            BattleUIManager.Instance.AutoButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Party 1 depends on the mode: DebugTeam1 in Single, the practice unit alone in Practice,
        /// and PlayerData.Units picked by BattleUnits in Normal, Continue and Challenge. Any other
        /// mode gives null.
        /// </summary>
        List<UnitData> GetParty1Datas()
        {
            if (BattleMode == EBattleMode.Single)
            {
                return this.DebugTeam1;
            }
            if (BattleMode == EBattleMode.Practice)
            {
                List<UnitData> ls = new List<UnitData>();

                ls.Add(GameManager.Instance.PlayerData.PlayerPractice);
                return ls;
            }
            if (BattleMode == EBattleMode.Normal ||
                BattleMode == EBattleMode.Continue ||
                BattleMode == EBattleMode.Challenge)
            {
                List<UnitData> ls = new List<UnitData>();
                for (int i = 0; i < GameManager.Instance.PlayerData.BattleUnits.Count; i++)
                {
                    // BattleUnits holds indexes into Units, not units. For example, [2, 0] yields
                    // Units[2] and then Units[0], and Units[2] becomes the player.
                    int unitIndex = GameManager.Instance.PlayerData.BattleUnits[i];
                    ls.Add(GameManager.Instance.PlayerData.Units[unitIndex]);
                }
                return ls;
            }
            else
            {
                return null;
            }
        }
        List<UnitData> GetParty2Datas(int wave)
        {
            return GetWaveData()[wave].Units;
        }

        /// <summary>
        /// Single and Practice use the scene's Waves. Normal and Continue use the current stage's
        /// waves, so the result changes after SContinueWin advances CurBattleStage. Challenge uses
        /// the challenge data. Any other mode gives null.
        /// </summary>
        List<UnitWave> GetWaveData()
        {
            if (BattleMode == EBattleMode.Single)
            {
                return Waves;
            }
            if (BattleMode == EBattleMode.Practice)
            {
                return Waves;
            }
            if (BattleMode == EBattleMode.Normal )
            {
                int cur = GameManager.Instance.CurBattleStage;
                return GameManager.Instance.GetStage(cur).Waves;
            }
            if(BattleMode == EBattleMode.Continue )
            {
                int cur = GameManager.Instance.CurBattleStage;
                return GameManager.Instance.GetStage(cur).Waves;
            }
            if (BattleMode == EBattleMode.Challenge)
            {
                return GameManager.Instance.ChallengeData.Waves;
            }
            return null;
        }

        /// <summary>
        /// Spawns a pooled unit at pos with the given level, reborn count and tag, adds it to the
        /// lists, and marks it as AI. unitName has the form "prefab|resource" with exactly one
        /// separator.
        /// </summary>
        public UnitController AddUnitToPos(string unitName,int level,string tag,Vector3 pos,int reborn = 0)
        {
            UnitController controller = ResourceCache.Pool.GetObject(unitName, true).GetComponent<UnitController>();
            controller.gameObject.SetActive(true);
            controller.transform.position = pos;
            controller.SetMoveTarget(pos, 0);
            controller.gameObject.tag = tag;
            controller.Data.Level = level;
            controller.Data.Reborn = reborn;
            controller.Data.RefreshDataPref();
            // The resource dictionary is rebuilt from the refreshed data before Init runs.
            controller.Data.ResourceDic = ResourceCache.Links.GetResourceDics(controller.Data);
            controller.Init();
            controller.Visual.transform.position = pos;
            controller.SetMoveTarget(pos, controller.Visual.MoveSpeed);
            controller.ControlType = UnitController.EType.AI;
            mAllUnits.Add(controller);
            mOriUnits.Add(controller);
            // Any tag other than Party1Tag puts the unit in party 2.
            if (tag == GameDef.Party1Tag)
                mParty1.Add(controller);
            else
                mParty2.Add(controller);

            string[] splits = unitName.Split('|');
            if (splits == null || splits.Length != 2)
            {
                Debug.LogError("invalid resource path:" + unitName);
                return null;
            }
            string pref = splits[0];
            string res = splits[1];

            // This one prefab gets a spawn effect from the same resource group and enters SSpawn
            // at once. For example, "unit_e3_worm|X" releases "eft_worm_spawn|X".
            if(pref == "unit_e3_worm")
            {
                GameTool.ReleaseEffectAt("eft_worm_spawn|" + res, controller.VisualPos);
                controller.ChangeStateImmediately("SSpawn");
            }

            return controller;
        }
    }
}
