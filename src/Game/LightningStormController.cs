/*
 * Runs a lightning storm skill. Collisions reported to OnCollide queue timed strike points. Once
 * Activate has set the skill, Update damages every enemy within RADIUS of a point 0.8 seconds
 * after that point was queued. The emitter stops after Param1 seconds, and this object hides
 * itself once the emitter's object turns inactive.
 */
using UnityEngine;
using System.Collections.Generic;
using Xft;
using PP;
using DG.Tweening;

namespace Game
{
	public class LightningStormController : SkillObj 
	{
		public PhantomParticle Emitter;

		public List<ExplodePoint> _points = new List<ExplodePoint>();

		public class ExplodePoint
		{
			public Vector3 Point;
			public float Time;

			public ExplodePoint(Vector3 point,float time)
			{
				Point = point;
				Time = time;
			}
		}

		protected SkillData _skill;
        
		public const float RADIUS = 9;

		protected float _elapsedTime = 0;
		protected float _duration = 6;

		public LightningStormController()
		{
		}

		void CheckPoints()
		{
			// Only the first point older than 0.8 seconds is handled each frame, because the loop
			// breaks after removing it; any other due points wait for later frames.
			for (int i = 0; i < _points.Count; i++) {
				if (Time.time - _points [i].Time > 0.8f) {
					var list =  GameTool.GetEnemiesInRadius (_skill.Controller, _points [i].Point, RADIUS);
					for (int j = 0; j < list.Count; j++) {
						var unit = list[j];
						unit.Hurt (_skill.Controller, _skill.CalculateDamage(unit), Vector3.down, "eft_hit_blood|Battle", EHitDir.Forward);
					}
					_points.RemoveAt (i);
					SoundManager.Play ("audio_explode2|Skill64", 2,1);
					break;
				}
			}
		}

		public void Activate(SkillData skill)
		{
			gameObject.SetActive (true);
			_points.Clear ();
			_elapsedTime = 0;
			_skill = skill;
			// Param1 is treated as the emit time in seconds and is compared against _elapsedTime
			// in Update.
			_duration = _skill.Param1;

			Emitter.Reset ();

		}

		#region implemented abstract members of SkillObj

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

		#endregion

		void Update()
		{
			if (_skill == null) {
				return;
			}
			CheckPoints ();
			_elapsedTime += Time.deltaTime;
			if (_elapsedTime > _duration) {
				Emitter.StopEmit ();
			}

			if (!Emitter.gameObject.activeSelf) {
				this.gameObject.SetActive (false);
			}
		}
        public void OnCollide(PP.CollideParam param)
        {
            Vector3 pos = param.CollidePos;
            pos.y = 0;

            _points.Add(new ExplodePoint(param.CollidePos, Time.time));


        }
    }
}
