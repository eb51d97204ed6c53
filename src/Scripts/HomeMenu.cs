/*
 * Runs the home screen as a small named-state machine that is ticked every frame. Start makes sure
 * a GameManager exists, registers the state callbacks and loads the home resources.
 * SLoadingResource then waits for those resources and the loading manager before it plays the
 * title and summons the player's unit model. SSummon places the model at StartPoint and moves to
 * the idle SNone state. From SNone, the play or try buttons start SJump, which tweens the model to
 * TVPoint, plays the TV effects and loads the next scene.
 */
using UnityEngine;
using TMPro;
using DG;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using PP;

namespace Game
{
	public class HomeMenu : MonoBehaviour {
		public GameObject StartPoint;
		public GameObject TVPoint;

		public PhantomParticle SummonEffect;
		public PhantomParticle TVNoise;
		public PhantomParticle TVShutdown;
		public PhantomParticle Transition;

		public Light Light;

		/// <summary>
		/// Model currently on the home stage. SSummon sets it, and SelectUnit hides it before a new
		/// summon.
		/// </summary>
		protected UnitVisual    _visual;
		public UICharacterList CharacterList;
		public Image TutorialBkg;
		public RectTransform PlayButton;
		public Image Tap;
		public UIHitech HiTech;
		public TextMeshProUGUI Gems;
		public Animator TitleAnim;
		public AudioSource TitleAudio;

		public UISupportPanel Support;
		public UIOptionPanel Option;
		public UICreditsPanel CreditsPanel;

		public UIShopPanel ShopPanel;

		public GameObject Leaderboard;

		public UIUpdateHistory UpdateHistory;

		/// <summary>
		/// Set to true once the home resource map has loaded, or at once when DebugResourceCache is
		/// on; SLoadingResource cannot advance until it is true.
		/// </summary>
		protected bool          _resourceInited = false;

		protected StateProcess _stateProcess = new StateProcess(false);
		/// <summary>
		/// Assigned in Start, so Instance stays null until the first HomeMenu has started.
		/// </summary>
		protected static HomeMenu _instance;
		public static HomeMenu Instance => _instance;

		public void OnOpenLeaderboard()
		{
			KTGameCenter.SharedCenter().ShowLeaderboard();
		}
		public void RefreshGems()
		{
			Gems.text = GameManager.Instance.PlayerData.Gems.ToString();
		}

		/// <summary>
		/// Both branches end by calling InitHome. In the async branch this happens in the load
		/// callback, so InitHome may run frames after Start returns.
		/// </summary>
		void InitResources()
		{
			_resourceInited = false;
			ResourceCache.Create();
			if (!GameManager.Instance.DebugResourceCache)
			{
				ResourceCache.Instance.Load(
					GameTool.GetResourceMap(
						false,
						ResourceLinks.ESource.Home,
						EBattleMode.None),
					(() =>
					{
						_resourceInited = true;
						InitHome();
					}));
			}
			else
			{
				_resourceInited = true;
				InitHome();
			}
		}

		/// <summary>
		/// The state functions are registered before InitResources, because the debug path reaches
		/// InitHome synchronously.
		/// </summary>
		protected void Start() {
			_instance = this;
			if (GameManager.Instance == null)
			{
				// Builds the GameManager from its Resources prefab when the scene was opened
				// without one, so GameManager.Instance calls below have a target.
				GameObject mgr = Resources.Load("GameManager") as GameObject;
				GameManager gameMgr = GameObject.Instantiate(mgr).GetComponent<GameManager>();
				gameMgr.gameObject.name = "GameManager";
			}
			// The leaderboard button is hidden on platforms other than iPhone. On iPhone, Game
			// Center authentication is started instead.
			if (Application.platform != RuntimePlatform.IPhonePlayer)
			{
				Leaderboard.gameObject.SetActive(false);
			}
			else
			{
				KTGameCenter.SharedCenter().Authenticate();
			}
			RegisterStateFunctions();
			InitResources();

			TutorialBkg.gameObject.SetActive(false);
			Tap.gameObject.SetActive(false);
			
			_stateProcess.Reset("SLoadingResource");

			ShopPanel.Initialize(false);
		}

		public UnitData _curSelectUnit;
		/// <summary>
		/// Stores the index of unit in PlayerData.Units as BattleUnit, hides the current model and
		/// restarts SSummon. It refuses with false while a summon is already running.
		/// </summary>
		public bool SelectUnit(UnitData unit)
		{
			if (_stateProcess.CurrentState == "SSummon")
			{
				return false;
			}

			// A unit that is not found leaves cur at 0. For example, selecting a unit missing from
			// the list makes BattleUnit point to the first unit.
			int cur = 0;
			for (int i = 0; i < GameManager.Instance.PlayerData.Units.Count; ++i)
			{
				var u = GameManager.Instance.PlayerData.Units[i];
				if (u == unit)
				{
					cur = i;
					break;
				}
			}

			if (_visual != null)
			{
				_visual.gameObject.SetActive(false);
			}

			GameManager.Instance.PlayerData.BattleUnit = cur;
			// The choice is persisted only when the player data is not locked.
			if (!GameManager.Instance.PlayerData.Player.IsLocked) 
			{
				GameManager.Instance.PlayerData.Save("BattleUnit");
			}

			// Restarting SSummon replays its timed steps. SSummon always spawns the model for
			// PlayerData.Player.
			_stateProcess.Reset("SSummon");
			
			GameManager.Instance.ChallengeData.BuildData();

			HiTech.Activate(unit);

			_curSelectUnit = unit;

			return true;
		}

		void RegisterStateFunctions()
		{
			_stateProcess.RegisterState("SLoadingResource", SLoadingResource);
			_stateProcess.RegisterState("SNone", SNone);
			_stateProcess.RegisterState("SSummon", SSummon);
			_stateProcess.RegisterState("SJump", SJump);

			_stateProcess.Reset("SLoadingResource");
		}

		/// <summary>
		/// Idle state: it stays in SNone until JumpToGame, JumpToTry or SelectUnit resets the
		/// machine.
		/// </summary>
		public string SNone(StateProcess owner)
		{
			return "SNone";
		}
        
		public bool HomeInited => _resourceInited;

		/// <summary>
		/// True when the jump was started from the rewarded try flow. SJump then loads the practice
		/// battle instead of the menu scene.
		/// </summary>
		protected bool _try = false;

		/// <summary>
		/// Prewarms the pool with one visual for each owned unit, under the key PrefId|PrefId, and
		/// leaves each visual inactive. It also fills the gem counter and can open the update
		/// history.
		/// </summary>
		void InitHome()
		{
			CharacterList.PreInit(GameManager.Instance.PlayerData, this);
			foreach (UnitData data in GameManager.Instance.PlayerData.Units)
			{
				UnitVisual visual = ResourceCache.Pool.GetObject(data.PrefId + "|" + data.PrefId, true).GetComponent<UnitVisual>();
				visual.Init(null, data, data.SoulId);
				visual.gameObject.SetActive(false);
			}

			RefreshGems();

			if (UIUpdateHistory.ForceShow())
			{
				UpdateHistory.Activate();
			}
		}

		/// <summary>
		/// Timeline: flag 0 is set once resources and the loading manager are ready. Flag 1 follows
		/// more than 1.5 s after the last flag. More than 1.0 s after that, the character list, the
		/// title, its audio and the home music start, and the state hands over to SSummon.
		/// </summary>
		public string SLoadingResource(StateProcess owner)
		{
			if (_resourceInited && GameManager.Instance.LoadingMgr.LoadReday)
			{
				owner.Flag(0);
			}
			if (owner.CurBool[0] &&
				owner.CurStateElapsedTime - owner.LastFlagTime > 1.5f &&
				owner.Flag(1))
			{
			}
			if (owner.CurBool[1] &&
				owner.CurStateElapsedTime - owner.LastFlagTime > 1.0f)
			{
				CharacterList.Activate(GameManager.Instance.PlayerData.BattleUnit);
				SelectUnit(GameManager.Instance.PlayerData.Player);

				TitleAnim.gameObject.SetActive(true);
				TitleAnim.Play("Title", 0, 0.0f);
				TitleAudio.Play();

				SoundManager.PlayMusic("audio_bgm_home|Home", 1, 0.3f, 0.5f);

				return "SSummon";
			}
			return "SLoadingResource";
		}
		/// <summary>
		/// After 0.2 s the summon effect plays. After 0.43 s the player's model is taken from the
		/// pool under the key PrefId|none and shown, and the state switches to SNone.
		/// </summary>
		public string SSummon(StateProcess owner)
		{
			if (owner.CurStateElapsedTime > 0.2f &&
				owner.Flag(0))
			{
				SummonEffect.Reset();
			}

			if (owner.CurStateElapsedTime > 0.43f &&
				owner.Flag(1))
			{
				_visual = ResourceCache.Pool.GetObject(GameManager.Instance.PlayerData.Player.PrefId + "|none", true).GetComponent<UnitVisual>();
				// A model that was not prepared by the pool is initialised here, so it can still
				// be shown.
				if (!_visual.Inited)
				{
					Debug.LogError("summoned visual didn't inited, please check");
					_visual.Init(null, GameManager.Instance.PlayerData.Player, GameManager.Instance.PlayerData.Player.SoulId);
				}
				_visual.gameObject.SetActive(true);
				// The model is turned 180 degrees about Y and placed at StartPoint's x and z. Its
				// height comes from the model's own HomePosFix.
				_visual.transform.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
				_visual.transform.position = new Vector3(StartPoint.transform.position.x, _visual.HomePosFix, StartPoint.transform.position.z);
				_visual.transform.localScale = Vector3.one;
				_visual.Animator.Play("UnSelect");
				_visual.DoBright(Color.white, 1.0f, -1.0f, 0.3f);
				return "SNone";
			}

			return "SSummon";
		}

		/// <summary>
		/// Plays the victory pose and waits for a wait time set by the unit's prefab. The model
		/// then jumps to TVPoint over 0.5 s, and the TV effects fire after that. Light is switched
		/// off 0.1 s later and the scene load starts at wait time plus 0.87 s.
		/// </summary>
		public string SJump(StateProcess owner)
		{
			if (owner.Flag(0))
			{
				_visual.Animator.Play("Victory");
				_visual.ShowWeapon(true);
			}

			// Example: for P4 the wait is 2.0 s. The jump starts after 2.0 s, the effects fire
			// after 2.5 s, the light goes off after 2.6 s and the load starts after 2.87 s.
			// Prefabs not listed keep 1.0 s.
			float jump_anim_time = 1.0f;

			if (_curSelectUnit.PrefId == "P2")
			{
				jump_anim_time = 3.0f;
			}
			else if (_curSelectUnit.PrefId == "P3")
			{
				jump_anim_time = 3.0f;
			}
			else if (_curSelectUnit.PrefId == "P4")
			{
				jump_anim_time = 2.0f;
			}
			else if (_curSelectUnit.PrefId == "P5")
			{
				jump_anim_time = 2.0f;
			}
			else if (_curSelectUnit.PrefId == "P6")
			{
				jump_anim_time = 2.0f;
			}

			if (owner.CurStateElapsedTime > jump_anim_time &&
				owner.Flag(1))
			{
				_visual.transform.rotation = Quaternion.identity;
				_visual.Animator.Play("Base Layer.Jump");
				// Flag 2 is also raised from the tween's completion callback.
				_visual.transform.DOMove(TVPoint.transform.position, 0.5f).SetEase(Ease.Linear).OnComplete(delegate
				{
					owner.Flag(2);
				});
			}

			if (owner.CurStateElapsedTime > (jump_anim_time + 0.5f) &&
				owner.Flag(2))
			{
				Transition.Reset();
				TVNoise.Stop();
				TVShutdown.Reset();
				Light.intensity = 8.0f;
				Light.range = 70.0f;
				_visual.gameObject.SetActive(false);
			}

			if (owner.CurStateElapsedTime > (jump_anim_time + 0.6f) &&
				owner.Flag(3))
			{
				Light.gameObject.SetActive(false);
			}

			// Normal play opens the player's current menu scene. The try flow clears SkillTutorial
			// to -1 and opens the practice battle.
			if (owner.CurStateElapsedTime > (jump_anim_time + 0.87f) &&
				owner.Flag(4))
			{
				if (!_try)
				{
					GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Home, LoadingManager.ETarget.Menu,
						GameManager.Instance.PlayerData.CurMenuScene, 1.0f, 1.0f);
				}
				else
				{
					GameManager.Instance.SkillTutorial = -1;
					GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Home, LoadingManager.ETarget.Battle,
						"Scenes/Battle/Practice", 1.0f);
				}

				return "SNone";
			}

			return "SJump";
		}

		/// <summary>
		/// Works only from the idle SNone state, so presses during loading, summoning or an ongoing
		/// jump are ignored.
		/// </summary>
		public void JumpToGame()
		{
			if (_stateProcess.CurrentState == "SNone")
			{
				_try = false;
				TutorialBkg.gameObject.SetActive(false);
				Tap.gameObject.SetActive(false);
				_stateProcess.Reset("SJump");
			}
		}
		/// <summary>
		/// Only from SNone: asks for confirmation and logs an analytics event, then shows a
		/// rewarded ad. The jump in try mode starts inside the ad callback. Declining does nothing.
		/// </summary>
		public void JumpToTry()
		{
			if (_stateProcess.CurrentState == "SNone")
			{
				CommonUIManager.Instance.Ask("ui_try_confirm", () =>
				{
					Analytics.CustomEvent("ad_try_character");
					GameTool.ShowRewardAds(() =>
					{
						_try = true;
						TutorialBkg.gameObject.SetActive(false);
						Tap.gameObject.SetActive(false);
						_stateProcess.Reset("SJump");
					});
				}, () =>
				{
        
				});
			}
		}
 

		/// <summary>
		/// The state machine is advanced here and again in LateUpdate.
		/// </summary>
		protected void Update()
		{
			_stateProcess.Update();
		}

		public void OnOption()
		{
			Option.Activate();
		}
		public void OnShopPanel()
		{
			SoundManager.Play("audio_ui_click|Common");
			ShopPanel.Activate();
		}
		public void OnCloseShopPanel()
		{
			SoundManager.Play("audio_ui_close|Common");
			ShopPanel.OnClose();
		}
		public void OnFB()
		{
			Application.OpenURL("https://www.facebook.com/examplestudio/");
		}
		public void OnSite()
		{
			Application.OpenURL("http://www.examplestudio.example/");
		}
		string MyEscapeURL(string url)
		{
			return WWW.EscapeURL(url).Replace("+", "%20");
		}
		public void OnOpenCredits()
		{
			SoundManager.Play("audio_ui_click|Common");
			CreditsPanel.Activate();
		}

		protected void LateUpdate()
		{
			_stateProcess.Update();
		}
	}
}
