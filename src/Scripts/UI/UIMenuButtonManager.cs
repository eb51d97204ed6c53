/*
 * Keeps at most one menu tab selected, stored in _curSelect, and a shared backdrop shown while a
 * tab is open. OnSelect finds the clicked button through the EventSystem's selected object,
 * unselects the previous tab, selects the new one and shows MenuBkg; Close undoes this. Both paths
 * check menu clickability and tutorial steps read from MenuUIManager. Update polls about once per
 * second whether the unit panel can upgrade and toggles its indicator.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game
{
    public class UIMenuButtonManager : MonoBehaviour
    {
        public List<UIMenuButton> Buttons;
        public Image MenuBkg;
        public UIUnitPanel UnitPanel;
        public UIPlayListPanel PlayListPanel;
        public UIArtifactsPanel AritifactsPanel;
        public UIChallengePanel ChallengePanel;
        public UIShopPanel ShopPanel;
        public GameObject UnitButton;
        public GameObject UnitIdentifier;
        public GameObject ChallengeIdentifier;
        public UIMenuButton PlayListButton;

        protected UIMenuButton _curSelect;
        /// <summary>
        /// Accumulates frame time so that the upgrade check in Update runs about once per second.
        /// </summary>
        protected float _elapsedTime;

        private void Update()
        {
            _elapsedTime += Time.deltaTime;
            // The timer is reset to 0 rather than reduced by 1, so leftover time is dropped; after
            // 1.02 s the next check starts from zero.
            if(_elapsedTime > 1)
            {
                _elapsedTime = 0;
                if (UnitPanel.CanUpgrade())
                {
                    UnitIdentifier.gameObject.SetActive(true);
                }
                else
                {
                    UnitIdentifier.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Starts with no tab selected and the backdrop hidden.
        /// </summary>
        private void Start()
        {
            if(_curSelect != null)
            {
                _curSelect.UnSelect(this);
            }
            _curSelect = null;
            MenuBkg.gameObject.SetActive(false);
        }

        public void OnSelect()
        {
            // Ignores clicks until the menu environment and MenuUIManager exist.
            if(GameManager.EnvMenu == null || MenuUIManager.Instance == null)
            {
                return;
            }

            if(GameManager.EnvMenu.Clickable == false)
            {
                return;
            }

            // At tutorial step 4, any menu click marks the challenge tutorial finished. This
            // happens before the selected-object check, so it runs even when nothing is selected.
            if (MenuUIManager.Instance._tutorial == 4)
            {
                GameManager.Instance.PlayerData.TutorialChallengeFinished = true;
                GameManager.Instance.PlayerData.Save("TutorialChallengeFinished");
                MenuUIManager.Instance.DisableTutorial(4);
            }

            if (EventSystem.current.currentSelectedGameObject == null)
            {
                return;
            }


            var go = EventSystem.current.currentSelectedGameObject.transform.gameObject;
            var btn = go.GetComponent<UIMenuButton>();
            // Clicking the tab that is already open does nothing; it does not close the tab.
            if(_curSelect == btn)
            {
                return;
            }

            if (_curSelect != null)
            {
                _curSelect.UnSelect(this);
            }
            btn.Select(this);
            _curSelect = btn;
            MenuBkg.gameObject.SetActive(true);
            SoundManager.Play("audio_ui_click|Common");
        }

        /// <summary>
        /// Selects the play list tab from code. Unlike OnSelect, it skips the EnvMenu null check,
        /// the tutorial handling and the click sound.
        /// </summary>
        public void SelectPlayList()
        {
            if (GameManager.EnvMenu.Clickable == false)
            {
                return;
            }

            if (_curSelect == PlayListButton)
            {
                return;
            }

            if (_curSelect != null)
            {
                _curSelect.UnSelect(this);
            }
            PlayListButton.Select(this);
            _curSelect = PlayListButton;
            MenuBkg.gameObject.SetActive(true);
        }

        public void Close()
        {
            // At tutorial step 2 the open tab cannot be closed.
            if (MenuUIManager.Instance._tutorial == 2)
            {
                return;
            }

            if (_curSelect != null)
            {
                _curSelect.UnSelect(this);
            }
            _curSelect = null;
            MenuBkg.gameObject.SetActive(false);
            SoundManager.Play("audio_ui_close|Common");
        }
    }
}
