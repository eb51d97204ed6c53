/*
 * Runs a particle storm in which each collision causes a ground explosion. Activate restarts the
 * emitter for a given duration, Update stops emission once that time is up and hides the object
 * when the emitter object is inactive. OnCollide places a pooled explosion effect, shakes the
 * camera and hurts enemies around the hit point.
 */
using UnityEngine;
using Pathfinding;
using UnityEngine.SceneManagement;
using System;
using EZCameraShake;

namespace Game
{
	public class FireStormController : SkillObj
	{
		public PP.PhantomParticle Emitter;
		public string ExplodeEffect;

		protected SkillData _skill;
		protected float _elapsedTime = 0f;
		public const float Radius = 9f;
		protected bool _activated;
		protected float _duration = 6f;

		public void Activate (SkillData skill, float duration)
		{
			gameObject.SetActive (true);
            Emitter.Reset();
			_skill = skill;
			_duration = duration;
			_elapsedTime = 0f;
			_activated = true;
		}

		public override void OnPreInit ()
		{
			Emitter.Initialize (false);
		}

		public override void OnPreview ()
		{
			Emitter.Reset ();
		}

		public override void Stop ()
		{
			Emitter.Stop ();
		}

		void Update ()
		{
			if (!_activated)
				return;
			
			_elapsedTime += Time.deltaTime;

			if (_elapsedTime > _duration)
			{
				Emitter.StopEmit ();
			}

		    if (Emitter.gameObject.activeSelf == false)
		    {
		        gameObject.SetActive(false);
		        _activated = false;
            }
		}

		public void OnCollide (PP.CollideParam param)
		{
			Vector3 pos = param.CollidePos;
			pos.y = 0.1f;			

			// One random factor between 0.9 and 1.2 scales the shake, the effect scale (2.16 to
			// 2.88) and the damage radius (8.1 to 10.8) together.
			float rand = UnityEngine.Random.Range (0.9f, 1.2f);
			// camera shake
			EZCameraShake.CameraShaker.Instance.StartShake (1.5f * rand, 16f, 0f, .4f, 0.4f);
            PP.PhantomParticle partEffect = ResourceCache.Pool.GetObject(ExplodeEffect + "|Skill36", true).GetComponent<PP.PhantomParticle>();
			partEffect.transform.position = pos;
			partEffect.Scale = 2.4f * rand;
			partEffect.Reset ();

			var units = GameTool.GetEnemiesInRadius (_skill.Controller, pos, Radius * rand);
            // No hit list is kept, so an enemy inside several overlapping explosions is hurt by
            // each one.
            foreach (UnitController unit in units)
			{
                unit.Hurt (_skill.Controller, _skill.CalculateDamage (unit), Vector3.down, "eft_fire_explode|Skill36", EHitDir.Forward, -1f, 0.4f);
            }
		}
	}
}
