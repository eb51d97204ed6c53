/*
 * Shows the end-of-battle screen by enabling this object, hiding every object in OtherUI, playing
 * a result sound and Animator state, and re-parenting the given unit's visual under Slot so the
 * model appears posed inside the result view. StageClear and GameOver both reset _elapsedTime and
 * _shined. Update uses those two fields to fire the coin shine and coin particle once, just over
 * 0.3 seconds after a result starts. UCamera is switched off in Start and switched on only by
 * StageClear; GameOver leaves it as it is.
 */
using UnityEngine;
using UnityEngine.UI;
using PP;

namespace Game
{
	public class BattleResult : MonoBehaviour
	{
        public GameObject Slot;
        public PhantomParticle Effect;
        public Animator Animator;
        public Image Bkg;
        public UIShineBright ShineCoin;
        public PhantomParticle CoinEffect;

        public GameObject[] OtherUI;
        public Camera UCamera;

        void Start()
        {
            // The result camera stays off until StageClear turns it on.
            UCamera.gameObject.SetActive(false);
        }

        /// <summary>
        /// Timer and one-shot flag for the delayed coin shine in Update; each result call zeroes
        /// both so the shine plays again for every result.
        /// </summary>
        protected float _elapsedTime = 0f;
        protected bool _shined = false;
        public void StageClear(UnitVisual visual)
        {
            UCamera.gameObject.SetActive(true);

            gameObject.SetActive(true);
            Bkg.gameObject.SetActive(true);
            // The background is reset to fully transparent each time a victory is shown.
            Bkg.color = Color.clear;

            foreach (var go in OtherUI)
            {
                go.gameObject.SetActive(false);
            }

            SoundManager.Play("audio_victory|Battle");

            Animator.Play("StageClear", 0);

            // Turning off controller sync keeps the transform changes below from being overridden.
            // Layer 5 is Unity's built-in UI layer, so the model renders with the UI layer.
            visual.SyncToController = false;
            visual.gameObject.SetLayerRecursively(5);
            visual.ShowWeapon(true);
            visual.HideWeaponEffect();

            visual.transform.SetParent(Slot.transform);
            // The model is turned 180 degrees about Y and placed at the slot's origin with unit
            // scale.
            visual.transform.rotation = Quaternion.Euler(0, 180f, 0);
            visual.transform.localScale = Vector3.one;
            visual.transform.localPosition = new Vector3(0f, 0f, 0f);

            visual.Animator.Play("Base Layer.Victory");
            visual.DoShine(1f);

            Effect.Reset();

            _elapsedTime = 0f;
            _shined = false;
        }

        public void GameOver(UnitVisual visual)
        {
            gameObject.SetActive(true);

            foreach(var go in OtherUI)
            {
                go.gameObject.SetActive(false);
            }

            SoundManager.Play("audio_defeat|Battle");

            Animator.Play("GameOver");

            visual.SyncToController = false;
            visual.gameObject.SetLayerRecursively(5);
            visual.ShowWeapon(false);

            visual.transform.SetParent(Slot.transform);
            // For a defeat the model is instead turned 90 degrees and raised 4 units above the
            // slot origin.
            visual.transform.rotation = Quaternion.Euler(0, 90f, 0);
            visual.transform.localScale = Vector3.one;
            visual.transform.localPosition = new Vector3(0f, 4f, 0f);

            visual.Animator.Play("Base Layer.Defeat");
            visual.DoShine(1f);

            _elapsedTime = 0f;
            _shined = false;
        }

        private void Update()
        {
            _elapsedTime += Time.deltaTime;

            // At 60 fps, frame 19 brings _elapsedTime to about 0.317, which is over 0.3, so the
            // shine fires then. _shined blocks any repeat until the next StageClear or GameOver.
            if(!_shined && _elapsedTime > 0.3f)
            {
                ShineCoin.DoBrightShine();
                CoinEffect.Reset();

                _shined = true;
            }
        }

        public void OnNext()
		{
		}

        public void OnRetry()
        {
        }
    }
}
