/*
 * Holds the button handlers for a credits panel. They show the panel, hide it with a close sound,
 * and open external web pages in the system browser.
 */
using UnityEngine;

namespace Game
{
    public class UICreditsPanel : MonoBehaviour
    {       
        public void Activate()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);

            SoundManager.Play("audio_ui_close|Common");
        }

        public void OpenSyntyStudios()
        {
            Application.OpenURL("http://www.syntystudios.com/");
        }

        public void OpenExplosive()
        {
            Application.OpenURL("https://www.assetstore.unity3d.com/en/#!/search/page=1/sortby=popularity/query=publisher:3415");
        }

        public void OpenAssetstoreLicense()
        {
            Application.OpenURL("https://unity3d.com/cn/legal/as_terms");
        }
    }
}
