/*
 * Drives a call button that uses the same battery cooldown as the battery button, through
 * CheckBatteryAvailable. Update polls it every frame, shows the remaining time and toggles the
 * overlays through SetState. A click opens the contacts panel in Summon mode only when the battery
 * is available; during cooldown it does nothing.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UICall : MonoBehaviour
    {
        public enum EState
        {
            Available,
            CD
        }

        public TextMeshProUGUI TimeLeft;
        public UIContacts ContactsPanel;
        public GameObject CD;
        public Image AD;
        public UIShineBright Shine;

        protected EState _state;

        private void SetState()
        {
            if (_state == EState.Available)
            {
                CD.gameObject.SetActive(false);
                AD.gameObject.SetActive(false);
            }
            else
            {
                CD.gameObject.SetActive(true);
                AD.gameObject.SetActive(true);
            }
        }

        public void Activate()
        {
            _state = EState.Available;
            TimeSpan time;
            if (GameManager.Instance.PlayerData.CheckBatteryAvailable(out time) == false)
            {
                _state = EState.CD;
            }

            SetState();
        }
        /// <summary>
        /// During cooldown there is no else branch, so the click is ignored.
        /// </summary>
        public void OnClick()
        {
            if (_state == EState.Available)
            {
                ContactsPanel.Activate(UIContacts.EType.Summon, 0);
            }
        }

        private void Update()
        {
            TimeSpan time;
            if (GameManager.Instance.PlayerData.CheckBatteryAvailable(out time) == false)
            {
                string format = "{0:D2} : {1:D2}";
                // Uses the same minutes-and-seconds format as the battery button, for example "04
                // : 09".
                TimeLeft.text = string.Format(format, time.Minutes, time.Seconds);
                _state = EState.CD;
            }
            else
            {
                _state = EState.Available;
                // Shines once, on the frame the cooldown ends, while CD is still shown from the
                // previous frame.
                if (CD.gameObject.activeSelf)
                {
                    Shine.DoBrightShine();
                }
            }
            SetState();
        }
    }
}
