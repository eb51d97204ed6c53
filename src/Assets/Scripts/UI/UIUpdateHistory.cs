using UnityEngine;
using TMPro;

namespace Game
{
    /// <summary>
    /// what the last updates brought, in the player's language, as the remote settings give it. when the remote
    /// REMOTE_FORCE_SHOW is above the one the player last saw, home shows it by itself once.
    /// </summary>
    public class UIUpdateHistory : MonoBehaviour
    {
        public static int REMOTE_FORCE_SHOW = 0;
        public static string UPDATE_CONTENT_EN = string.Empty;
        public static string UPDATE_CONTENT_CN = string.Empty;
        public static string UPDATE_CONTENT_JP = string.Empty;

        const string SHOWN_KEY = "UPDATE_HISTORY_SHOWN";

        public TextMeshProUGUI Content;

        public static bool ForceShow()
        {
            return REMOTE_FORCE_SHOW > PlayerPrefs.GetInt(SHOWN_KEY, 0);
        }

        public void Activate()
        {
            gameObject.SetActive(true);

            if (LOCTABLE.Language == LOCTABLE.ELANGUAGE.Japanese)
            {
                Content.text = UPDATE_CONTENT_JP;
            }
            else if (LOCTABLE.Language == LOCTABLE.ELANGUAGE.Chinese || LOCTABLE.Language == LOCTABLE.ELANGUAGE.ChineseTraditional)
            {
                Content.text = UPDATE_CONTENT_CN;
            }
            else
            {
                Content.text = UPDATE_CONTENT_EN;
            }

            PlayerPrefs.SetInt(SHOWN_KEY, REMOTE_FORCE_SHOW);
            SoundManager.Play("audio_ui_click|Common");
        }

        public void OnClose()
        {
            gameObject.SetActive(false);
            SoundManager.Play("audio_ui_close|Common");
        }
    }
}
