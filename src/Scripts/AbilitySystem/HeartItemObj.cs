/*
 * Controls a heart pickup that heals a party member by their MaxHP. In SWaitPlayer it waits for
 * someone to come within range. After 4 seconds it flies by itself toward the living member with
 * the lowest PHP, using SFollowToUnit. Either path plays the pickup effect, heals the unit and
 * deactivates the object, and Activate restarts the wait.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

namespace Game
{
	public class HeartItemObj : MonoBehaviour
	{
		public PP.PhantomParticle Effect;
		
		protected UnitController _followUnit;
		public const float RADIUS = 2.0f;

				
		protected StateProcess _stateProcess = new StateProcess (false);	

		void RegisterStateFunctions ()
		{
			_stateProcess.RegisterState ("SNone", SNone);
			_stateProcess.RegisterState ("SFollowToUnit", SFollowToUnit);
			_stateProcess.RegisterState ("SWaitPlayer", SWaitPlayer);
			_stateProcess.Reset ("SWaitPlayer");
		}

		void Awake ()
		{
			RegisterStateFunctions ();
		}

		public string SNone (StateProcess owner)
		{
			return "SNone";
		}

		public string SFollowToUnit (StateProcess owner)
		{
			Vector3 mov = _followUnit.Visual.transform.position - transform.position;
			mov.y = 0f;

			transform.position += (mov.normalized * 40f * Time.deltaTime);
						
			Vector3 p1 = transform.position;
			p1.y = 0f;
			Vector3 dist = _followUnit.Visual.transform.position - p1;
			float sqDist = dist.sqrMagnitude;
			
			// An sqrMagnitude of 4 means a distance of 2. At 40 units per second, a 60 fps frame
			// moves about 0.67, so at that frame rate the heart cannot skip past this range.
			if (sqDist <= 4)
			{								
				GameTool.ReleaseEffectAt ("eft_heart_pickup|Battle", transform.position);
				Effect.StopSmoothly (0.5f);
				_followUnit.AddHP (_followUnit, "item_heart", _followUnit.Data.MaxHP);
				gameObject.SetActive (false);
				return "SNone";
			}			

			return "SFollowToUnit";
		}

		public string SWaitPlayer (StateProcess owner)
		{
			// For the first 0.2 seconds after a reset, nearby units are ignored.
			if (owner.CurStateElapsedTime < 0.2f)
				return "SWaitPlayer";

			List<UnitController> party = GameManager.BattleMgr.Party1;
			if (owner.CurStateElapsedTime > 4f && owner.Flag (2))
			{
				// no one find me:
				List<UnitController> lst = new List<UnitController> ();
				for (int i = 0; i < party.Count; i ++)
				{
					if (!party[i].IsDead)
						lst.Add (party[i]);
				}

				if (lst.Count > 0)
				{
					// Sorting ascending by PHP puts the member with the lowest value first.
					lst.Sort ( (a, b) => {
						return a.Data.PHP.CompareTo (b.Data.PHP);
					} );

					_followUnit = lst[0];
					return "SFollowToUnit";
				}
				else
				{
					for (int i = 0; i < party.Count; i ++)
					{
						if (party[i].Mode == UnitController.EMode.Player && !party[i].IsDead)
						{
							_followUnit = party[i];
							return "SFollowToUnit";
						}
					}

					// Reached when no target is found, so the heart disappears without healing
					// anyone.
					GameTool.ReleaseEffectAt ("eft_heart_pickup|Battle", transform.position);	
					Effect.StopSmoothly (0.5f);
					gameObject.SetActive (false);
					return "SNone";
				}
			}
			
			for (int i = 0; i < party.Count; i ++)
			{
				// Only the heart's height is flattened, so the unit's own y still adds to the
				// distance. The first party member in list order that is within range takes the
				// heal.
				Vector3 p1 = transform.position;
				p1.y = 0f;
				
				Vector3 dist = party[i].Visual.transform.position - p1;
				float sqDist = dist.sqrMagnitude;
				
				if (sqDist <= 4)
				{					
					GameTool.ReleaseEffectAt ("eft_heart_pickup|Battle", transform.position);	
					Effect.StopSmoothly (0.5f);
					party[i].AddHP (party[i], "item_heart", party[i].Data.MaxHP);
					gameObject.SetActive (false);
					return "SNone";
				}
			}

			return "SWaitPlayer";
		}

		public void Activate ()
		{
			gameObject.SetActive (true);
			_stateProcess.Reset ("SWaitPlayer");
		}

		void Update ()
		{
			if (GameManager.Instance == null)
				return;
			
			_stateProcess.Update ();
		}

		void OnGUI ()
		{

		}
	}
}
