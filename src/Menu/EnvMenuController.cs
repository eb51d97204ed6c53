/*
 * Drives the menu scene's walk-to-battle sequence on a StateProcess that Update ticks each frame.
 * Start registers four named states, begins loading menu resources and switches to
 * SLoadingResources, which places the player and the boss for the current stage after staged
 * delays and then activates the player. Init finds the run of neighbouring stages that share one
 * MenuLevel, and CurEnemyPos, CurPlayerPos and CurEnemyCollidePos all derive from where the
 * current stage sits in that run along the EnemyStart–EnemyEnd path. DoBattle works only while
 * both this and the player's state machines are idle; it runs SMoveToBattle and then
 * SLoadingBattle, which hands off to GameManager.LoadBattle.
 */
using UnityEngine;

namespace Game
{
	public class EnvMenuController : MonoBehaviour
	{
		/// <summary>
		/// Kind of menu scene: Dead and Final return early from Init, and only Normal shows the
		/// partner slot and the partner UI.
		/// </summary>
		public enum EType
		{
			Normal,
			Dead,
			Final,
		}
        public EType Type;
		public Transform PlayerStart;
		public Transform EnemyStart;
		public Transform EnemyEnd;
		public string BGM = string.Empty;
		/// <summary>
		/// Bounds of the run of stages sharing the current MenuLevel, plus the current stage; Init
		/// sets them, and for Dead and Final scenes they stay 0.
		/// </summary>
		protected int _start;
		protected int _end;
		protected int _levelIndex;

        /// <summary>
        /// Holds the last controller to run Awake; OnDestroy clears it.
        /// </summary>
        protected static EnvMenuController _instance;
		public static EnvMenuController Instance
        {
            get { return _instance; }
        }

        public PlayerNode Player;
        public Transform[] FinalPoints;

        void Awake()
        {
            _instance = this;
        }

		void OnDestroy()
		{
			_instance = null;
		}

        public bool Clickable
        {
            get {
                // Both the scene's state machine and the player's must be in "SNone", so clicks
                // are ignored while resources load, during the run to battle or while the player
                // is busy.
                if (_stateProcess.CurrentState == "SNone" && Player.State.CurrentState == "SNone")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public Vector3 CurEnemyPos
        {
            get
            {
				// A run of one stage would divide by zero below, so the enemy stays at EnemyStart.
				if (_end == _start)
				{
					return EnemyStart.position;
				}
                // Fraction of the way through the run: _start 4, _end 8 and _levelIndex 6 give 2/4
                // = 0.5, halfway from EnemyStart to EnemyEnd.
                float p = (float)(_levelIndex - _start) / (float)(_end - _start);
                return Vector3.Lerp(EnemyStart.position, EnemyEnd.position, p);
            }
        }

        public Vector3 CurPlayerPos
        {
            get {
                // Keeps the player at the same offset from the enemy that PlayerStart has from
                // EnemyStart, wherever the enemy sits on the path.
                Vector3 d = EnemyStart.position - PlayerStart.position;
                return CurEnemyPos - d;
            }
        }
        public Vector3 CurEnemyCollidePos
        {
            get 
            {
                // Point 3 units short of the enemy along -z; the run in SMoveToBattle ends here.
                return CurEnemyPos - Vector3.forward * 3f;
            }
        }

        protected void RegisterStateFunctions()
        {
             _stateProcess.RegisterState("SNone", SNone);
             _stateProcess.RegisterState("SLoadingResources", SLoadingResources);
             _stateProcess.RegisterState("SMoveToBattle", SMoveToBattle);
             _stateProcess.RegisterState("SLoadingBattle", SLoadingBattle);

             // The machine starts idle, and Start switches it to SLoadingResources once loading
             // has begun.
             _stateProcess.Reset("SNone");
        }

        /// <summary>
        /// Each registered state function returns the name of the state to run next, and returning
        /// its own name keeps the state.
        /// </summary>
        protected StateProcess _stateProcess = new StateProcess(false);

        public string SNone(StateProcess owner)
        {
            return "SNone";
        }

        protected bool _resourceInited;
		public bool Inited
		{
			get
			{
				return _resourceInited;
			}
		}

        protected void OnResourcesInited()
        {
			int stageIndex = GameManager.Instance.PlayerData.CurStage;
            Player.Init(Type);
			Init(stageIndex);
			// The partner slot is shown only in Normal scenes whose stage needs aid, placed
			// PlayerNode.DIST to the right of the player's spot.
			if (Type == EType.Normal && GameManager.Instance.PlayerData.CurLevelData.NeedAid)
			{
				Player.PartnerSlot.gameObject.SetActive(true);
				Player.PartnerSlot.transform.position = CurPlayerPos + Vector3.right * PlayerNode.DIST;
			}
			else
			{
				Player.PartnerSlot.gameObject.SetActive(false);
			}
            MenuUIManager.Instance.RefreshGemGold();
			if (!string.IsNullOrEmpty(BGM))
			{
				SoundManager.PlayMusic(BGM + "|none", 0.5f, 1f, -1f);
			}
        }

        /// <summary>
        /// Works as three one-shot stages driven by StateProcess flags: Flag(0) is raised once
        /// resources and the loader are ready, Flag(1) lets OnResourcesInited run once 0.3 s after
        /// that mark, and 1 s after the second mark the player is activated and the machine goes
        /// idle. Each mark is read back through CurBool[n] and LastFlagTime.
        /// </summary>
        public string SLoadingResources(StateProcess owner)
        {
			// The block is empty because only the Flag(0) call in the condition matters; with &&
			// it is reached only after both readiness checks pass.
			if (_resourceInited && GameManager.Instance.LoadingMgr.LoadReday && owner.Flag(0))
			{
				
			}
			if (owner.CurBool[0] && owner.CurStateElapsedTime - owner.LastFlagTime > 0.3f && owner.Flag(1))
			{
				OnResourcesInited();
			}
            if (owner.CurBool[1] && owner.CurStateElapsedTime - owner.LastFlagTime > 1f)
            {
                Player.Activate(Type);
				// Normal scenes show the partner UI and move the level icon on, while Dead scenes
				// show the hint only when ShowHint is set.
				if (Type == EType.Normal)
				{
					MenuUIManager.Instance.ShowPartner();
				MenuUIManager.Instance.LevelIconC.MoveNext();
				}
                else if (Type == EType.Dead && GameManager.Instance.PlayerData.ShowHint)
                {
                    MenuUIManager.Instance.ShowHint();
                }
                return "SNone";
            }
            else
            {
                return "SLoadingResources";
            }
        }

        /// <summary>
        /// Runs the player from _moveStartPos to _moveEndPos over one second; Vector3.Lerp clamps
        /// p, so frames past 1 s stay at the end point.
        /// </summary>
        public string SMoveToBattle(StateProcess owner)
        {
            float p = owner.CurStateElapsedTime / 1f;
            Player.SetPosition(Vector3.Lerp(_moveStartPos, _moveEndPos, p));
            // At 84% of the run (0.84 s) the attack animation starts, once only, because Flag(1)
            // gates it.
            if (p >= 0.84f && owner.Flag(1))
            {
                Player.ShowAttack(CurEnemyPos);
            }
			if (p >= 1f)
			{
				// Takes the battle transition effect from the pool and starts it on the player's
				// camera before waiting for the battle load.
				BattleTransitionController trans = ResourceCache.Pool.GetObject("eft_battle_transition|Menu", true).GetComponent<BattleTransitionController>();
                trans.Activate(Player.MyCamera);
                return "SLoadingBattle";
			}
			else
			{
            	return "SMoveToBattle";
			}
        }

        public string SLoadingBattle(StateProcess owner)
        {
            // Waits 0.5 s for the transition, then asks GameManager once, through Flag(0), to load
            // the current stage's battle.
            if (owner.CurStateElapsedTime > 0.5f && owner.Flag(0))
            {
                GameManager.Instance.LoadBattle(GameManager.Instance.PlayerData.CurStage, 0.3f);
				return "SNone";
            }
            return "SLoadingBattle";
        }

		/// <summary>
		/// DoBattle captures these endpoints so that the lerp in SMoveToBattle uses fixed
		/// positions.
		/// </summary>
		private Vector3 _moveStartPos;
		private Vector3 _moveEndPos;
        public void DoBattle()
        {
            if (!Clickable)
                return;
            SoundManager.Play("audio_ui_click2|Common");
            // The endpoints are stored before the state switch because SMoveToBattle reads them
            // every frame.
            _moveStartPos = CurPlayerPos;
            _moveEndPos = CurEnemyCollidePos;
            Player.ShowRun(CurEnemyPos);
            _stateProcess.Reset("SMoveToBattle");
			Player.PartnerSlot.gameObject.SetActive(false);
			// Clears any replay so that PlayerData.BattleUnits checks aid against CurBattleStage.
			GameManager.Instance.ReplayLevel = -1;
        }

		void Update()
		{
			_stateProcess.Update();
		}

		/// <summary>
		/// Clears _resourceInited before loading; it turns true only after
		/// GameManager.OnMenuEnvLoaded has been called, either in the load callback or at once when
		/// DebugResourceCache skips loading.
		/// </summary>
		protected void InitResources()
		{
			_resourceInited = false;
			ResourceCache.Create();
			if (!GameManager.Instance.DebugResourceCache)
			{
				ResourceCache.Instance.Load(GameTool.GetResourceMap(false, ResourceLinks.ESource.Menu, EBattleMode.None), () =>
				{
					GameManager.Instance.OnMenuEnvLoaded(this);
					_resourceInited = true;
				}, true);
			}
			else
			{
				GameManager.Instance.OnMenuEnvLoaded(this);
				_resourceInited = true;
			}
		}

        void Start()
        {
			RegisterStateFunctions();
            // Builds GameManager and the menu UI from Resources when the scene is opened without
            // them.
            if (GameManager.Instance == null)
            {
				GameManager gm = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("GameManager") as GameObject).GetComponent<GameManager>();
				gm.gameObject.name = "GameManager";
			}
			if (MenuUIManager.Instance == null)
			{
				UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("MenuUI") as GameObject).GetComponent<GameManager>();
            }
			InitResources();
			_stateProcess.Reset("SLoadingResources");
			// Only the positions of the marker transforms are used, so their objects are hidden.
			PlayerStart.gameObject.SetActive(false);
			if (EnemyStart != null)
				EnemyStart.gameObject.SetActive(false);
			if (EnemyEnd != null)
				EnemyEnd.gameObject.SetActive(false);
			if (FinalPoints != null)
			{
				foreach(var tr in FinalPoints)
				{
					tr.gameObject.SetActive(false);
				}
			}
        }

        /// <summary>
        /// Finds the run of stages around levelIndex that share its MenuLevel, places the player on
        /// the path and spawns the stage boss. Example: stages 3 to 7 share a MenuLevel and
        /// levelIndex is 5, so _start walks back to 3 and _end forward to 7. Dead and Final scenes
        /// return first and leave the fields unchanged.
        /// </summary>
        public void Init(int levelIndex)
        {
			if (Type == EType.Dead || Type == EType.Final)
			{
				return;
			}
			_levelIndex = levelIndex;
            LevelData.LevelItem thisLevel = GameManager.Instance.GetStage(levelIndex);
			_start = levelIndex;
			while (_start > 0)
			{
				if (GameManager.Instance.GetStage(_start - 1).MenuLevel != thisLevel.MenuLevel || _start == 0)
				{
					break;
				}
				_start--;
			}
			_end = levelIndex;
			while (_end < GameManager.Instance.StageCount - 1)
			{
				if (GameManager.Instance.GetStage(_end + 1).MenuLevel != thisLevel.MenuLevel || _end == GameManager.Instance.StageCount - 1)
				{
					break;
				}
				_end++;
			}
			// This must follow the two loops because CurPlayerPos depends on _start and _end.
			Player.SetPosition(CurPlayerPos);
            LevelData.LevelItem level = GameManager.Instance.GetStage(_levelIndex);
            string prefName = level.BossData.PrefId;
            // Takes the boss visual from the pool with its PrefId used on both sides of the key,
            // sets it at ground height y 0 and turns it to face -z.
            UnitVisual v = ResourceCache.Pool.GetObject(prefName + "|" + prefName, false).GetComponent<UnitVisual>();
			v.Init(null, level.BossData, level.BossData.SoulId);
			v.gameObject.SetActive(true);
			v.transform.position = new Vector3(CurEnemyPos.x, 0f, CurEnemyPos.z);
			v.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
        }

		public void OnClickPartner()
		{
            MenuUIManager.Instance.Contacts.Activate(UIContacts.EType.Summon, 0);
		}
    }
}
