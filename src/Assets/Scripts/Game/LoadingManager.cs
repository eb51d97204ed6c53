/*
 * Runs scene transitions as a small state machine ticked from Update, where each state method
 * returns the name of the state to run next. LoadScene starts a fade of a black background; SWait
 * then starts the async load and waits until the target scene reports it is ready, plus an extra
 * delay. SFadeOut plays a TV opening animation with a sound before the machine goes idle again.
 * The code treats owner.Flag(n) as a one-time trigger within a state and reads it back through
 * CurBool[n].
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.UI;
using AdvancedInspector;
using System;
using TMPro;

namespace Game
{
    public class LoadingManager : MonoBehaviour
    {
        public enum ETarget
        {
            Menu,
            Battle,
            Home,
            Logo,
            None,
        }


        public Image Background;
        public GameObject Loading;
        public Animator TVOpening;
        public AudioSource Audio;
        public TextMeshProUGUI LoadingProgress;

        private string nextSceneName = "Scenes/Level1";

        public ETarget Prev = ETarget.None;
        public ETarget Target;
        protected float _fadeInTime = 0.3f;
        /// <summary>
        /// Extra seconds SWait holds after the ready signal before fading out.
        /// </summary>
        protected float _waitTime;
        /// <summary>
        /// Elapsed SWait time at which load progress first passed 0.99.
        /// </summary>
        protected float _loadFinishTime;

        /// <summary>
        /// Runs once, after the new scene finishes loading.
        /// </summary>
        System.Action  _exTask;

        protected StateProcess _stateProcess = new StateProcess();

        protected AsyncOperation _asy;

        void Awake()
        {
            Target = ETarget.Menu;
            RegisterStateFunctions();

            Background.gameObject.SetActive(false);
            Loading.SetActive(false);
        }


        void SetProgress(float p)
        {
            // p is a fraction from 0 to 1; for example, 0.456 shows 46%.
            LoadingProgress.text = LOCTABLE.GetString("ui_loading") +"\n"+ (p * 100).ToString("0") + "%";
        }
        void SetInitializing()
        {
            LoadingProgress.text = LOCTABLE.GetString("ui_initializing");
        }


        // Update is called once per frame
        void Update()
        {
            _stateProcess.Update();
        }

        public void LoadScene(ETarget prev, ETarget target, string name,float fadeInTime = 0.3f,float waitTime = 0,System.Action exTask = null)
        {
            _exTask = exTask;


            Loading.SetActive(false);
            Prev = prev;
            Background.gameObject.SetActive(true);
            nextSceneName = name;
            // Restarting at SFadeIn from any state, with the color reset to clear, lets a new call
            // replace a transition that is still in progress.
            _stateProcess.Reset("SFadeIn");
            Background.color = Color.clear;
            Target = target;
            _fadeInTime = fadeInTime;
            _waitTime = waitTime;
            TVOpening.gameObject.SetActive(false);
        }

        public bool LoadReday
        {
            // True while idle or fading out, and false during fade-in and loading.
            get { return _stateProcess.CurrentState == "SFadeOut" || _stateProcess.CurrentState == "SNone"; }
        }


        private void RegisterStateFunctions()
        {
            _stateProcess.RegisterState("SNone", new StateProcess.StateFunction(this.SNone));
            _stateProcess.RegisterState("SFadeIn", new StateProcess.StateFunction(this.SFadeIn));
            _stateProcess.RegisterState("SWait", new StateProcess.StateFunction(this.SWait));
            _stateProcess.RegisterState("SFadeOut", new StateProcess.StateFunction(this.SFadeOut));

            _stateProcess.Reset("SNone");
        }

        public string SNone(StateProcess owner)
        {
            return "SNone";
        }
        public string SFadeIn(StateProcess owner)
        {
            // With the default 0.3 s fade, p reaches 0.5 at 0.15 s, when the loading text appears
            // and sounds stop; Lerp clamps any p above 1.
            float p = owner.CurStateElapsedTime / _fadeInTime;
            Background.color = Color.Lerp(Color.clear, Color.black, p);

            if (p > 0.5f && owner.Flag(0))
            {
                Loading.SetActive(true);
                SetProgress(0);
                SoundManager.StopAllSound();
            }

            // Loading starts only after the screen is fully black and the loading text has been
            // shown.
            if (owner.CurBool[0] && p > 1)
            {
                _asy = SceneManager.LoadSceneAsync(nextSceneName);
                return "SWait";
            }
 
            return "SFadeIn";
        }
        public string SWait(StateProcess owner)
        {
            if (_asy.progress > 0.99f && owner.Flag(3))
            {
                _loadFinishTime = owner.CurStateElapsedTime;
            }

            // Once loading has passed 0.99 for more than half a second, the text switches to
            // initializing while the scene sets itself up.
            if (owner.CurBool[3] && owner.CurStateElapsedTime - _loadFinishTime > 0.5f)
            {
                SetInitializing();
            }
            else
            {
                SetProgress(_asy.progress);
            }



            if (_asy.isDone)
            {

                owner.Flag(0);

                if (_exTask != null && owner.Flag(1))
                {
                    _exTask();
                }
            }

            // Battle, Home and Menu wait for their scene's own init flag, while Logo and None
            // count as ready once the load is done.
            if (Target == ETarget.Battle)
            {
                if (GameManager.BattleMgr != null && GameManager.BattleMgr.BattleInited)
                {
                    owner.Flag(2);
                }
            }
            else if (Target == ETarget.Home)
            {
                if (HomeMenu.Instance != null && HomeMenu.Instance.HomeInited)
                {
                    owner.Flag(2);
                }
            }
            else if (Target == ETarget.Menu)
            {
                if (EnvMenuController.Instance != null && EnvMenuController.Instance.Inited)
                {
                    owner.Flag(2);
                }
            }
            else if (owner.CurBool[0])
            {
                owner.Flag(2);
            }


            // Waits _waitTime seconds past owner.LastFlagTime, then restores the time scale to 1
            // before fading out.
            if (owner.CurBool[2] && owner.CurStateElapsedTime - owner.LastFlagTime > _waitTime)
            {
                Time.timeScale = 1;
                Loading.SetActive(false);
                return "SFadeOut";
            }


            return "SWait";
        }
        public string SFadeOut(StateProcess owner)
        {
            // On the first frame, the black background is swapped for the TV opening animation.
            if (owner.Flag(0))
            {
                TVOpening.gameObject.SetActive(true);
                TVOpening.Play("TVOpening");
                Background.gameObject.SetActive(false);
            }

            if (owner.CurStateElapsedTime > 0 && owner.Flag(1))
            {
                Audio.Play();
            }

            // After two seconds, the animation is hidden and the machine returns to idle.
            if (owner.CurStateElapsedTime > 2)
            {
                TVOpening.gameObject.SetActive(false);
                return "SNone";
            }
    
            return "SFadeOut";
        }

    }
}
