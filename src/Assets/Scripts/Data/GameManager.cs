/*
 * Acts as the persistent singleton that survives scene loads, owning player data, level tables and
 * the battle manager reference, and routing play between menu and battle scenes. Awake loads
 * player data, localization and tween setup before other scripts read them through the static
 * accessors. Stage lookups flatten the LevelDatas groups into one global stage index, which
 * GetStage, GetLevelPos, LoadBattle and the music choice all use. Each frame it smooths frame time
 * for an optional FPS label and polls battle input once a battle is initialized; otherwise it
 * re-randomizes two stored keys about once per second. Remote settings feed static display fields,
 * and error logs outside the Windows editor become analytics events carrying a snapshot from
 * CollectBattleInfo.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace Game
{
    public class GameManager : MonoBehaviour
    {
        public enum EBattleResult
        {
            Win,
            Lose,
        }
		public GameDataPref mGameData;
        protected LOCTABLE mStringTabel;
        /// <summary>
        /// Set in Awake. The static accessors below read it, so Instance returns null and the
        /// others throw before this object has awoken.
        /// </summary>
        protected static GameManager mInstance;

        protected StateProcess _state;
        protected EnvMenuController _env;
        public PlayerData PlayerData;
        public ChallengeData ChallengeData;
        public bool UseAutoMode;
        public BattleManager mBattleMgr;
        public LoadingManager LoadingMgr;
        public EBattleResult LastBattleResult;
        public bool ShowFPS;
        public bool DebugResourceCache = true;

        public List<LevelData> LevelDatas = new List<LevelData>();
        public int ReplayLevel = -1;

        /// <summary>
        /// Total stage count across every LevelData group, recomputed on each read by summing their
        /// Levels counts.
        /// </summary>
        public int StageCount
        {
            get
            {
                int stage = 0;
                for (int i = 0; i < LevelDatas.Count; ++i)
                {
                    stage += LevelDatas[i].Levels.Count;
                }
                return stage;
            }
        }
        /// <summary>
        /// Global stage index of the current or next battle; Awake seeds it from
        /// PlayerData.CurStage and LoadBattle overwrites it.
        /// </summary>
        public int CurBattleStage;

        /// <summary>
        /// Non-normal battle modes and tutorials take their music from the battle manager;
        /// otherwise it comes from the current stage entry, so mBattleMgr must already be set.
        /// </summary>
        public string GetBattleBGM()
        {
            if (mBattleMgr.BattleMode != EBattleMode.Normal || mBattleMgr.InTutorial)
            {
                return mBattleMgr.BGM;
            }

            return GetStage(CurBattleStage).BGM;
        }
        /// <summary>
        /// Maps a global index to a group and a local slot: cnt is the running end of the groups
        /// seen so far and curNum the start of the current group. For groups of 3 and 4 levels,
        /// index 5 fails 5&lt;3, sets curNum to 3, then passes 5&lt;7 and returns the second
        /// group's Levels[2]. An index past the end returns stage 0.
        /// </summary>
        public LevelData.LevelItem GetStage(int index)
        {
            int cnt =   0;
            int curNum =0;
            for (int i = 0; i < LevelDatas.Count; ++i)
            {
                cnt += LevelDatas[i].Levels.Count;
                if (index < cnt)
                {
                    return LevelDatas[i].Levels[index-curNum];
                }
                else
                {
                    curNum += LevelDatas[i].Levels.Count;
                }
            }

            return GetStage(0);
        }
        /// <summary>
        /// Inspector button that writes every group's export text to StageData.txt under the data
        /// folder, passing each group its starting global index and its position in LevelDatas.
        /// </summary>
        [AdvancedInspector.Inspect(Priority = 0)]
        public void ExportLevelTxt()
        {
            string path = UnityEngine.Application.dataPath + "/StageData.txt";
            string str = string.Empty;

            int index = 0;
            for (int j = 0; j < LevelDatas.Count; ++j)
            {
                var levelData = LevelDatas[j];
                str += levelData.GetExportInfo(index, j);
                // Advances to the first global index of the next group, matching GetStage's
                // numbering.
                index += levelData.Levels.Count;
            }
            System.IO.File.WriteAllText(path, str);
        }


			
        /// <summary>
        /// Finds the inclusive run of consecutive stages that share the given stage's MenuLevel by
        /// walking outward one step at a time. With MenuLevels 1,1,2,2,2 and index 3, start stops
        /// at 2 and end reaches 4. Each step calls GetStage, so the cost grows with both run length
        /// and group count.
        /// </summary>
        public void GetLevelPos(int index,out int start,out int end)
        {
            var curItem = GetStage(index);

            start  = index;
            while ( start > 0)
            {
                if(GetStage(start-1).MenuLevel != curItem.MenuLevel ||start == 0)
                {
                    break;
                }
                start = start - 1;
            }

            end  = index;
            while ( end < StageCount-1)
            {
                if(GetStage(end+1).MenuLevel != curItem.MenuLevel ||end == StageCount-1)
                {
                    break;
                }
                end = end + 1;
            }
        }

        public static GameManager Instance { get { return mInstance; } }
        public static BattleManager BattleMgr { get { return mInstance.mBattleMgr; } }
        public static EnvMenuController EnvMenu { get { return mInstance._env; } }
		public static GameDataPref GameData { get { return mInstance.mGameData; } }

        public int SkillTutorial = 3;


        /// <summary>
        /// Registered in Awake as the initial state; it returns its own name on every call.
        /// </summary>
        public string ENone(StateProcess owner)
        {
            return "ENone";
        }
        /// <summary>
        /// Called with the menu environment once it loads: stores it for EnvMenu, initializes the
        /// menu UI and restores normal time scale.
        /// </summary>
        public void OnMenuEnvLoaded(EnvMenuController env)
        {
            _env = env;
            MenuUIManager.Instance.Init();
            Time.timeScale = 1;
        }

        public void SetBattleManager(BattleManager bm)
        {
            mBattleMgr = bm;
        }
        /// <summary>
        /// Stores the new battle manager, switches the state process to EBattle and restores normal
        /// time scale.
        /// </summary>
        public void OnBattleLevelLoaded(BattleManager bm)
        {
            mBattleMgr = bm;
            _state.Reset("EBattle");
            Time.timeScale = 1;
        }
        /// <summary>
        /// Records the stage, then asks the loading manager to go from the menu to that stage's
        /// battle level, looked up in PlayerData by the same global index.
        /// </summary>
        public void LoadBattle(int stage,float fadeIn = 0.3f)
        {
            CurBattleStage  = stage;
            var si = Instance.PlayerData.GetStageDataByIndex(stage);
            Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Menu, LoadingManager.ETarget.Battle, si.BattleLevel,fadeIn, 1f);
        }



        private float _fpsdeltaTime = 0;
        private GUIStyle _fpsStyle = new GUIStyle();

        private void Update()
        {
            // Exponential moving average of frame time: each frame closes 10% of the gap, so a
            // smoothed 0.02 s and a 0.03 s frame give 0.021 s.
            _fpsdeltaTime += (Time.deltaTime - _fpsdeltaTime) * 0.1f;
            // While an initialized battle runs, battle input is polled here; otherwise a timer
            // re-randomizes the keys of Gems and _Exp each time it passes one second.
            if (mBattleMgr != null && mBattleMgr.BattleInited)
            {
                BattleInputManager.UpdateState();
            }
            else
            {
                _elapsedTime += Time.deltaTime;

                if (_elapsedTime > 1)
                {
                    PlayerData.Gems.RandomizeCryptoKey();
                    PlayerData._Exp.RandomizeCryptoKey();
                    _elapsedTime = 0;
                }
            }


            //DEBUG only
            if (Debug.isDebugBuild)
            {
                // In debug builds with no battle manager, the D key or more than two touches opens
                // the debug console, creating it from its prefab on first use.
                if (mBattleMgr == null)
                {
                    if (Input.GetKeyDown(KeyCode.D) || Input.touchCount>2)
                    {
                        if (UIDebugConsole.Instance == null)
                        {
                            UnityEngine.GameObject obj = UnityEngine.Object.Instantiate(Resources.Load("DebugConsole") as UnityEngine.GameObject);
                            UIDebugConsole console = obj.GetComponent<UIDebugConsole>();
                            console.Activate();
                        }
                        else
                        {
                            UIDebugConsole.Instance.Activate();
                        }
                        
                    }
                }
            }
        }

        private void Awake()
        {
            // Assigned first so the static accessors work for anything called later here;
            // PlayerData then loads before the quality setting and CurBattleStage read from it.
            mInstance = this;
            DontDestroyOnLoad(this);

			PlayerData.Load();
			
            GameObject locTableObj = Resources.Load("DRAVEZA_LOCALIZATION") as GameObject;
            // A missing localization prefab is only logged, and mStringTabel then stays unset.
            if (locTableObj == null)
            {
                Debug.LogError("resource not finished!!");
            }
              else
            {
                mStringTabel = UnityEngine.GameObject.Instantiate(locTableObj).GetComponent<LOCTABLE>();
                mStringTabel.transform.SetParent(transform);
                mStringTabel.Init();
            }

            DOTween.Init();

            Application.targetFrameRate = 60;
            PlayerData.ApplyQualitySetting();

            // A fresh state process starts in ENone, the only state registered here.
            _state = new StateProcess();
            _state.RegisterState("ENone", new StateProcess.StateFunction(ENone));
            _state.Reset("ENone");

            _fpsStyle = new GUIStyle();

            CurBattleStage = PlayerData.CurStage;
        }

        float _elapsedTime = 0;

        void Start()
        {
            // Remote values arrive later through this event and are copied into static fields by
            // HandleRemoteUpdate.
            RemoteSettings.Updated += HandleRemoteUpdate;
        }

        void HandleRemoteUpdate()
        {
            GameDef.ShowSkipableAdsP = RemoteSettings.GetFloat("ShowSkipableAdsP");
            UIUpdateHistory.REMOTE_FORCE_SHOW = RemoteSettings.GetInt("REMOTE_FORCE_SHOW");
            UIUpdateHistory.UPDATE_CONTENT_EN = RemoteSettings.GetString("UPDATE_CONTENT_EN");
            UIUpdateHistory.UPDATE_CONTENT_CN = RemoteSettings.GetString("UPDATE_CONTENT_CN");
            UIUpdateHistory.UPDATE_CONTENT_JP = RemoteSettings.GetString("UPDATE_CONTENT_JP");

            Debug.Log("get remote setting-ShowSkipableAdsP:" + GameDef.ShowSkipableAdsP);
        }

        /// <summary>
        /// Draws the smoothed frame time and FPS only when ShowFPS is set. Font size is 4% and
        /// label height 2% of screen height, so at 1080 pixels the font is 43 and the label sits at
        /// y 540, 21 high.
        /// </summary>
        void OnGUI()
        {
            if (!ShowFPS)
            {
                return;
            }

            int w = Screen.width, h = Screen.height;

            _fpsStyle.alignment = TextAnchor.UpperLeft;
            _fpsStyle.fontSize = h * 4 / 100;
            _fpsStyle.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            Rect rect = new Rect(0, h/2, w, h * 2 / 100);
            float msec = _fpsdeltaTime * 1000.0f;
            float fps = 1.0f / _fpsdeltaTime;
            string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
            GUI.Label(rect, text, _fpsStyle);
        }


        /// <summary>
        /// Log forwarding follows the enabled state, so disabling the component stops error
        /// reports.
        /// </summary>
        void OnEnable()
        {
            Application.logMessageReceived += HandleLog;
        }
        void OnDisable()
        {
            Application.logMessageReceived -= HandleLog;
        }


        /// <summary>
        /// Builds a pipe-separated snapshot: active scene path, current and battle stage, the
        /// player unit with level, reborn count and item ids, then the same for the aid unit only
        /// when AidUnit is zero or more. Each item id is followed by a comma.
        /// </summary>
        public string CollectBattleInfo()
        {
            string str = "|" + UnityEngine.SceneManagement.SceneManager.GetActiveScene().path;

            str += "|CurLevel:" + PlayerData.CurStage + "|CurBattleStage:" + CurBattleStage;
            //player
            str += "|Player:" + PlayerData.BattleUnit + "Level," + PlayerData.Player.Level + ",Reborn," + PlayerData.Player.Reborn;
            str += ",Items,";
            foreach (var item in PlayerData.Player.ItemMgr.ItemList)
            {
                str += item.PrefId + ",";
            }
            //aid
            if (PlayerData.AidUnit >= 0)
            {
                str += "|Aid:" + PlayerData.AidUnit + "Level," + PlayerData.Aid.Level + ",Reborn," + PlayerData.Aid.Reborn;
                str += "|ItemAid:";
                foreach (var item in PlayerData.Aid.ItemMgr.ItemList)
                {
                    str += item.PrefId + ",";
                }
            }

            return str;
        }
        //paying 
        public void OnAliPayOK(string msg)
        {
            string str = LOCTABLE.GetString("ui_purchase_ok") + msg;
            CommonUIManager.Instance.ShowInfoNoLocKey(str);
            UpdatePurchasedGems("gems" + msg);
        }
        public void OnAliPayFailed(string msg)
        {
        }
        /// <summary>
        /// Adds a fixed gem amount for keys gems0 to gems4. Any other key adds nothing but still
        /// saves, plays the sound and refreshes whichever gem displays exist.
        /// </summary>
        public void UpdatePurchasedGems(string gems)
        {
            if (gems == "gems0")
            {
                PlayerData.Gems += 90;
            }
            else if (gems == "gems1")
            {
                PlayerData.Gems += 180;
            }
            else if (gems == "gems2")
            {
                PlayerData.Gems += 500;
            }
            else if (gems == "gems3")
            {
                PlayerData.Gems += 1200;
            }
            else if (gems == "gems4")
            {
                PlayerData.Gems += 3100;
            }
            PlayerData.Save("Gems");
            SoundManager.Play("audio_ui_info|Common");
            if (HomeMenu.Instance != null)
            {
                HomeMenu.Instance.RefreshGems();
            }
            if (MenuUIManager.Instance != null)
            {
                MenuUIManager.Instance.RefreshGemGold();
            }
        }
        /// <summary>
        /// Outside the Windows editor, each error or exception log is sent as an error_report
        /// analytics event carrying the message, stack trace and CollectBattleInfo snapshot.
        /// </summary>
        void HandleLog(string logString, string stackTrace, LogType type)
        {
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
              return;
            }
            if (type == LogType.Error || type == LogType.Exception)
            {
            	  string game_info = CollectBattleInfo();
            	  string _eventName = "error_report";
            	  Dictionary<string, object> dic_parameters = new Dictionary<string, object>();
            	  dic_parameters.Add("logString", logString);
            	  dic_parameters.Add("stackTrace", stackTrace);
            	  dic_parameters.Add("gameInfo", game_info);
            	  UnityEngine.Analytics.Analytics.CustomEvent(_eventName, dic_parameters);
            }
        }

    }
}
