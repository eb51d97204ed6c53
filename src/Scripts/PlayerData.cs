/*
 * Holds the player's save state (units, tutorial flags, currency, settings and cool-down
 * timestamps) and stores each field under its own tag through ES2, all in one encrypted file
 * addressed by query-string options. Save writes a single tag, always writing the version with it,
 * and Load reads back every tag that exists. Each of the three cool-downs (battery, challenge, EXP
 * x2) keeps a last-use time, which is saved, and a completion time derived from it, which is not.
 * The Reset methods, CancelBatteryTime and ContinueTime rebuild the completion times, which the
 * Check methods compare with the current time, and further properties resolve the current player
 * unit, partner and stage.
 */
using UnityEngine;
using System.Collections.Generic;
using AdvancedInspector;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Game
{
	public class PlayerData : MonoBehaviour
	{
		public enum EQuality
		{
			Low,
			Normal,
		}
		public const string SAVE_PATH = "config.db";
		public bool DebugUnit = false;
		/// <summary>
		/// Save writes this with every tag, and Load rewrites it when the stored version is lower.
		/// </summary>
		public int VERSION = 110;
		public List<UnitData> Units = new List<UnitData>();
		public int BattleUnit = 0;
		public int PracticeUnit = 0;
		// ---------tutorial----------
		public bool TutorialBattleFinished = false;
		public bool TutorialDashFinished = false;
		public bool TutorialAwakeFinished = false;
		public bool TutorialBonusCDFinished = false;
		public bool TutorialPartnerFinished = false;
		public bool TutorialUpgradeFinished = false;
		public bool TutorialBatteryRefreshFinished = false;
		public bool TutorialChallengeFinished = false;
		public int ChallengeSuccessCount = 0;
		// ---------tutorial---------
		public int PartnerId = -1;
        public LOCTABLE.ELANGUAGE Language;
		/// <summary>
		/// These are saved as plain ints by casting in Save.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _Exp = 0;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt Gems = 0;
		public bool ShowHint = true;
		public EQuality Quality = EQuality.Normal;

        protected System.DateTime _startTime;
		public System.DateTime LastBatteryCallTime = new System.DateTime(0);
        protected System.DateTime _batteryCompleteTime;
        public System.DateTime LastEXPCallTime = new System.DateTime(0);
        protected System.DateTime _ExpCompleteTime;
        public System.DateTime LastChallengeTime = new System.DateTime(0);
        protected System.DateTime _ChallengeCompleteTime;
        public const int CALL_RECOVER_TIME = 20;

		public int Exp
		{
			get { return (int)_Exp; }
			set 
			{
				// Every assignment saves at once, including the one Load makes when it restores
				// Exp.
				_Exp = value;
				Save("Exp");
			}
		}

        [Inspect(Priority = 0)]
        public void DeleteData()
        {
            ES2.Delete(SAVE_PATH);
        }

		void Awake()
		{
			_startTime = System.DateTime.Now;
			ContinueTime();
		}

		public int AidUnit
		{
			get
			{
				// The partner cannot be the battle unit itself, so that case reads as -1, which
				// BattleUnits treats as no aid.
				if (PartnerId == BattleUnit)
					return -1;
				else
					return PartnerId;
			}
			set
			{
				PartnerId = value;
			}
		}

		public int GetUnitIndex(UnitData unit)
		{
			for(int i = 0; i < Units.Count; i++)
			{
				if (Units[i].PrefId == unit.PrefId)
				{
					return i;
				}
			}
			return -1;
		}

		private string GetPathFor(string tag) {
			// The tag and the ES2 options go in the query string of a single file path, so every
			// tag lives in config.db.
			string path = SAVE_PATH + "?tag=" + tag + "&encrypt=true&password=SAVE_PASSWORD_PLACEHOLDER";
			return path;
		}

		public void Save (string tag) {
			string path = GetPathFor(tag);
			string versionPath = GetPathFor("VERSION");
			// The version is written before the tagged value, so any Save also stamps the current
			// VERSION.
			ES2.Save<int>(VERSION, versionPath);
			if (tag == "TutorialPartnerFinished")
			{
				ES2.Save(TutorialPartnerFinished, path);
			}
			else if (tag == "TutorialBonusCDFinished")
			{
				ES2.Save(TutorialBonusCDFinished, path);
			}
			else if (tag == "LastBatteryCallTime")
			{
				ES2.Save(LastBatteryCallTime, path);
			}
			else if (tag == "LastEXPCallTime")
			{
				ES2.Save(LastEXPCallTime, path);
			}
			else if (tag == "LastChallengeTime")
			{
				ES2.Save(LastChallengeTime, path);
			}
			else if (tag == "TutorialBattleFinished")
			{
				ES2.Save(TutorialBattleFinished, path);
			}
			else if (tag == "TutorialDashFinished")
			{
				ES2.Save(TutorialDashFinished, path);
			}
			else if (tag == "TutorialAwakeFinished")
			{
				ES2.Save(TutorialAwakeFinished, path);
			}
			else if (tag == "TutorialUpgradeFinished")
			{
				ES2.Save(TutorialUpgradeFinished, path);
			}
			else if (tag == "TutorialBatteryRefreshFinished")
			{
				ES2.Save(TutorialBatteryRefreshFinished, path);
			}
			else if (tag == "TutorialChallengeFinished")
			{
				ES2.Save(TutorialChallengeFinished, path);
			}
			else if (tag == "ShowHint")
			{
				ES2.Save(ShowHint, path);
			}
			else if (tag == "Exp")
			{
                int obscured_value = Exp;
				ES2.Save(obscured_value, path);
			}
			else if (tag == "Gems")
			{
				int obscured_value = (int)Gems;
				ES2.Save(obscured_value, path);
			}
			else if (tag == "ChallengeSuccessCount")
			{
				ES2.Save(ChallengeSuccessCount, path);
			}
			else if (tag == "BattleUnit")
			{
				ES2.Save(BattleUnit, path);
            }
            else if (tag == "Language")
            {
                ES2.Save(Language, path);
			}
			else if (tag == "Quality")
			{
				ES2.Save(Quality, path);
			}
			else 
			{
				// A tag that matches no named field is taken as a unit PrefId, and only the first
				// unit with that id is saved; a tag matching nothing saves only the version.
				for(int i = 0; i < Units.Count; i++)
				{
					if (Units[i].PrefId == tag)
					{
						ES2.Save(Units[i], path);
						break;
					}
				}
			}
        }
		public void Load () {
			// The obscured-int crypto key is set before any obscured value is loaded.
			CodeStage.AntiCheat.ObscuredTypes.ObscuredInt.SetNewCryptoKey(253253);
			string path = GetPathFor("VERSION");
			if (ES2.Exists(path))
			{
				int v = ES2.Load<int>(path);
				// Only an older stored version causes a rewrite; a newer or equal one is left as
				// it is.
				if (VERSION > v)
				{
					Save("VERSION");
				}
			}
			path = GetPathFor("TutorialPartnerFinished");
			if (ES2.Exists(path))
			{
				TutorialPartnerFinished = ES2.Load<bool>(path);
			}
			path = GetPathFor("TutorialBonusCDFinished");
			if (ES2.Exists(path))
			{
				TutorialBonusCDFinished = ES2.Load<bool>(path);
			}
			path = GetPathFor("LastBatteryCallTime");
			if (ES2.Exists(path))
			{
				LastBatteryCallTime = ES2.Load<System.DateTime>(path);
			}
			path = GetPathFor("LastEXPCallTime");
			if (ES2.Exists(path))
			{
				LastEXPCallTime = ES2.Load<System.DateTime>(path);
			}
			path = GetPathFor("LastChallengeTime");
			if (ES2.Exists(path))
			{
				LastChallengeTime = ES2.Load<System.DateTime>(path);
			}
			path = GetPathFor("TutorialBattleFinished");
			if (ES2.Exists(path))
			{
				TutorialBattleFinished = ES2.Load<bool>(path);
			}
			path = GetPathFor("TutorialDashFinished");
			if (ES2.Exists(path))
			{
				TutorialDashFinished = ES2.Load<bool>(path);
			}
			path = GetPathFor("TutorialAwakeFinished");
			if (ES2.Exists(path))
			{
				TutorialAwakeFinished = ES2.Load<bool>(path);
			}
			path = GetPathFor("TutorialUpgradeFinished");
			if (ES2.Exists(path))
			{
				TutorialUpgradeFinished = ES2.Load<bool>(path);
			}
			path = GetPathFor("TutorialBatteryRefreshFinished");
			if (ES2.Exists(path))
			{
				TutorialBatteryRefreshFinished = ES2.Load<bool>(path);
			}
			path = GetPathFor("TutorialChallengeFinished");
			if (ES2.Exists(path))
			{
				TutorialChallengeFinished = ES2.Load<bool>(path);
			}
			path = GetPathFor("BattleUnit");
			if (ES2.Exists(path))
			{
				BattleUnit = ES2.Load<int>(path);
			}
			path = GetPathFor("Gems");
			if (ES2.Exists(path))
			{
				Gems = ES2.Load<int>(path);
			}
			path = GetPathFor("Exp");
			if (ES2.Exists(path))
			{
				// Goes through the Exp setter, so loading Exp also saves it again.
				Exp = ES2.Load<int>(path);
			}
			path = GetPathFor("ChallengeSuccessCount");
			if (ES2.Exists(path))
			{
				ChallengeSuccessCount = ES2.Load<int>(path);
			}
			path = GetPathFor("ShowHint");
			if (ES2.Exists(path))
			{
				ShowHint = ES2.Load<bool>(path);
			}
            path = GetPathFor("Language");
            if (ES2.Exists(path))
            {
                Language = ES2.Load<LOCTABLE.ELANGUAGE>(path);
            }
			path = GetPathFor("Quality");
			if (ES2.Exists(path))
			{
				Quality = ES2.Load<EQuality>(path);
			}
			// Saved units replace the inspector's units, except in the editor with DebugUnit set,
			// where the inspector's units are kept.
			if (!DebugUnit || !Application.isEditor)
			{
				for(int i = 0; i < Units.Count; i++)
				{
					path = GetPathFor(Units[i].PrefId);
					if (ES2.Exists(path))
					{
						Units[i] = ES2.Load<UnitData>(path);
					}
				}
			}
        }

		public void ApplyQualitySetting()
		{
			string[] names = QualitySettings.names;
			if (Quality == EQuality.Low)
			{
				// Every matching name is applied because the loop has no early exit; when no name
				// matches, the quality level stays as it was.
				for(int i = 0; i < names.Length; i++)
				{
					if (names[i] == "Fastest")
					{
						QualitySettings.SetQualityLevel(i, true);
						Debug.Log("SetQuality Level To Fatest");
					}
				}
			}
			else
			{
				for(int i = 0; i < names.Length; i++)
				{
					if (names[i] == "Good")
					{
						QualitySettings.SetQualityLevel(i, true);
						Debug.Log("SetQuality Level To Good");
					}
				}
			}
		}

		public bool CurrentStageFailed
		{
			get
			{
				return Player.CurStageFailed;
			}
		}

        public bool CanUseExp2X
        {
            get {
                return true;
            }
        }

		public static bool SaveDataExist()
		{
			return ES2.Exists(SAVE_PATH);
		}

        public System.TimeSpan ChallengeCD
        {
            get
            {
                return new System.TimeSpan(2, 0, 0);
            }
        }

		public System.TimeSpan BatteryCD
		{
			get
			{
				return new System.TimeSpan(0, 6, 0);
			}
		}

		public System.TimeSpan EXPCD
		{
			get
			{
				return new System.TimeSpan(1, 0, 0);
			}
		}

        /// <summary>
        /// Each Reset method stamps the current time, derives the completion time from the fixed
        /// cool-down (2 h challenge, 6 min battery, 1 h EXP) and saves only the stamp.
        /// </summary>
        public void ResetChallengeTime()
        {
            LastChallengeTime = System.DateTime.Now;
            _ChallengeCompleteTime = LastChallengeTime.Add(ChallengeCD);
            Save("LastChallengeTime");
        }

		public void ResetBatteryTime()
		{
			LastBatteryCallTime = System.DateTime.Now;
			_batteryCompleteTime = LastBatteryCallTime.Add(BatteryCD);
			Save("LastBatteryCallTime");
		}

		public void ResetExpTime()
		{
			LastEXPCallTime = System.DateTime.Now;
			_ExpCompleteTime = LastEXPCallTime.Add(EXPCD);
			Save("LastEXPCallTime");
		}

		public void CancelBatteryTime()
		{
			LastBatteryCallTime = System.DateTime.Now;
			// Setting completion one second in the past makes CheckBatteryAvailable report ready
			// at once.
			_batteryCompleteTime = LastBatteryCallTime.Subtract(new System.TimeSpan(0, 0, 1));
			Save("LastBatteryCallTime");
		}

		/// <summary>
		/// Rebuilds all three completion times from the stamps. Load does not do this, so it must
		/// run after Load for restored stamps to take effect. The default stamp DateTime(0) plus a
		/// cool-down lies far in the past, so that timer reads as ready.
		/// </summary>
		public void ContinueTime()
		{
			_batteryCompleteTime = LastBatteryCallTime.Add(BatteryCD);
			_ExpCompleteTime = LastEXPCallTime.Add(EXPCD);
            _ChallengeCompleteTime = LastChallengeTime.Add(ChallengeCD);
		}

		// true when the battery can be called again; timeLeft: the cool-down still to wait (zero when ready)
		public bool CheckBatteryAvailable(out System.TimeSpan timeLeft)
		{
			return CheckCompleted(_batteryCompleteTime, out timeLeft);
		}

		// true when a challenge can be played again; timeLeft: the cool-down still to wait (zero when ready)
		public bool CheckChallengeAvailable(out System.TimeSpan timeLeft)
		{
			return CheckCompleted(_ChallengeCompleteTime, out timeLeft);
		}

		// true while the bought EXP x2 bonus runs; timeLeft: how long it still runs (zero when it doesn't)
		public bool CheckExp2xAvailable(out System.TimeSpan timeLeft)
		{
			// Inverted: the x2 bonus is on while its timer is still running.
			return !CheckCompleted(_ExpCompleteTime, out timeLeft);
		}

		/// <summary>
		/// Example: completion at 10:06 and now 10:02 leave 4 minutes and return false; at or after
		/// 10:06, timeLeft is clamped to zero and true is returned.
		/// </summary>
		private bool CheckCompleted(System.DateTime completeTime, out System.TimeSpan timeLeft)
		{
			timeLeft = completeTime - System.DateTime.Now;
			if (timeLeft > System.TimeSpan.Zero)
			{
				return false;
			}
			timeLeft = System.TimeSpan.Zero;
			return true;
		}

		public void SetPracticeUnit(UnitData unit)
		{
			for(int i = 0; i < Units.Count; i++)
			{
				if (Units[i].PrefId == unit.PrefId)
				{
					PracticeUnit = i;
					break;
				}
			}
		}

		/// <summary>
		/// The battle unit is always first, and the partner follows only when one is set and its
		/// stage needs aid; that stage is ReplayLevel when it is 0 or more, otherwise
		/// CurBattleStage.
		/// </summary>
		public List<int> BattleUnits
		{
			get
			{
				List<int> res = new List<int>();
				res.Add(BattleUnit);
				int level = GameManager.Instance.CurBattleStage;
				if (GameManager.Instance.ReplayLevel >= 0)
					level = GameManager.Instance.ReplayLevel;
				if (AidUnit >= 0 && GameManager.Instance.GetStage(level).NeedAid)
					res.Add(AidUnit);
				return res;
			}
		}

		public void SaveCurrentPlayer()
		{
			// Save routes the player's PrefId to its unit branch, so this stores the whole current
			// unit.
			Save(Player.PrefId);
		}

		public UnitData Player
		{
			get
			{
				// Indexes Units directly, so BattleUnit has to be a valid index.
				return Units[BattleUnit];
			}
		}

		public UnitData PlayerPractice
		{
			get
			{
				return Units[PracticeUnit];
			}
		}

		public int CurStage
		{
			get
			{
				return Player.CurStage;
			}
		}

        public UnitData Aid
        {
            get
            {
                return Units[AidUnit];
            }
        }

		public LevelData.LevelItem CurLevelData
		{
			get
			{
				return GameManager.Instance.GetStage(CurStage);
			}
		}

        public string CurMenuScene
        {
            get
            {
                // The checks run in order: all stages finished gives the final scene, a failed
                // current stage gives the space scene, and otherwise the stage's own MenuLevel is
                // used.
                if (Player.AllStageFinished)
                {
                    return "Scenes/Menu/Final";
                }
                else if (CurrentStageFailed)
                {
                    return "Scenes/Menu/Space";
                }
                else
                {
                    return CurLevelData.MenuLevel;
                }
            }
        }

		public LevelData.LevelItem GetStageDataByIndex(int index)
		{
			return GameManager.Instance.GetStage(index);
		}
	}
}
