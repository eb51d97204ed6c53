/*
 * Runs a timed scene transition that swaps the skybox, cracks the screen with a broken-glass
 * camera filter, and switches between the environment and transition cameras by animating their
 * fields of view. While the transition holds, it gives the BuffTimeDistortion buff to the party
 * opposing Sender for LIFE seconds. Each state method returns the name of the next state for
 * _stateProcess, which Update ticks every frame after moving this object to the camera. Activate
 * enters SPrepare, which leads through STransIn, STransOut and SProcessing, then back through
 * STransIn_Inverse, STransOut_Inverse and SWaitEffect. Deactivate and Cancel jump straight into
 * that return leg.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

namespace Game
{
	public class EnvTransition : SkillObj
	{
		public const float SKYEXP = 2f;
		public const float LIFE = 8f;
        public PP.PhantomParticle Effect;
        public PP.PhantomParticle EffectExplode;
        public PP.PhantomParticle GlassExplode;
        public CameraFilterPack_TV_BrokenGlass BrokenGlass;
        public BreakGlassController BreakGlass;
		public HexGridController HexGrid;
		public UnitController Sender;
		public int BuffLevel = 0;

		/// <summary>
		/// Skybox that was in place before Activate; SWaitEffect puts it back once the effects end.
		/// </summary>
		protected Material _oriSkyBox;

	    public Camera MainCamera
	    {
	        get
	        {
	            return GameManager.BattleMgr.CameraController.MyCamera;
	        }
	    }

        public Camera EnvCamera
	    {
	        get
	        {
	            return GameManager.BattleMgr.CameraController.EnvCamera;
	        }
	    }

        public Camera EnvTransCamera
        {
            get
            {
                return GameManager.BattleMgr.CameraController.EnvTransCamera;
            }
        }
		protected StateProcess _stateProcess = new StateProcess (false);
			
	    private void RegistProcess()
	    {
            // Both Start and OnPreInit call this; the guard stops the same names from being
            // registered twice.
            if (_stateProcess.StateDic.Count > 0)
                return;

            _stateProcess.RegisterState ("STransIn", STransIn);
			_stateProcess.RegisterState ("STransOut", STransOut);
			_stateProcess.RegisterState ("STransIn_Inverse", STransIn_Inverse);
			_stateProcess.RegisterState ("STransOut_Inverse", STransOut_Inverse);	
			_stateProcess.RegisterState ("SPrepare", SPrepare);			
			_stateProcess.RegisterState ("SNone", SNone);	
			_stateProcess.RegisterState ("SWaitEffect", SWaitEffect);					
			_stateProcess.RegisterState ("SProcessing", SProcessing);					
	    }

        void Start()
        {
            RegistProcess();
        }

		private void RemoveBuffs ()
		{
			// Targets the party opposite Sender: a Party1-tagged sender affects Party2, and any
			// other tag affects Party1.
			List<UnitController> party = Sender.gameObject.tag == GameDef.Party1Tag ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;
			for (int i = 0; i < party.Count; i ++)
			{
				party[i].Data.BuffMgr.RemoveBuff ("BuffTimeDistortion");
			}
		}

		private void TriggerBuffs ()
		{
			List<UnitController> party = Sender.gameObject.tag == GameDef.Party1Tag ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;
			for (int i = 0; i < party.Count; i ++)
			{
				party[i].Data.BuffMgr.AddBuff ("BuffTimeDistortion", BuffLevel, Sender);
			}
		}

		private string SNone (StateProcess owner)
		{							
			return "SNone";
		}

		private string SProcessing (StateProcess owner)
		{
			// After LIFE - 3 = 5 s the main effect restarts, gated by owner.Flag(0); at 8.2 s the
			// buffs are lifted and the return leg begins.
			if (owner.CurStateElapsedTime > LIFE - 3f && owner.Flag(0))
			{
				Effect.Reset ();
			}

			if (owner.CurStateElapsedTime > LIFE + 0.2f) 
			{
				RemoveBuffs ();
				return "STransIn_Inverse";
			}
			return "SProcessing";			
		}

		private string SWaitEffect (StateProcess owner)
		{
			// Hides the object and restores the skybox only once both effects have gone inactive;
			// until then it keeps waiting in this state.
			if (!Effect.gameObject.activeSelf && !EffectExplode.gameObject.activeSelf)
			{
				RenderSettings.skybox = _oriSkyBox;
				this.gameObject.SetActive (false);
			}
			return "SWaitEffect";			
		}

		private string SPrepare (StateProcess owner)
		{
			var normalizedTime = owner.CurStateElapsedTime / 1f;
			// Mathf.Lerp clamps, so exposure climbs from 0 to SKYEXP over the first second and
			// then holds at 2.
			var exposure = Mathf.Lerp (0f, SKYEXP, normalizedTime);
 
			// Without a skybox this state cannot advance, so the glass effects and the move to
			// STransIn wait for one.
			if (RenderSettings.skybox == null)
			    return "SPrepare";

      		RenderSettings.skybox.SetFloat ("_Exposure", exposure);

			if (owner.CurStateElapsedTime > 1f && owner.Flag(0))
			{
				BrokenGlass.enabled = true;
				BrokenGlass.Broken_Big = 0f;
				BrokenGlass.Broken_Small = 10f;
				BrokenGlass.Broken_Medium = 0f;
				SoundManager.Play ("audio_broken_glass|Skill35");
			}

			// At 3 s the small cracks give way to big cracks at BROKEN_STRENGTH. The glass burst
			// plays and ActivateTransition(true) is called before moving on.
			if (owner.CurStateElapsedTime > 3f)
			{				
				BrokenGlass.Broken_Small = 0f;
				BrokenGlass.Broken_Big = BROKEN_STRENGTH;
				GlassExplode.Reset ();
				BreakGlass.Activate ();
				GameManager.BattleMgr.CameraController.ActivateTransition (true);
				return "STransIn";
			}

			return "SPrepare";
		}

		private string STransIn (StateProcess owner)
		{
			float normalizedTime = owner.CurStateElapsedTime / 1f;
		    // Over one second the environment camera widens to 179 degrees while the transition
		    // camera narrows to 1, and the skybox turns one full rotation.
		    EnvCamera.fieldOfView = Mathf.Lerp(60f, 179f, normalizedTime);
		    EnvTransCamera.fieldOfView = Mathf.Lerp(60f, 1f, normalizedTime);
			if(RenderSettings.skybox == null)
			    return "STransIn";
            RenderSettings.skybox.SetFloat("_RotationX", normalizedTime * 360f);
			if (normalizedTime >= 1.0f)
			{
			    // A culling mask of 0 stops the environment camera from drawing any layer;
			    // STransIn_Inverse adds the Env layer back.
			    EnvCamera.cullingMask = 0;
				BreakGlass.Deactivate ();
				return "STransOut";
			}
			return "STransIn";
		}

		private string STransOut (StateProcess owner)
		{			
			float normalizedTime = owner.CurStateElapsedTime / 0.5f;
		    EnvCamera.fieldOfView = Mathf.Lerp(60f, 179f, 1f - normalizedTime);
		    EnvTransCamera.fieldOfView = Mathf.Lerp(60f, 1f, 1f - normalizedTime);

			// The 1.4 factor clears the cracks early: at t = 0.25 the strength is 20 × (1 − 0.35)
			// = 13, and it reaches 0 at t ≈ 0.71, about 0.36 s into the state.
			BrokenGlass.Broken_Big = Mathf.Lerp (BROKEN_STRENGTH, 0f, normalizedTime * 1.4f);

			if (normalizedTime >= 1.0f)
			{
				BrokenGlass.enabled = false;
				// Buffs are applied only once both fields of view are back at 60 degrees.
				TriggerBuffs ();
				return "SProcessing";
			}
			return "STransOut";
		}

		private string STransIn_Inverse (StateProcess owner)
		{
			float normalizedTime = owner.CurStateElapsedTime / 0.5f;
            EnvCamera.fieldOfView = Mathf.Lerp(60f, 179f, normalizedTime);
			EnvTransCamera.fieldOfView = Mathf.Lerp(60f, 1f, normalizedTime);
			if(RenderSettings.skybox == null)
			    return "STransIn_Inverse";
            RenderSettings.skybox.SetFloat("_RotationX", normalizedTime * 360f);
			if (normalizedTime >= 1.0f)
			{
			    EnvCamera.cullingMask |= 1 << GameDef.EnvLayer;
				return "STransOut_Inverse";
			}
			return "STransIn_Inverse";
		}

		private string STransOut_Inverse (StateProcess owner)
		{
			float normalizedTime = owner.CurStateElapsedTime / 0.5f;
            EnvCamera.fieldOfView = Mathf.Lerp(60f, 179f, 1.0f - normalizedTime);
		    EnvTransCamera.fieldOfView = Mathf.Lerp(60f, 1f, 1.0f - normalizedTime);
            if(RenderSettings.skybox == null)
			    return "STransOut_Inverse";
			// Exposure falls linearly from SKYEXP to 0 over 0.5 s, for example to 1 at t = 0.5.
			RenderSettings.skybox.SetFloat("_Exposure", (1f - normalizedTime) * SKYEXP);

			if (normalizedTime >= 0.95f && owner.Flag(0))
			{
				Effect.StopSmoothly (0.4f);
       			EffectExplode.Reset ();
			}

			// The state waits past the full 0.5 s, until both effects have finished, before
			// calling ActivateTransition(false).
			if (normalizedTime >= 1.0f && !Effect.gameObject.activeSelf && !EffectExplode.gameObject.activeSelf)
			{				
				GameManager.BattleMgr.CameraController.ActivateTransition (false);
				return "SWaitEffect";
			}

			return "STransOut_Inverse";
		}

		public const float BROKEN_STRENGTH = 20f;

		public override void OnPreInit ()
		{
			Resources.Load ("skybox1");
			RegistProcess ();
			Effect.Initialize (false);
			EffectExplode.Initialize (false);
			GlassExplode.Initialize (false);
		}

		public override void OnPreview ()
		{
			gameObject.SetActive (true);
			Effect.Reset ();	
			_stateProcess.Reset ("SNone");
		}

		public void Cancel ()
		{
			BrokenGlass.enabled = false;
			Effect.StopSmoothly (0.5f);
			SoundManager.StopEffectSound (Effect);
			// Jumping to SWaitEffect hides the object and restores the skybox once both effects
			// are inactive.
			_stateProcess.Reset ("SWaitEffect");
		}

		public void Activate ()
		{
			gameObject.SetActive (true);
			// The filter is looked up on the main camera at each activation; if it is missing, the
			// scene name is logged and the filter is added there.
			BrokenGlass = GameManager.BattleMgr.CameraController.MyCamera.GetComponent<CameraFilterPack_TV_BrokenGlass> ();

			if (BrokenGlass == null)
			{
				Debug.LogError ("cant find broken glass filter in scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name);
				BrokenGlass = GameManager.BattleMgr.CameraController.MyCamera.gameObject.AddComponent <CameraFilterPack_TV_BrokenGlass> ();
			}

			_oriSkyBox = RenderSettings.skybox;
			RenderSettings.skybox = Resources.Load ("skybox1") as Material;
			RenderSettings.skybox.SetFloat("_Exposure", 0.0f );
			transform.position = GameManager.BattleMgr.CameraController.transform.position;
			Effect.Reset ();			
			_stateProcess.Reset ("SPrepare");
		}

		public void Deactivate ()
		{
			// Starts the return leg directly from whatever state is running.
			_stateProcess.Reset ("STransIn_Inverse");
		}

		void Update ()
		{						
			// Debug builds map X and C to Activate and Deactivate for testing.
			if (Debug.isDebugBuild && Input.GetKeyDown (KeyCode.X))
			{
				Activate ();
			}
			if (Debug.isDebugBuild && Input.GetKeyDown (KeyCode.C))
			{
				Deactivate ();
			}

			if (GameManager.Instance != null)
			{
				transform.position = GameManager.BattleMgr.CameraController.transform.position;
			}
			_stateProcess.Update ();
		}
	}
} // namespace
