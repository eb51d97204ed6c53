/*
 * Shows a language picker with four option images, tinting the one that matches the current
 * language. A new choice is applied to LOCTABLE and to the saved player setting, and then the
 * current scene is reloaded. Options are identified by the clicked GameObject's name, which must
 * equal English, Chinese, Chinese_Traditional or Japanese. _curLanguage keeps the same strings.
 * Activate must run first so _curLanguage holds the language in effect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Game
{
    public class UILanguagePanel : MonoBehaviour
    {
        public Color SelectColor;
        public Image English;
        public Image Chinese;
        public Image Chinese_Traditional;
        public Image Japanese;

        protected string _curLanguage;

        public void Activate()
        {
            // The enum name ChineseTraditional differs from the button name, so it is mapped to
            // Chinese_Traditional. The other values are compared exactly as the enum prints them.
            _curLanguage = LOCTABLE.Language == LOCTABLE.ELANGUAGE.ChineseTraditional ? "Chinese_Traditional" : LOCTABLE.Language.ToString();

            gameObject.SetActive(true);

            RefreshUI();

            SoundManager.Play("audio_ui_click|Common");
        }

        /// <summary>
        /// All highlights are cleared first, so only the matching image shows SelectColor. A name
        /// that matches none leaves every image clear.
        /// </summary>
        void RefreshUI()
        {
            English.color = Color.clear;
            Chinese.color = Color.clear;
            Chinese_Traditional.color = Color.clear;
            Japanese.color = Color.clear;

            if (_curLanguage == "English")
                English.color = SelectColor;
            else if (_curLanguage == "Chinese")
                Chinese.color = SelectColor;
            else if (_curLanguage == "Chinese_Traditional")
                Chinese_Traditional.color = SelectColor;
            else if (_curLanguage == "Japanese")
                Japanese.color = SelectColor;
        }

        public void OnSelect()
        {
            GameObject button = EventSystem.current.currentSelectedGameObject;

            // Clicking the language that is already active only closes the panel.
            if(_curLanguage != button.name)
            {
                _curLanguage = button.name;
                RefreshUI();

                // apply the change
                if (_curLanguage == "English")
                {
                    LOCTABLE.Language = LOCTABLE.ELANGUAGE.English;
                    GameManager.Instance.PlayerData.Language = LOCTABLE.ELANGUAGE.English;
                }
                else if (_curLanguage == "Chinese")
                {
                    LOCTABLE.Language = LOCTABLE.ELANGUAGE.Chinese;
                    GameManager.Instance.PlayerData.Language = LOCTABLE.ELANGUAGE.Chinese;
                }
                else if (_curLanguage == "Chinese_Traditional")
                {
                    LOCTABLE.Language = LOCTABLE.ELANGUAGE.ChineseTraditional;
                    GameManager.Instance.PlayerData.Language = LOCTABLE.ELANGUAGE.ChineseTraditional;
                }
                else if (_curLanguage == "Japanese")
                {
                    LOCTABLE.Language = LOCTABLE.ELANGUAGE.Japanese;
                    GameManager.Instance.PlayerData.Language = LOCTABLE.ELANGUAGE.Japanese;
                }

                // The choice is saved before the scene reload starts.
                GameManager.Instance.PlayerData.Save("Language");

                // A scene whose name contains Home reloads the Home scene. Any other scene reloads
                // the menu scene stored in CurMenuScene.
                if (SceneManager.GetActiveScene().name.Contains("Home"))
                {
                    GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Home, LoadingManager.ETarget.Home, "Scenes/Home");
                }
                else
                {
                    GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Menu, LoadingManager.ETarget.Menu, GameManager.Instance.PlayerData.CurMenuScene);

                }

                CommonUIManager.Instance.RefreshFonts();
            }
            else
            {
                OnClose();
            }
        }

        public void OnClose()
        {
            gameObject.SetActive(false);

            SoundManager.Play("audio_ui_close|Common");
        }
    }
}
