/*
 * Plays a game-over shutdown sequence and then leaves the battle, loading either the menu scene or
 * a logo scene. Activate stops music, records a stage failure and sends an analytics event in
 * Normal mode, then switches the state process to SShutdown. Update advances the state process
 * every frame. SShutdown fires its effect, animation, sound and scene load at increasing elapsed
 * times, and then returns to the idle SNone state.
 */
using UnityEngine;

namespace Game
{
    public class UIGameOver: MonoBehaviour
    {
        public Animator             Animator;
        public Xft.XffectComponent  GlitchEffect;
        
        protected bool                      _toLogo;
        /// <summary>
        /// Drives the SNone/SShutdown sequence; Update advances it each frame and Activate restarts
        /// it at SShutdown.
        /// </summary>
        protected StateProcess              _stateProcess = new StateProcess(false);
        protected float                     _fadeIn = 0.3f;
        protected float                     _fadeOut = 1.0f;
        
        // Use this for initialization
        void Start () 
        {
            RegisterStateFunctions();
            // The shutdown animation object stays hidden until SShutdown shows it after one
            // second.
            Animator.gameObject.SetActive(false);
        }

        void Update()
        {
            _stateProcess.Update();
        }

        void RegisterStateFunctions()
        {
            _stateProcess.RegisterState("SNone", SNone);
            _stateProcess.RegisterState("SShutdown", SShutdown);
            // The state starts idle; SNone names itself, so nothing happens until Activate
            // switches to SShutdown.
            _stateProcess.Reset("SNone");
        }

        public string SNone(StateProcess owner)
        {
            return "SNone";
        }

        public string SShutdown(StateProcess owner)
        {
            // Each step pairs its own Flag index (0 to 3) with a rising elapsed-time threshold:
            // the glitch effect at state entry, the animation after 1.0 s, the sound after 1.33 s
            // and the scene load after 1.8 s.
            if (owner.Flag(0))
            {
                if (GlitchEffect != null)
                {
                    GlitchEffect.Active();
                }
            }

            if (owner.CurStateElapsedTime > 1.0f
                && owner.Flag(1))
            {
                Animator.gameObject.SetActive(true);
                Animator.Play("ShutDown");
            }

            if (owner.CurStateElapsedTime > 1.33f
                && owner.Flag(2))
            {
              SoundManager.Play("audio_tv_shutdown|Battle");  
            }
            if (owner.CurStateElapsedTime > 1.8f
                && owner.Flag(3))
            {
                // Activate sets _toLogo; by default the battle returns to the player's current
                // menu scene.
                if (!_toLogo)
                {
                    GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Battle, LoadingManager.ETarget.Menu,
                        GameManager.Instance.PlayerData.CurMenuScene, _fadeIn, 0.0f);
                }
                else
                {
                    GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.None, LoadingManager.ETarget.None, "Scenes/Logo_Connect", _fadeIn, 0.0f);
                }
                // The scene load has been requested, so the process drops back to idle instead of
                // repeating the sequence.
                return "SNone";
            }

            return "SShutdown";
        }

        public void Activate(bool toLogo = false, float fadeIn = 0.3f, float fadeOut = 1.0f)
        {
        	SoundManager.StopBGM(1.0f);
        	// PhantomParticle sounds are stopped only outside the tutorial.
        	if(!GameManager.BattleMgr.InTutorial)
 				SoundManager.StopAllSoundByType(SoundManager.ESoundType.PhantomParticle);
            gameObject.SetActive(true);
            _stateProcess.Reset("SShutdown");
            _toLogo = toLogo;
            _fadeIn = fadeIn;
            _fadeOut = fadeOut;
            // A failure is recorded only when the lost battle is the stage stored as
            // PlayerData.CurStage in Normal mode, so losing a replay of an earlier stage leaves
            // the flag unchanged. UIStageClear clears the flag again when that stage is cleared.
            if (GameManager.Instance.PlayerData.CurStage == GameManager.Instance.CurBattleStage &&
                GameManager.BattleMgr.BattleMode == EBattleMode.Normal)
            {
                GameManager.Instance.PlayerData.Player.CurStageFailed = true;
                GameManager.Instance.PlayerData.SaveCurrentPlayer();
               
                	
                string eventName = "game_over";
				var dic = new System.Collections.Generic.Dictionary<string, object>();
				dic.Add( "stage" , GameManager.Instance.PlayerData.CurStage );
                dic.Add("gameInfo", GameManager.Instance.CollectBattleInfo());
				
				UnityEngine.Analytics.Analytics.CustomEvent(eventName , dic );
            }

        }
    }
}
