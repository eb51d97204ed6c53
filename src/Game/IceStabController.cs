/*
 * Raises an ice stab to y = -1.53 over 0.3 s, flashes it, fades it out and hides it, and can list
 * which units of a party stand inside its box collider. Update fades _SHINE_FLASH over the first
 * 0.3 s, then from 0.7 s lowers _SHINE_ALPHA over 0.2 s and deactivates at 0.9 s.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace Game
{
	public class IceStabController : SkillObj 
	{
		public MeshRenderer Renderer;

		protected bool _activated = false;
		protected float _elapsedTime = 0;

		protected BoxCollider _boxCollider;
		public BoxCollider Collider
		{
			get{ 
				// The collider is looked up once on first use and cached.
				if (_boxCollider == null) {
					_boxCollider = GetComponent<BoxCollider> ();
				}
				return _boxCollider;
			}
		}

		public List<UnitController> GetCollidedUnits(string tag)
		{
			// Party1Tag scans Party1; any other tag scans Party2. Only each unit's transform
			// position is tested against the bounds, so partial overlap doesn't count.
			List<UnitController> InTargets = ( tag == GameDef.Party1Tag) ?
				GameManager.BattleMgr.Party1 : GameManager.BattleMgr.Party2 ;

			List<UnitController> result = new List<UnitController>();
			for (int i = 0; i < InTargets.Count; i++) {
				if (Collider.bounds.Contains (InTargets [i].transform.position)) {
					result.Add (InTargets[i]);
				}
			}
			return result;
		}

		public IceStabController()
		{
		}

		#region implemented abstract members of SkillObj

		public override void OnPreInit ()
		{
		}

		public override void OnPreview ()
		{
			Activate (this.transform.position);

		}

		#endregion

		public void Activate(Vector3 pos)
		{
			_activated = true;
			_elapsedTime = 0;
			this.gameObject.SetActive (true);
			this.transform.position = pos;
			pos.y = -16;
			this.transform.DOMoveY(-1.53f, 0.3f).SetEase (Ease.OutQuart);

			Renderer.material.SetFloat ("_SHINE_BRIGHT", -1);
			Renderer.material.SetFloat ("_SHINE_ALPHA", 1f);
			Renderer.material.SetFloat ("_SHINE_ANGLE", 125);
			Renderer.material.SetFloat ("_SHINE_BRIGHT", -1);

		}

		public void DeActivate()
		{
			this.gameObject.SetActive (false);
		}

		void Update()
		{
			_elapsedTime += Time.deltaTime;
			float gap = (_elapsedTime) / 0.3f;
			gap = Mathf.Clamp (gap, 0, 1);

			float alpha = Mathf.Lerp (2.5f, 0, gap);
			Renderer.material.SetFloat ("_SHINE_FLASH", alpha);

			if (_elapsedTime > 0.7f && _activated) 
			{
				// E.g. at 0.8 s gap is 0.5 and alpha 0.5; once gap reaches 1 the object is
				// disabled, which also stops Update.
				gap = (_elapsedTime - 0.7f) / 0.2f;
				Renderer.material.SetFloat ("_SHINE_ALPHA", 1 - gap);
				if (gap >= 1) {
					DeActivate ();
				}
			}

		}
	}
}
