/*
 * Shows a protective ring effect and plays an explosion effect when it ends. Deactivate lets the
 * ring stop over 0.4 s while restarting the explosion. Update disables the whole object once both
 * effect objects have gone inactive.
 */
using UnityEngine;
using PP;
using DG.Tweening;
using Xft;

namespace Game
{
	public class SoulShieldController : SkillObj 
	{
		public PhantomParticle ProtectRing;
		public PhantomParticle Exp;
        
		protected UnitController _controller;
        
		public SoulShieldController()
		{
		}

		public override void OnPreInit ()
		{
			ProtectRing.Initialize (false);
			Exp.Initialize (false);
		}

		public override void OnPreview ()
		{
			Activate (null);
		}

		public void Activate(UnitController controller)
		{
			gameObject.SetActive (true);
			ProtectRing.Reset ();
			_controller = controller;
		}

		public void Reset()
		{
			ProtectRing.Reset ();
		}

		public void Deactivate()
		{
			ProtectRing.StopSmoothly (0.4f);
			Exp.Reset ();
		}

		void Update()
		{
			if (!ProtectRing.gameObject.activeSelf && !Exp.gameObject.activeSelf) {
				gameObject.SetActive (false);
			}
		}

		public void OnHit(Vector3 dir)
		{
			// The hit ring is released 4 units above the protect ring's position.
			GameTool.ReleaseEffectAt ("eft_soul_shield_hit_ring|Skill12", ProtectRing.transform.position  + Vector3.up * 4);
		}

	}
}
