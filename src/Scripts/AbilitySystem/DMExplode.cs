/*
 * Drives a scripted self-destruct sequence on a unit's visual through a two-state StateProcess.
 * Awake parks it in SNone, which does nothing. Activate borrows the unit's Animator and Renderer,
 * finds or adds the camera's broken-glass filter and switches to SStep1. From then on SStep1 runs
 * every frame: it swaps in the blend material, plays an attack animation and fires timed events,
 * with the glitch at 3s, the glass break at 5s and the game-over screen at 5.2s.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game
{
	public class DMExplode : SkillObj
	{
		public SkinnedMeshRenderer Renderer;
		public Animator Animator;
		public Material BlendMat;
		public Material DistortionMat;

		public PP.PhantomParticle ExplodeEffect;
		public Xft.XffectComponent GlitchEffect;
		public BreakGlassController Glass;
		public PP.PhantomParticle GlassExplode;

		public CameraFilterPack_TV_BrokenGlass BrokenGlass;
		public UIGameOver Gameover;

		protected UnitVisual _visual;
		protected StateProcess _stateProcess = new StateProcess (false);	

		public override void OnPreInit ()
		{
			ExplodeEffect.Initialize (false);
			GlassExplode.Initialize (false);
			GlitchEffect.Initialize ();			
			
		}

		/// <summary>
		/// Each state returns the name of the state to run next, and returning its own name keeps
		/// it active.
		/// </summary>
		public string SNone (StateProcess owner)
		{
			return "SNone";
		}

		public string SStep1 (StateProcess owner)
		{
			if (owner.Flag(0)) {
				Material[] mats = new Material[2];
				mats [0] = BlendMat;
				mats [1] = null;
				Renderer.materials = mats;
				Animator.Play ("Base Layer.Attacks.Skill1");
				ExplodeEffect.Reset ();
				EZCameraShake.CameraShaker.Instance.StartShake (3f, 16f, 2f, 2f, 12f);
			}

			AnimatorStateInfo stateInfo = Animator.GetCurrentAnimatorStateInfo (0);

			// Once the attack clip passes 62% of its length, the visual's animation is paused.
			if (stateInfo.IsName ("Base Layer.Attacks.Skill1") && stateInfo.normalizedTime > 0.62f && owner.Flag(1))
			{
				_visual.PauseAnimation (true);				
			}

			if (owner.CurStateElapsedTime > 0.5f && owner.Flag(2))
			{
			    
			}

			if (owner.CurStateElapsedTime > 3f && owner.Flag(3))
			{
				GlitchEffect.Active ();
			}

			if (owner.CurStateElapsedTime > 5.2f && owner.Flag(4))
			{
				Gameover.Activate (true, 0.3f);
			}

			if (owner.CurStateElapsedTime > 5f && owner.Flag(5))
			{
				Glass.Activate ();
				ExplodeEffect.StopEmit ();
				Renderer.gameObject.SetActive (false);
				GlassExplode.Reset ();

			    BrokenGlass.enabled = true;
			    BrokenGlass.Broken_Big = 20f;
			    BrokenGlass.Broken_Small = 10f;
			    BrokenGlass.Broken_Medium = 0f;
			}

			// Lerp clamps its factor to 0..1, so _Blend rises from 0 to 4 over the first 2 seconds
			// (1s gives 2) and then holds at 4. The texture offset is not clamped and keeps
			// scrolling, reaching 1.5 at 3s.
			float normalizedTime = owner.CurStateElapsedTime / 2f;
		    float bV = Mathf.Lerp(0.0f, 1.0f, normalizedTime);
			Renderer.materials [0].SetFloat ("_Blend", bV * 4f);

			var d = new Vector2(owner.CurStateElapsedTime / 2f, 0.0f);

			Renderer.materials [0].SetTextureOffset("_MainTex", d);

			return "SStep1";
		}

		void Awake ()
		{
			_stateProcess.RegisterState ("SNone", SNone);
			_stateProcess.RegisterState ("SStep1", SStep1);
			_stateProcess.Reset ("SNone");
		}

		public void Activate (UnitVisual visual)
		{
			gameObject.SetActive (true);
			// The inspector's Animator and Renderer are replaced by the visual's own, so SStep1
			// acts on this unit.
			Animator = visual.Animator;
			Renderer = visual.Renderer;
			_visual = visual;
		    BrokenGlass = GameManager.BattleMgr.CameraController.MyCamera.GetComponent<CameraFilterPack_TV_BrokenGlass>();

            if (BrokenGlass == null)
		    {
		        Debug.LogError("cant find broken glass filter in scene: " + SceneManager.GetActiveScene().name);
                BrokenGlass = GameManager.BattleMgr.CameraController.MyCamera.gameObject.AddComponent<CameraFilterPack_TV_BrokenGlass>();
            }

		    BrokenGlass.enabled = false;
			_stateProcess.Reset ("SStep1");
		}

		void Update ()
		{
			_stateProcess.Update ();
		}
	}
}
