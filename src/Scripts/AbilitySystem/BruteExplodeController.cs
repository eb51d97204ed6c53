/*
 * Plays a three-stage shockwave around an attacking unit. Each stage restarts one particle effect,
 * stuns enemies within a growing radius and shakes the camera. Activate fires the first stage at
 * once, and Update fires the later two on a timer. The stages share _hurtedUnits, so an enemy is
 * stunned at most once per activation. The object hides itself once all three effect objects are
 * inactive.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine.SceneManagement;
using System;
using EZCameraShake;


namespace Game 
{
	public class BruteExplodeController : SkillObj
	{
		public PP.PhantomParticle Explode1;
		public PP.PhantomParticle Explode2;
		public PP.PhantomParticle Explode3;
		
		protected SkillData _skill;
		protected UnitController _attacker;
		protected float _elapsedTime = 0f;
		protected int _step = 0;
		/// <summary>
		/// Enemies already stunned in this activation. Activate clears it, so the later, larger
		/// radii only stun units that were not caught before.
		/// </summary>
		protected List<UnitController> _hurtedUnits = new List<UnitController> ();

		public override void OnPreInit ()
		{
			Explode1.Initialize (false);
			Explode2.Initialize (false);
			Explode3.Initialize (false);
		}

		public override void OnPreview ()
		{
			Explode1.Reset ();
			Explode2.Reset ();
			Explode3.Reset ();
		}

		public void Activate (SkillData skill, UnitController unit)
		{
			_skill = skill;
			_attacker = unit;

			_hurtedUnits.Clear ();
			gameObject.SetActive (true);
			_elapsedTime = 0f;
			Explode1.Reset ();
			Explode2.gameObject.SetActive (false);
			Explode3.gameObject.SetActive (false);
			_step = 0;

			DoHurt (12f);

			EZCameraShake.CameraShaker.Instance.StartShake (1.2f, 16f, 0f, .1f, .2f);

		}

		void DoHurt (float radius)
		{
			// do hurt
			List<UnitController> units = GameTool.GetEnemiesInRadius (_attacker, radius);

			for (int i = 0; i < units.Count; i++) {
				if (!_hurtedUnits.Contains (units [i])) {
					_hurtedUnits.Add (units [i]);

					// do hurt:
					units [i].Stun (_attacker, 2f, _skill.CalculateDamage (units [i]), Vector3.forward, "eft_tornado_explode|Skill77", EHitDir.Left);
				}
			}
		}

		void Update ()
		{
			if (_attacker == null)
				return;
			
			_elapsedTime += Time.deltaTime;

			// Steps are checked in order, so a long frame that jumps from 0.3s to 0.9s runs both
			// the radius 16 and radius 22 stages in the same Update.
			if (_elapsedTime > 0.4f && _step == 0) {
				Explode2.Reset ();
				_step = 1;
				DoHurt (16f);
				EZCameraShake.CameraShaker.Instance.StartShake (1.5f, 16f, 0f, .1f, .3f);
			}

			if (_elapsedTime > 0.8f && _step == 1) {
				Explode3.Reset ();
				DoHurt (22f);
				_step = 2;
				EZCameraShake.CameraShaker.Instance.StartShake (2f, 16f, 0f, .1f, .6f);
			}

			// if end:
			if (!Explode1.gameObject.activeSelf && !Explode2.gameObject.activeSelf && !Explode3.gameObject.activeSelf) {
				gameObject.SetActive (false);
			}
		}
	}

}
