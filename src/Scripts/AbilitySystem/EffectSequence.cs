/*
 * Plays a list of particle effects at set times after activation and, when it has an owner,
 * damages enemies touched by a sphere that travels forward from this object. Activate resets the
 * timer, the hit list and every item's Triggered flag. Update then advances time, applies hits,
 * fires due items, and hides the object once every item has fired and its effect object has gone
 * inactive. With a null owner, as in the preview, there is no damage or camera shake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class EffectSequence : SkillObj
	{
		[Serializable]
		public class SequenceItem
		{
			public PP.PhantomParticle Effect;
			public float Time = 0f;
			public bool Triggered = false;
			public bool CameraShake = false;
			public float ShakeMag = 1.5f;
			public float ShakeTime = 0.5f;
		}

		protected UnitController _owner;
		protected SkillData _skill;
		public List<SequenceItem> Sequence = new List<SequenceItem> ();

		protected float _elapsedTime = 0f;
		/// <summary>
		/// Units already hit in this activation, so each enemy takes damage at most once however
		/// many frames it stays inside the sphere.
		/// </summary>
		protected List<UnitController> _hurtedUnits = new List<UnitController> ();
		public float SPEED = 30;
		public float RADIUS = 9f;

		public override void OnPreInit ()
		{
			for (int i = 0; i < Sequence.Count; i++)
			{
				SequenceItem item = Sequence[i];
				item.Effect.Initialize (false);
				item.Effect.gameObject.SetActive (false);
			}
		}

		public override void OnPreview ()
		{
			Activate (null, null);		
		}

		public void Activate (UnitController owner, SkillData skill)
		{
			_owner = owner;
			_hurtedUnits.Clear ();
			_skill = skill;

			gameObject.SetActive (true);
			_elapsedTime = 0f;

			for (int i = 0; i < Sequence.Count; i++)
			{
				SequenceItem item = Sequence[i];
				item.Triggered = false;
			}
		}

		void UpdateHurt ()
		{	
			// The sphere's centre moves SPEED units per second along forward: at 0.5 s with SPEED
			// 30 it sits 15 units ahead, with radius RADIUS.
			Vector3 pos = transform.position + transform.forward * _elapsedTime * SPEED;
			var units = GameTool.GetEnemiesInRadius (_owner, pos, RADIUS);			
			for (int i = 0; i < units.Count; i++)
			{
				UnitController aUnit = units[i];
				if (!_hurtedUnits.Contains (aUnit))
				{
					aUnit.Hurt (_owner, _skill.CalculateDamage (aUnit), transform.forward, "eft_lightning_explode|Skill27", EHitDir.Forward);
					_hurtedUnits.Add (aUnit);
				}
			}
		}

		void Update ()
		{
			if (_owner == null && Input.GetKeyDown (KeyCode.X))     // the preview's restart, not a skill's
			{
				Activate (null, null);
			}
			_elapsedTime += Time.deltaTime;
			if (_owner != null)
			{
				UpdateHurt ();
			}
			for (int i = 0; i < Sequence.Count; i++)
			{
				SequenceItem item = Sequence[i];
				if (_elapsedTime > item.Time && !item.Triggered)
				{
					item.Triggered = true;
					item.Effect.Reset ();

					if (item.CameraShake && _owner != null)
						EZCameraShake.CameraShaker.Instance.StartShake (item.ShakeMag, 16f, 0f, .4f, item.ShakeTime);
				}
			}

			// With an empty Sequence this stays true, so the object hides on its first frame.
			bool end = true;
			for (int i = 0; i < Sequence.Count; i++)
			{
				SequenceItem item = Sequence[i];
				if (!item.Triggered || item.Effect.gameObject.activeSelf)
				{
					end = false;
				}
			}

			if (end)
			{
				gameObject.SetActive (false);
			}
		}
	}
}
