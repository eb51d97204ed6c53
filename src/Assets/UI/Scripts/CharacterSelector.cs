/*
 * Shows the player's units as a centered grid of characters and plays a jump toward TVPoint for a
 * chosen one. Start fills the grid from PlayerData.Units using pooled unit visuals, each parented
 * under a CharacterItem cloned from a hidden prefab. JumpToGame starts a tween and a timer, and
 * Update uses that timer to switch the screen effects and light in two steps. A state process
 * registered with a single idle state is ticked in LateUpdate.
 */
using UnityEngine;
using DG.Tweening;

namespace Game
{
    public class CharacterItem : MonoBehaviour
    {
        public UnitVisual Visual;
        public CharacterSelector Owner;

        public void OnConfirmed()
        {

        }
    }
    public class CharacterSelector : MonoBehaviour
    {
        public UIGrid Grid;
        public UICenterOnChild Center;
        public CharacterItem ItemPrefab;

        public GameObject TVPoint;
        public GameObject CameraPoint;
        public GameObject Camera;
        public PP.PhantomParticle TransEffect;
        public PP.PhantomParticle TVNoise;
        public PP.PhantomParticle TVShutdown;
        public Light Light;


        protected StateProcess _stateProcess = new StateProcess();
        protected bool _isJumped;
        protected float _elapsedTime;
        protected UnitVisual _visual;



        /// <summary>
        /// Moves the visual to TVPoint over 0.5 s; Update hides the visual at 0.34 s, before the
        /// move ends.
        /// </summary>
        public void JumpToGame(UnitVisual visual)
        {
            _visual = visual;
            visual.transform.rotation = Quaternion.identity;
            visual.Animator.Play("Jump");
            visual.transform.DOMove(TVPoint.transform.position, 0.5f).OnComplete(delegate()
            {
            });
            _isJumped = true;
            _elapsedTime = 0;
        }

        void Update()
        {

            if (_isJumped)
            {
                _elapsedTime += Time.deltaTime;

                // The activeSelf check makes this block run only once, because it deactivates the
                // visual; the light switches off later, at 0.42 s.
                if (_elapsedTime > 0.34f && _visual.gameObject.activeSelf)
                {
                    TVNoise.Stop();
                    TVShutdown.Reset();
                    Light.intensity = 1.5f;
                    _visual.gameObject.SetActive(false);
                }
                if (_elapsedTime > 0.42f)
                {
                    Light.gameObject.SetActive(false);
                }
            }
        }

        private void RegisterStateFunctions()
        {
            _stateProcess.RegisterState("SNone", new StateProcess.StateFunction(this.SNone));
            _stateProcess.Reset("SNone");
        }

        public string SNone(StateProcess owner)
        {
            return "SNone";
        }
        public string SSummon(StateProcess owner)
        {
            return "SSummon";
        }
        public string SJump(StateProcess owner)
        {
            return "SJump";
        }

        void Start()
        {
            RegisterStateFunctions();

            // The prefab stays inactive as a template, and each clone is activated below.
            ItemPrefab.gameObject.SetActive(false);
            foreach (var unit in GameManager.Instance.PlayerData.Units)
            {
                // The pool key repeats the unit's PrefId on both sides of a pipe.
                var vi = ResourceCache.Pool.GetObject(unit.PrefId + "|" + unit.PrefId, true).GetComponent<UnitVisual>();
                vi.gameObject.SetActive(true);
                vi.transform.SetParent(transform);
                var item = NGUITools.AddChild(Grid.gameObject, ItemPrefab.gameObject).GetComponent<CharacterItem>();
                item.gameObject.SetActive(true);
                item.Visual = vi;
                item.Owner = this;

                vi.Animator.Play("UnSelect");
                // Local position and scale are set after parenting, so they are relative to the
                // item; rotation is set in world space.
                vi.transform.SetParent(item.transform);
                vi.transform.localPosition = new Vector3(0, 0, -70);
                vi.transform.rotation = Quaternion.Euler(0, 180, 0);
                vi.transform.localScale = Vector3.one * 30;
            }

            // Layout and centering run once, after all items are added.
            Grid.Reposition();

            Center.Recenter();
        }

        void LateUpdate()
        {
            _stateProcess.Update();
        }
    }
}
