/*
 * Expands a damaging ring around a caster: each frame it follows the caster's center slot, sizes
 * the ring from Curve over Duration, and hurts enemies within 3 units of that radius. _hurted
 * keeps one last-hit time per unit so an enemy is damaged at most once every 0.3 s. Update does
 * nothing until Activate supplies the caster and skill.
 */
using UnityEngine;
using System.Collections.Generic;
using PP;
using Xft;

namespace Game
{
	public class LightningFieldController : SkillObj 
	{
		public PhantomParticle Effect;
		public AnimationCurve Curve;

		protected UnitController _unit;

		public float MaxRadius = 25;

		public float Duration = 2;

		protected float _elapsedTime = 0;

		public class HurtedEnemy
		{
			public UnitController Unit;
			public float HurtTime;

			public HurtedEnemy(UnitController unit,float hurtTime)
			{
				Unit = unit;
				HurtTime = hurtTime;
			}
		}

		protected List<HurtedEnemy> _hurted = new List<HurtedEnemy>();

		protected SkillData _skill;

		public LightningFieldController()
		{
		}

		#region implemented abstract members of SkillObj
		public override void OnPreInit ()
		{
			Effect.Initialize (false);
		}

		public override void OnPreview ()
		{
			Effect.Reset ();
		}
		#endregion

		public void Activate(UnitController unit,SkillData skill)
		{
			_unit = unit;
			gameObject.SetActive (true);
			Effect.Reset ();
			// A fresh list drops hit records from the previous cast, whose times would clash with
			// the restarted clock.
			_hurted = new List<HurtedEnemy> ();
			_elapsedTime = 0;
			_skill = skill;
		}

		bool HurtContained(UnitController unit)
		{
			for (int i = 0; i < _hurted.Count; i++) {
				if (_hurted [i].Unit == unit) {
					// Only a hit under 0.3 s ago blocks; units never hit return false.
					if (_elapsedTime - _hurted [i].HurtTime < 0.3f) {
						return true;
					}
				}
			}
			return false;
		}

		void AddHurted(UnitController unit)
		{
			for (int i = 0; i < _hurted.Count; i++) {
				if (_hurted [i].Unit == unit) {
					// Updating the existing entry keeps a single record per unit.
					_hurted [i].HurtTime = _elapsedTime;
					return;
				}
			}
			_hurted.Add (new HurtedEnemy (unit,_elapsedTime));
		}

		void Update()
		{ 
			if (_unit == null) {
				return;
			}
				
			transform.position = _unit.Visual.CenterSlot.position;
			_elapsedTime += Time.deltaTime;

			float percent = _elapsedTime / Duration;
			// E.g. MaxRadius 25 and a curve value of 0.4 give a ring from radius 7 to 13. percent
			// is not clamped, so beyond Duration the curve's own wrap settings decide the radius.
			float curRadius = MaxRadius * Curve.Evaluate (percent);
			var enemies = GameTool.GetEnemiesInRing (_unit, _unit.VisualPos, curRadius - 3, curRadius + 3);
			for (int i = 0; i < enemies.Count; i++) {
				if (HurtContained (enemies [i])) {
					continue;
				}
				AddHurted (enemies [i]);
				Vector3 dir = enemies [i].transform.position - _unit.VisualPos;
				enemies[i].Hurt (_unit, _skill.CalculateDamage (enemies[i]), dir.normalized, "eft_lightning_field_explode|Skill62", EHitDir.Forward);

			}

		}

	}
}
