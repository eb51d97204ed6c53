/*
 * Moves a particle effect along a spline with easing, stops its emission near the end and later
 * hides itself. Activate builds a fresh iterator at offset 0 and resets the particles; Update maps
 * elapsed time over Duration through the chosen ease onto the spline's length.
 */
using UnityEngine;
using Xft;
using PP;

namespace Game
{
	public class SnowPunchController : SkillObj 
	{
		public XSplineComponent Spline;
		public PhantomParticle PP;

		public XEase.Easing SplineEaseType = Xft.XEase.Easing.InElastic;
		public float Duration = 0.3f;
		protected XSpline.SplineIterator _splineIterator;
		protected float _elapsedTime = 0;
		protected bool _faded= false;

		public SnowPunchController()
		{
		}

		#region implemented abstract members of SkillObj

		public override void OnPreInit ()
		{
			PP.Initialize (false);
		}

		public override void OnPreview ()
		{
			PP.Reset ();
		}

		#endregion

		public void Activate()
		{
			gameObject.SetActive (true);
			_elapsedTime = 0;
			_splineIterator = Spline.Spline.GetIterator();
			_splineIterator.SetTransform (Spline.transform);
            _splineIterator.SetOffset (0);
            _splineIterator.Reset ();
			PP.transform.position = _splineIterator.GetPosition ();
			PP.Reset ();
			_faded = false;
		}

		void Update()
		{
			// Nothing moves until Activate has created the iterator.
			if (_splineIterator == null) {
				return;
			}

			_elapsedTime += Time.deltaTime;
			float percent = _elapsedTime / Duration;
			// Past Duration the effect rests at the spline's end until 3 s total, then disables;
			// with Duration 0.3 that rest lasts from 0.3 s to 3 s.
			if (percent > 1) {
				if (_elapsedTime > 3) 
				{
					gameObject.SetActive (false);
					return;
				} else 
				{
					percent = 1;
				}
			} 

			_splineIterator.SetOffset (XEase.EaseByType(SplineEaseType,0,Spline.Spline.Length,percent));
			PP.transform.position = _splineIterator.GetPosition ();

			// _faded makes StopEmit run once per activation.
			if (percent > 0.9f && !_faded) 
			{
				PP.StopEmit ();
				_faded = true;
			}
		}




	}
}
