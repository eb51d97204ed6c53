/*
 * Shows an ice spike at a position that grows from flat to full height, flashes, then sinks and
 * hides. Activate resets the timer and starts a 0.2 s Y-scale tween. Update drives _SHINE_FLASH
 * from elapsed time and, after 2.5 s, calls DeActivate once to tween it down and disable it.
 */
using UnityEngine;
using DG.Tweening;

namespace Game
{
	public class IceSpikeController : SkillObj 
	{
		public MeshRenderer Renderer;

		protected bool _activated = false;
		protected float _elapsedTime = 0;

		public IceSpikeController()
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
			// Setting the position here also undoes the downward move left by the previous
			// DeActivate.
			this.transform.position = pos;
			this.transform.localScale = new Vector3( 5.870451f,0,5.870451f);
			this.transform.DOScaleY(5.870451f, 0.2f).SetEase (Ease.OutQuart);

			Renderer.material.SetFloat ("_SHINE_BRIGHT", -1);
			Renderer.material.SetFloat ("_SHINE_ALPHA", 1f);
			Renderer.material.SetFloat ("_SHINE_ANGLE", 125);
			Renderer.material.SetFloat ("_SHINE_BRIGHT", -1);

		}

		public void DeActivate()
		{
			this.transform.DOMoveY(-8.5f, 0.5f).SetEase( Ease.InQuart).OnComplete (()=>{
				this.gameObject.SetActive (false);
			});
		}

		void Update()
		{
			_elapsedTime += Time.deltaTime;
			// Flash holds at 2.5 until 0.2 s, then fades to 0 by 0.5 s; e.g. at 0.35 s gap is 0.5,
			// giving 1.25.
			float gap = (_elapsedTime - 0.2f) / 0.3f;
			gap = Mathf.Clamp (gap, 0, 1);

			float alpha = Mathf.Lerp (2.5f, 0, gap);
			Renderer.material.SetFloat ("_SHINE_FLASH", alpha);

			// Clearing _activated first keeps the sink tween from restarting every frame.
			if (_elapsedTime > 2.5f && _activated) 
			{
				_activated = false;
				DeActivate ();
			}

		}
	}
}
