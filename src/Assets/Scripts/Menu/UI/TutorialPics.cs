/*
 * Shows a popup with localized text and an image loaded from Resources, then hides it on the first
 * touch after one second and runs the stored callback.
 */
using UnityEngine;

namespace Game
{
    public class TutorialPics : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI Info;
        public UnityEngine.UI.RawImage Image;
        
        protected float _elapsedTime = 0f;
        
        System.Action _callback;
        
        public void Activate(string key, string path, System.Action callback)
        {
            // A call made while the popup is already showing is ignored, so the first callback is
            // kept.
            if(gameObject.activeSelf)
            {
                return;
            }
            
            _elapsedTime = 0f;
            gameObject.SetActive(true);
            Info.text = LOCTABLE.GetString(key);
            Image.texture = Resources.Load(path) as Texture;
            _callback = callback;
        }

        public void Deactivate()
        {
            // Clearing the callback first means that closing this way never runs it.
            _callback = null;
            gameObject.SetActive(false);
        }

        void Update()
        {
            _elapsedTime += Time.deltaTime;
            if (_elapsedTime > 1f && BattleInputManager.TouchDown)
            {
                if (_callback != null)
                {
                    _callback();
                }
                
                gameObject.SetActive(false);
            }
        }
    }
}
