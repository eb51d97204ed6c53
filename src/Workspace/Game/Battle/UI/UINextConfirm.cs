/*
 * Shows a confirm panel with a shining icon and a success sound; pressing next runs the stored
 * callback, then hides the panel 0.1 seconds later.
 */
using UnityEngine;
using System.Collections;

namespace Game
{
    public class UINextConfirm: MonoBehaviour
    {
        System.Action _callback;
        public UIShineBright Icon;

        public void Activate(System.Action callback)
        {
            _callback = callback;
            gameObject.SetActive(true);
            Icon.DoBrightShine();
            SoundManager.Play("audio_success|Common");
        }

        public void OnNext()
        {  
            // Activate must run first so that the callback is set.
            _callback();
            StartCoroutine(DelayClose());
        }

        IEnumerator DelayClose()
        {
            yield return new WaitForSeconds(0.1f);
            gameObject.SetActive(false);
        }
    }
}
