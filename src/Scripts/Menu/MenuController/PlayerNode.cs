/*
 * Drives the menu-scene player party. It spawns pooled UnitVisual models for the battle unit, an
 * optional aid unit, or every finished unit in the final scene, and plays timed summon, revive and
 * rebirth sequences through a StateProcess ticked from Update. Awake registers the four state
 * functions before any Reset call can name them; Init then rebuilds the visual lists through
 * InitTeammate, and Activate picks the opening state from the menu type. _visuals holds the models
 * that SetPosition, ShowRun and ShowAttack drive, while _showVisuals holds the subset that the
 * current summon state reveals. CancelAid, SummonAid and Reborn act only while the state is
 * "SNone".
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Game
{
	public class PlayerNode : MonoBehaviour
	{
		public Camera MyCamera;
		public Xft.XffectComponent Glitch;
		public UnityEngine.UI.RawImage PartnerSlot;

		protected EnvMenuController.EType _menuType;

		protected List<UnitVisual> _visuals = new List<UnitVisual>();

		protected StateProcess _stateProcess = new StateProcess(false);
		/// <summary>
		/// Seconds a summon state waits before restoring animator speed and returning "SNone"; set
		/// to 2 after a lost battle and 1 otherwise.
		/// </summary>
		protected float _waitTime = 1.0f;

		private List<UnitVisual> _showVisuals = new List<UnitVisual>();
		public StateProcess State { get { return _stateProcess; } }
		/// <summary>
		/// Horizontal offset, in world units, between the node position and each party member when
		/// an aid unit is present.
		/// </summary>
		public static float DIST = 5.0f;
		/// <summary>
		/// Prefab ids that IsMage matches; their rebirth freeze starts after 0.5 s instead of 1.0
		/// s.
		/// </summary>
		protected static string[] MAGE = { "P2", "P4", "P6" };

		private void RegisterStateFunctions()
		{
			_stateProcess.RegisterState("SNone", SNone);
			_stateProcess.RegisterState("SSummoning", SSummoning);
			_stateProcess.RegisterState("SReborn", SReborn);
			_stateProcess.RegisterState("SInSpace", SInSpace);

			// Reset needs the names registered above; starting in "SNone" leaves the party idle
			// until Activate or an action picks another state.
			_stateProcess.Reset("SNone");
		}

		public string SNone(StateProcess owner)
		{
			return "SNone";
		}

		private bool IsMage(string prefId)
		{
			for (int i = 0; i < MAGE.Length; ++i)
			{
				if (MAGE[i] == prefId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rebirth cutscene keyed to elapsed state time, with each step behind its own Flag index:
		/// clip and effect at entry, then the animator is frozen and shaken for 3.4 s after 0.5 s
		/// for mage prefabs or 1.0 s otherwise, the glitch fires at 3.2 s, animation resumes at 4.3
		/// s, data and wing update at 4.4 s, and the menu scene reloads at 6.0 s. It never returns
		/// another state, so the scene load ends it.
		/// </summary>
		public string SReborn(StateProcess owner)
		{
			if (owner.Flag(0))
			{
				_visuals[0].Animator.Play("Reborn", -1, 0);
				GameTool.ReleaseEffectAt("eft_reborn|Menu", _visuals[0].CenterSlot.position);
				_visuals[0].DoShineLoop(1.0f, 5.5f, 0.2f);
			}

			float timeNeed = IsMage(GameManager.Instance.PlayerData.Player.PrefId) ? 0.5f : 1.0f;

			if (owner.CurStateElapsedTime > timeNeed)
			{
				if (owner.Flag(1))
				{
					_visuals[0].Animator.speed = 0.0f;
					_visuals[0].transform.DOShakePosition(3.4f, new Vector3(1, 0, 1), 40, 90, false, false);
				}
			}

			if (owner.CurStateElapsedTime > 3.2f &&
				owner.Flag(3))
			{
				Glitch.Active();
			}

			if (owner.CurStateElapsedTime > 4.3f)
			{
				if (owner.Flag(2))
				{
					_visuals[0].Animator.speed = 1.0f;
				}
			}

			if (owner.CurStateElapsedTime > 4.4f)
			{
				if (owner.Flag(5))
				{
					// Progress is reset and saved here, before the reload at 6.0 s, so the
					// reloaded menu reads the reborn player.
					UpdateRebornData();
					_visuals[0].LoadWing(GameManager.Instance.PlayerData.Player);
				}
			}

			if (owner.CurStateElapsedTime > 6.0f)
			{
				if (owner.Flag(4))
				{
					GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Menu, LoadingManager.ETarget.Menu, GameManager.Instance.PlayerData.GetStageDataByIndex(0).MenuLevel);
				}
			}

			return "SReborn";
		}

		/// <summary>
		/// Summon sequence for every entry in _showVisuals: effects appear at once, the models
		/// become visible after 0.15 s, and after _waitTime the state returns "SNone".
		/// </summary>
		public string SSummoning(StateProcess owner)
		{
			if (owner.Flag(1))
			{
				for (int i = 0; i < _showVisuals.Count; i++)
				{
					GameTool.ReleaseEffectAt("eft_summon|Menu", _showVisuals[i].transform.position);
				}
			}

			if (owner.CurStateElapsedTime > 0.15f)
			{
				if (owner.Flag(0))
				{
					for (int i = 0; i < _showVisuals.Count; i++)
					{
						_showVisuals[i].gameObject.SetActive(true);
						_showVisuals[i].DoShine();

						// After a lost battle the model starts on the revive clip frozen at its
						// first frame and waits 2 s; otherwise it idles and waits 1 s.
						if (GameManager.Instance.LoadingMgr.Prev == LoadingManager.ETarget.Battle && GameManager.Instance.LastBattleResult == GameManager.EBattleResult.Lose)
						{
							_showVisuals[i].Animator.Play("Base Layer.Death.Revive", 0, 0);
							_showVisuals[i].Animator.speed = 0.0f;

							_waitTime = 2.0f;
						}
						else
						{
							_showVisuals[i].Animator.Play("Base Layer.Idle");
							_showVisuals[i].Animator.speed = 1.0f;

							_waitTime = 1.0f;
						}
					}

					// Set back to Win after one use so that a later summon in the same menu does
					// not replay the revive pose.
					GameManager.Instance.LastBattleResult = GameManager.EBattleResult.Win;
				}
			}

			if (owner.CurStateElapsedTime > _waitTime)
			{
				for (int i = 0; i < _showVisuals.Count; i++)
				{
					_showVisuals[i].Animator.speed = 1.0f;
				}

				return "SNone";
			}

			return "SSummoning";
		}

		/// <summary>
		/// Same reveal as SSummoning, but only for the first visual, which is moved to a fixed spot
		/// and turned 180 degrees; it plays UnSelect instead of Idle when not reviving.
		/// </summary>
		public string SInSpace(StateProcess owner)
		{
			if (owner.Flag(0))
			{
				_showVisuals[0].transform.position = new Vector3(0, 1.31f, 1.43f);
				_showVisuals[0].transform.rotation = Quaternion.Euler(0, 180, 0);
				GameTool.ReleaseEffectAt("eft_summon|Menu", _showVisuals[0].transform.position);
			}

			if (owner.CurStateElapsedTime > 0.15f)
			{
				if (owner.Flag(1))
				{
					_showVisuals[0].gameObject.SetActive(true);
					_showVisuals[0].DoShine();

					if (GameManager.Instance.LoadingMgr.Prev == LoadingManager.ETarget.Battle && GameManager.Instance.LastBattleResult == GameManager.EBattleResult.Lose)
					{
						_showVisuals[0].Animator.Play("Base Layer.Death.Revive", 0, 0);
						_showVisuals[0].Animator.speed = 0.0f;

						_waitTime = 2.0f;
					}
					else
					{
						_showVisuals[0].Animator.Play("Base Layer.UnSelect");
						_showVisuals[0].Animator.speed = 1.0f;

						_waitTime = 1.0f;
					}
				}
			}

			if (owner.CurStateElapsedTime > _waitTime)
			{
				_showVisuals[0].Animator.speed = 1.0f;
				return "SNone";
			}

			return "SInSpace";
		}

		private void Awake()
		{
			RegisterStateFunctions();
		}

		/// <summary>
		/// Must run before Activate, because it fills the _showVisuals list that the summon states
		/// index.
		/// </summary>
		public void Init(EnvMenuController.EType menuType)
		{
			_menuType = menuType;
			MyCamera.gameObject.SetActive(true);

			_visuals = new List<UnitVisual>();
			_showVisuals.Clear();

			InitTeammate();
		}

		/// <summary>
		/// Normal menus summon the party, Dead menus use the single-unit SInSpace reveal, and any
		/// other type stays idle.
		/// </summary>
		public void Activate(EnvMenuController.EType menuType)
		{
			_menuType = menuType;
			
			if (_menuType == EnvMenuController.EType.Normal)
			{
				_stateProcess.Reset("SSummoning");
			}
			else if (_menuType == EnvMenuController.EType.Dead)
			{
				_stateProcess.Reset("SInSpace");
			}
			else
			{
				_stateProcess.Reset("SNone");
			}
		}
		public void ShowRun(Vector3 goal)
		{			
			for (int i = 0; i < _visuals.Count; ++i)
			{
				_visuals[i].TriggerRun();
				_visuals[i].Animator.SetFloat("Input Z", 1);
			}
		}

		/// <summary>
		/// Attack clip speed follows the prefab name: P2, P4 and P6 play at 2x, P3 and P5 at 1.5x,
		/// and other names keep their current speed.
		/// </summary>
		public void ShowAttack(Vector3 goal)
		{
			for (int i = 0; i < _visuals.Count; ++i)
			{
				_visuals[i].TriggerRun(false);
				_visuals[i].ShowWeapon(true);
				_visuals[i].Animator.Play("Base Layer.Attacks.Attack1");
				_visuals[i].LookAtPos(goal);

				if (_visuals[i].gameObject.name == "P2")
				{
					_visuals[i].Animator.speed = 2.0f;
				}
				else if (_visuals[i].gameObject.name == "P3")
				{
					_visuals[i].Animator.speed = 1.5f;
				}
				else if (_visuals[i].gameObject.name == "P4")
				{
					_visuals[i].Animator.speed = 2.0f;
				}
				else if (_visuals[i].gameObject.name == "P5")
				{
					_visuals[i].Animator.speed = 1.5f;
				}
				else if (_visuals[i].gameObject.name == "P6")
				{
					_visuals[i].Animator.speed = 2.0f;
				}
			}
		}

		/// <summary>
		/// Needs at least one entry in _visuals. Example with DIST 5 and pos (0,0,0) on an aid
		/// level: two visuals go to (-5,0,0) and (5,0,0), and a single one goes to (-5,0,0);
		/// without aid the first visual sits on pos.
		/// </summary>
		public void SetPosition(Vector3 pos)
		{
			transform.position = pos;

			if (GameManager.Instance.PlayerData.CurLevelData.NeedAid)
			{
				if (_visuals.Count == 2)
				{
					_visuals[0].transform.position = pos + Vector3.left * DIST;
					_visuals[1].transform.position = pos + Vector3.right * DIST;
				}
				else
				{
					_visuals[0].transform.position = pos + Vector3.left * DIST;
				}
			}
			else
			{
				_visuals[0].transform.position = pos;
			}
		}
		
		/// <summary>
		/// Hides and drops any visual at index 1 before appending, so a list that starts with at
		/// most two entries keeps at most the battle unit plus one aid. The new model comes from
		/// the pool keyed "prefId|prefId", sits at the node position and stays hidden until a
		/// summon state shows it.
		/// </summary>
		private UnitVisual PutVisual(int index, int unitId)
		{
			if (_visuals.Count > 1)
			{
				UnitVisual tobeRemoved = _visuals[1];
				_visuals.RemoveAt(1);
				tobeRemoved.gameObject.SetActive(false);
			}

			var menuUnits = GameManager.Instance.PlayerData.Units;
			
			string prefId = menuUnits[unitId].PrefId;
			var originalVisual = ResourceCache.Pool.GetObject(prefId + "|" + prefId);
			UnitVisual newVisual = originalVisual.GetComponent<UnitVisual>();
			newVisual.Init(null, menuUnits[unitId], menuUnits[unitId].SoulId);

			newVisual.transform.position = transform.position;
			newVisual.gameObject.SetActive(false);

			_visuals.Add(newVisual);

			return newVisual;
		}

		public void InitTeammate()
		{
			_showVisuals.Clear();
			_visuals.Clear();

			// The final lineup requires every stage cleared; otherwise the branches below choose
			// battle unit plus aid, battle unit alone, or the final lineup for other menu types.
			if (GameManager.Instance.PlayerData.Player.AllStageFinished &&
				_menuType == EnvMenuController.EType.Final)
			{
				InitFinalTeammates();
				return;
			}

			if (GameManager.Instance.PlayerData.AidUnit >= 0 &&
				GameManager.Instance.PlayerData.CurLevelData.NeedAid &&
				_menuType == EnvMenuController.EType.Normal)
			{
				UnitVisual visualA = PutVisual(0, GameManager.Instance.PlayerData.BattleUnit);
				visualA.gameObject.SetActive(false);
				_showVisuals.Add(visualA);

				visualA = PutVisual(1, GameManager.Instance.PlayerData.AidUnit);
				visualA.gameObject.SetActive(false);
				_showVisuals.Add(visualA);
			}
			else if (_menuType == EnvMenuController.EType.Dead ||
					_menuType == EnvMenuController.EType.Normal)
			{
				UnitVisual visualA = PutVisual(0, GameManager.Instance.PlayerData.BattleUnit);
				visualA.gameObject.SetActive(false);
				_showVisuals.Add(visualA);
			}
			else
			{
				InitFinalTeammates();
			}
		}

		/// <summary>
		/// Places each unit whose stages are all finished at the FinalPoints entry with the same
		/// index as the unit, so FinalPoints needs as many entries as Units. These models are not
		/// added to _visuals or _showVisuals.
		/// </summary>
		private void InitFinalTeammates()
		{
			for (int i = 0; i < GameManager.Instance.PlayerData.Units.Count; ++i)
			{
				UnitData data = GameManager.Instance.PlayerData.Units[i];
				if (!data.AllStageFinished)
					continue;

				UnitVisual visual = ResourceCache.Pool.GetObject(data.PrefId + "|none").GetComponent<UnitVisual>();
				visual.Init(null, null, data.SoulId);

				visual.transform.position = EnvMenuController.Instance.FinalPoints[i].position;
				visual.gameObject.SetActive(true);
				visual.transform.rotation = EnvMenuController.Instance.FinalPoints[i].rotation;

				visual.HideWeapon();
				visual.Animator.Play("UnSelect");
			}
		}

		public void CancelAid()
		{
			if (_stateProcess.CurrentState != "SNone")
				return;

			if (_visuals.Count > 1)
			{
				_visuals[1].gameObject.SetActive(false);
				_visuals.RemoveAt(1);
			}
		}

		/// <summary>
		/// Returns false unless idle. Only the aid goes into _showVisuals, so the restarted
		/// SSummoning reveals just the newcomer while the battle unit moves left and the aid moves
		/// right by DIST.
		/// </summary>
		public bool SummonAid()
		{
			if (_stateProcess.CurrentState != "SNone")
				return false;

			_showVisuals.Clear();

			UnitVisual visualA = PutVisual(1, GameManager.Instance.PlayerData.AidUnit);
			visualA.gameObject.SetActive(false);
			_showVisuals.Add(visualA);

			_visuals[0].transform.position = transform.position + Vector3.left * DIST;
			_visuals[1].transform.position = transform.position + Vector3.right * DIST;

			_stateProcess.Reset("SSummoning");
			return true;
		}

		/// <summary>
		/// Increments the rebirth count, refreshes pref data, resets level, stage and every skill
		/// level, saves, then submits the rebirth achievement.
		/// </summary>
		private void UpdateRebornData()
		{
			GameManager.Instance.PlayerData.Player.Reborn += 1;
			GameManager.Instance.PlayerData.Player.RefreshDataPref();

			GameManager.Instance.PlayerData.Player.Level = 1;
			GameManager.Instance.PlayerData.Player.CurStageFailed = false;
			GameManager.Instance.PlayerData.Player.CurStage = 0;
			foreach (var skillData in GameManager.Instance.PlayerData.Player.SkillMgr.SkillList)
			{
				skillData.Level = 0;
			}

			GameManager.Instance.PlayerData.SaveCurrentPlayer();
			
			KTGameCenter.SharedCenter().SubmitAchievement(100, "rebirth_once");
		}

		/// <summary>
		/// Ignored unless the state is idle and fewer than 3 rebirths are recorded. The Final menu
		/// applies the reset and reloads at once; other menus play the SReborn cutscene, which does
		/// the same at its end.
		/// </summary>
		public void Reborn()
		{
			if (_stateProcess.CurrentState != "SNone")
				return;

			if (GameManager.Instance.PlayerData.Player.Reborn >= 3)
				return;

			if (_menuType == EnvMenuController.EType.Final)
			{
				UpdateRebornData();
				GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Menu, LoadingManager.ETarget.Menu, GameManager.Instance.PlayerData.GetStageDataByIndex(0).MenuLevel);
			}
			else
			{
				_stateProcess.Reset("SReborn");
			}
		}

		/// <summary>
		/// Ticks the state machine each frame; the registered state functions run only through this
		/// call.
		/// </summary>
		private void Update()
		{
			_stateProcess.Update();
		}

	}
}
