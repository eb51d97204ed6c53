/*
 * Builds the enemy waves for a challenge run from the player's ChallengeSuccessCount. BuildData,
 * run from Start, picks three boss entries, either from the fixed team at that count in CTeams or
 * at random from AllBoss, and turns each into a one-unit wave that drops a heart. CUnit blends its
 * attributes and born-buff level between two attribute sets as the success count rises, and
 * GetReward lowers the gem reward in steps of five wins.
 */
namespace Game
{	
	using UnityEngine;
	using System.Collections.Generic;
	
	public class ChallengeData : MonoBehaviour
	{			
		public enum EReward
		{
			Exp,
			Gem
		}

		public class Reward
		{
			public EReward Type;
			public int Num;

			public Reward(EReward type, int num)
			{
				Type = type;
				Num = num;
			}
		}		

		[System.Serializable]
		public class CUnit
		{
			[HideInInspector]
			public const int MAX_CHALLENGE_COUNT = 5;

			public string Pref;			
			public UnitAttribute Fix1;
			public UnitAttribute Fix2;
			public List<string> BornBuff = new List<string>();			

			public CUnit()			
			{

			}

			public override string ToString()
			{
				return Pref;
			}

			/// <summary>
			/// t is 0 up to 4 successes, then (count - 4) / 5 capped at 1; count 7 gives t 0.6 and
			/// level round(1.8) = 2, and count 9 or more gives level 3. An empty BornBuff makes the
			/// index lookup throw.
			/// </summary>
			public BuffData GetBuff()
			{
				var s = BornBuff[Random.Range(0, BornBuff.Count)];

				var bd = new BuffData();
				float t = 0;
				if (GameManager.Instance.PlayerData.ChallengeSuccessCount > 4)
				{
					t = (GameManager.Instance.PlayerData.ChallengeSuccessCount - 4) / 5f;
				}

				if (t > 1f)
					t = 1f;

				bd.PrefId = s;
				bd.Level = Mathf.RoundToInt(Mathf.Lerp(0, 3, t));
				return bd;
			}

			/// <summary>
			/// Uses the same t curve to blend from Fix1 at t 0 to Fix2 at t 1; with Fix1.Hp 100,
			/// Fix2.Hp 200 and count 6, t is 0.4 and Hp is 140. Atk and Hp are rounded to ints.
			/// </summary>
			public UnitAttribute GetAttr()
			{
				var attr = new UnitAttribute();
				float t = 0;
				if(GameManager.Instance.PlayerData.ChallengeSuccessCount > 4)
				{
					t = (GameManager.Instance.PlayerData.ChallengeSuccessCount - 4) / 5f;
				}

				if (t > 1f)
					t = 1f;

				attr.AgiSpeed = Mathf.Lerp(Fix1.AgiSpeed, Fix2.AgiSpeed, t);
				attr.AnimSpeedMultiplier = Mathf.Lerp(Fix1.AnimSpeedMultiplier, Fix2.AnimSpeedMultiplier, t);
				attr.Atk = Mathf.RoundToInt(Mathf.Lerp(Fix1.Atk, Fix2.Atk, t));
				attr.Hp = Mathf.RoundToInt(Mathf.Lerp(Fix1.Hp, Fix2.Hp, t));
				attr.CDReduction = Mathf.Lerp(Fix1.CDReduction, Fix2.CDReduction, t);
				attr.DamageAddition = Mathf.Lerp(Fix1.DamageAddition, Fix2.DamageAddition, t);
				attr.DamageCut = Mathf.Lerp(Fix1.DamageCut, Fix2.DamageCut, t);

				return attr;
			}
		}

		[System.Serializable]
		public class EnemyTeam
		{
			public List<CUnit> Cunits = new List<CUnit>();
		}

		[System.Serializable]
		public class CID
		{
			public List<string> IDS = new List<string>(3);			
		}

		public EnemyTeam AllBoss;
		public List<CID> CTeams = new List<CID>();

		public List<UnitWave> Waves = new List<UnitWave>();		

		public ChallengeData()
		{

		}		

		/// <summary>
		/// Counts 0 to 4 give 30 gems, 5 to 9 give 15, 10 to 14 give 10, and 15 or more give 5; the
		/// initial 1-gem value is always replaced.
		/// </summary>
		public Reward GetReward()
		{
			var n = GameManager.Instance.PlayerData.ChallengeSuccessCount;

			var res = new Reward(EReward.Gem, 1);
			
			if(n < 5)
			{
				res = new Reward(EReward.Gem, 30);
			}
			else if(n < 10)
			{
				res = new Reward(EReward.Gem, 15);
			}
			else if(n < 15)
			{
				res = new Reward(EReward.Gem, 10);
			}
			else
			{
				res = new Reward(EReward.Gem, 5);
			}

			return res;
		}

		/// <summary>
		/// Adds the unit only when no entry with the same Pref is present, so the random pick
		/// yields distinct bosses.
		/// </summary>
		bool CheckAddCUnit(List<CUnit> cunits, CUnit trycunit)
		{
			foreach(var cs in cunits)
			{
				if (cs.Pref == trycunit.Pref)
					return false;
			}

			cunits.Add(trycunit);

			return true;
		}
        
		void Start()
		{
			BuildData();
		}

		public void BuildData()
		{
			Waves.Clear();

			List<ChallengeData.CUnit> cunits = new List<CUnit>();
			// Fixed teams are used while the count is below CTeams.Count, so the modulo here
			// equals the count itself.
			if (GameManager.Instance.PlayerData.ChallengeSuccessCount < CTeams.Count)
			{
				var index = GameManager.Instance.PlayerData.ChallengeSuccessCount % CTeams.Count;

				var idsByIndex = CTeams[index];
				for (int i = 0; i < idsByIndex.IDS.Count; i++)
				{
					// An ID that matches several AllBoss entries adds each of them; an ID that
					// matches none adds nothing.
					foreach(var cs in AllBoss.Cunits)
					{
						if(cs.Pref == idsByIndex.IDS[i])
						{
							cunits.Add(cs);
						}
					}
				}
			}
			else
			{
				//for random 3 boss
				for (int i = 0; i < 3; i++)
				{
					// Draws again until an unused boss comes up, so AllBoss needs at least three
					// distinct Pref values for this loop to end.
					while (true)
					{
						var r = Random.Range(0, AllBoss.Cunits.Count);
						var uc = AllBoss.Cunits[r];
						if (CheckAddCUnit(cunits, uc))
						{
							break;
						}
						else
						{
							continue;
						}
					}
				}
			}

			// Exactly three waves are built, so cunits must hold at least three entries; any
			// beyond the third are ignored.
			for(int i = 0; i < 3; i++)
			{
				var uw = new UnitWave();
				uw.Units = new List<UnitData>();

				var ud = new UnitData();
				ud.Build(cunits[i], GameManager.Instance.PlayerData.Player);
				ud.DropHeart = true;
				uw.Units.Add(ud);

				Waves.Add(uw);
			}
		}
	}
}
