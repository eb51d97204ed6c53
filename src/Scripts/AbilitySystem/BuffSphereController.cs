/*
 * Keeps a timed aura that gives a named buff to living, active members of one party while they are
 * within Range of this object, and takes it away when they leave. Update rescans that party each
 * frame and tracks buffed units in _unitsInRange, so AddBuff runs once per entry. Activate must
 * run before reuse to clear that list and the timer; the fade and Deactivate remove every tracked
 * buff.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine.SceneManagement;
using System;
using EZCameraShake;


namespace Game 
{
	public class BuffSphereController : SkillObj
	{
		public PP.PhantomParticle Effect;

		public string BuffName = string.Empty;
		public int BuffLevel = 0;

		/// <summary>
		/// Party1Tag selects Party1; any other value, empty included, makes Update scan Party2.
		/// </summary>
		public string ApplyTag = string.Empty;
		public float Range = 15f;
		public float Life = 4f;

		public UnitController Sender;
		protected float _elapsedTime = 0f;
		/// <summary>
		/// Units now holding this sphere's buff; being listed here is what stops AddBuff repeating
		/// on each frame a unit stays inside.
		/// </summary>
		protected List<UnitController> _unitsInRange = new List<UnitController> ();
		protected bool _fadingOut = false;

		public override void OnPreInit ()
		{
			Effect.Initialize (false);
		}

		public override void OnPreview ()
		{
			Effect.Reset ();		
		}

		public void Activate ()
		{
			gameObject.SetActive (true);
			_unitsInRange.Clear ();
			_elapsedTime = 0;
			Effect.Reset ();
			_fadingOut = false;
		}

		public void Deactivate ()
		{
			for (int i = 0; i < _unitsInRange.Count; i ++)
			{
				_unitsInRange[i].Data.BuffMgr.RemoveBuff (BuffName);			
			}
			Effect.Stop ();
			gameObject.SetActive (false);
		}

		void Update ()
		{
			if (GameManager.Instance == null)
				return;
			
			_elapsedTime += Time.deltaTime;

            // With Life 4 the fade starts after 3.7 s, leaving StopSmoothly's 0.3 s to end by
            // Life; the flag makes buff removal run once, and later frames return early.
            if (_elapsedTime > Life - 0.3f && _fadingOut == false)
            {
                _fadingOut = true;
                Effect.StopSmoothly(0.3f);
                for (int i = 0; i < _unitsInRange.Count; i ++)
                {
                    _unitsInRange[i].Data.BuffMgr.RemoveBuff (BuffName);
                }
            }

            if (_fadingOut == true)
            {
                return;
            }

			List<UnitController> party = ApplyTag != GameDef.Party1Tag ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;
			for (int i = 0; i < party.Count; i ++)
			{
				if (party[i].IsDead || !party[i].gameObject.activeSelf)
					continue;

				Vector3 dist = party[i].transform.position - transform.position;

				if (dist.sqrMagnitude <= Range * Range && !_unitsInRange.Contains (party[i]))
				{
					_unitsInRange.Add (party[i]);
					party[i].Data.BuffMgr.AddBuff (BuffName, BuffLevel, Sender);
				}
			}

			for (int i = 0; i < _unitsInRange.Count; i ++)
			{
				// Squared distances avoid a square root: with Range 15, a unit 16 away gives 256 >
				// 225 and drops out. The break lets at most one unit leave per frame, so RemoveAt
				// never shifts an index the loop still needs.
				if ((_unitsInRange[i].transform.position - transform.position).sqrMagnitude > Range * Range)
				{
					_unitsInRange[i].Data.BuffMgr.RemoveBuff (BuffName);
					_unitsInRange.RemoveAt (i);
					break;
				}
			}
		}
	}
}
