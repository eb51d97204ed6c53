/*
 * Runs the options panel: quality toggles, a sound on/off switch, and links to the language,
 * support and update-history panels and to external pages. Activate syncs the toggles and the
 * sound label with the stored settings before any handler runs. The quality handlers write
 * PlayerData, save it under "Quality" and apply it at once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game
{
    public class UIOptionPanel : MonoBehaviour
    {
        public UILanguagePanel LanguagePanel;

        public Toggle QualityLow;
        public Toggle QualityNormal;

        public TextMeshProUGUI SoundLabel;

        public UISupportPanel SupportPanel;

        public UIUpdateHistory UpdateHistory;

        public void OpenLanguage()
        {
            LanguagePanel.Activate();
        }

        /// <summary>
        /// The toggle state argument is ignored. The change happens only when the stored quality is
        /// Normal, so a repeated or paired toggle event does not save again.
        /// </summary>
        public void ToggleLow(bool check)
        {
            // apply detail setting now
            if (GameManager.Instance.PlayerData.Quality == PlayerData.EQuality.Normal)
            {
                GameManager.Instance.PlayerData.Quality = PlayerData.EQuality.Low;
                GameManager.Instance.PlayerData.Save("Quality");
                GameManager.Instance.PlayerData.ApplyQualitySetting();
            }
        }

        /// <summary>
        /// Mirrors ToggleLow: it acts only when switching from Low, so re-selecting Normal does
        /// nothing.
        /// </summary>
        public void ToggleNormal(bool check)
        {
            // apply detail setting now
            if (GameManager.Instance.PlayerData.Quality == PlayerData.EQuality.Low)
            {
                GameManager.Instance.PlayerData.Quality = PlayerData.EQuality.Normal;
                GameManager.Instance.PlayerData.Save("Quality");
                GameManager.Instance.PlayerData.ApplyQualitySetting();
            }
        }

        public void Activate()
        {
            gameObject.SetActive(true);

            if (GameManager.Instance.PlayerData.Quality == PlayerData.EQuality.Normal)
            {
                QualityNormal.isOn = true;
                QualityLow.isOn = false;
            }
            else
            {
                QualityNormal.isOn = false;
                QualityLow.isOn = true;
            }

            // Any volume below 0.2 counts as off. This is the same threshold OnSoundClick uses, so
            // the label and the click behaviour agree.
            if (AudioListener.volume < 0.2f)
            {
                SoundLabel.text = LOCTABLE.GetString("ui_off");
            }
            else
            {
                SoundLabel.text = LOCTABLE.GetString("ui_on");
            }

            SoundManager.Play("audio_ui_click|Common");
        }

        public void OnClose()
        {
            gameObject.SetActive(false);

            SoundManager.Play("audio_ui_close|Common");
        }

        public void OnSoundClick()
        {
            // Sound is an on/off switch, not a slider. Volume 0.1 counts as off, so a click sets
            // it to 1, and any volume of 0.2 or more is set to 0.
            if (AudioListener.volume < 0.2f)
            {
                AudioListener.volume = 1;
                SoundLabel.text = LOCTABLE.GetString("ui_on");
            }
            else
            {
                AudioListener.volume = 0;
                SoundLabel.text = LOCTABLE.GetString("ui_off");
            }
        }

        public void OnSupport()
        {
            SupportPanel.Activate();
        }

        public void OnFB()
        {
            Application.OpenURL("https://www.facebook.com/kokofighters/");
        }

        public void OnRate()
        {
            // Opens a store page on iPhone, and on Android only when the build targets the Google
            // store. Every other platform and store does nothing.
            if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Application.OpenURL("http://itunes.apple.com/app/idYOUR_APP_STORE_ID");
            }
            else if(Application.platform == RuntimePlatform.Android)
            {
                if(GameDef.BUILD_STORE == GameDef.EStore.Google)
                {
                    Application.OpenURL("https://play.google.com/store/apps/details?id=net.altavio.shero");
                }
            }
        }

        public void OpenUpdateHistory()
        {
            UpdateHistory.Activate();
        }
    }
}
