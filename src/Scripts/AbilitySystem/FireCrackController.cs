/*
 * Sweeps a widening strip of damage in front of the object for 0.7 seconds after Activate. Each
 * enemy is hurt once and can also get a buff.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine.SceneManagement;
using System;
using EZCameraShake;

namespace Game 
{
	public class FireCrackController : SkillObj
	{
		public PP.PhantomParticle Effect;
		public string ExplodeEffect = string.Empty;
		public string BuffAdd = string.Empty;

		protected SkillData _skill;
		protected UnitController _attacker;
		protected float _elapsedTime = 0f;
		protected List<UnitController> _hurtedUnits = new List<UnitController> ();
		protected float _spreadSpeed = 60f;

		public override void OnPreInit ()
		{
			Effect.Initialize (false);
		}

		public override void OnPreview ()
		{
			Effect.Reset ();
		}

		public void Activate (SkillData skill, UnitController unit)
		{
			_skill = skill;
			_attacker = unit;
			_hurtedUnits.Clear ();
			Effect.Reset ();		
			gameObject.SetActive (true);
			_elapsedTime = 0f;
		}

		void Update ()
		{
			if (_attacker == null)
				return;

			_elapsedTime += Time.deltaTime;

			if (_elapsedTime > 0.7f)
				return;							

			// The half width grows at 60 units per second, for example 30 at 0.5s and about 42 by
			// the 0.7s cutoff, while the 9 argument stays fixed.
			float halfWidth = _spreadSpeed * _elapsedTime;						

			var units = GameTool.GetUnitsInRect (transform, _attacker.EnemyTag, 9f, halfWidth);	

			for (int i = 0; i < units.Count; i++)
			{
				if (! _hurtedUnits.Contains (units[i]))
				{
					// do hurt
					_hurtedUnits.Add (units[i]);
					Vector3 dir = units [i].transform.position - transform.position;
					// A unit under 1 unit from the origin would give a near-zero direction, so the
					// object's forward is used instead.
					if (dir.sqrMagnitude < 1f)
						dir = transform.forward;

					units [i].Hurt (_attacker, _skill.CalculateDamage (units [i]), dir.normalized, ExplodeEffect + "|" + _skill.PrefId, EHitDir.Forward, 50f, 0.2f);

					if (!string.IsNullOrEmpty (BuffAdd))
						units [i].Data.BuffMgr.AddBuff (BuffAdd, _skill.Level, _attacker);
				}
			}
		}
	}
}
