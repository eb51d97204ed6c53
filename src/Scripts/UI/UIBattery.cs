/*
 * Drives the battery button, which shows whether the player's battery is ready or cooling down.
 * Update polls PlayerData.CheckBatteryAvailable every frame, writes the remaining time, sets
 * _state and calls SetState, which toggles the cooldown overlay, the ad icon and a particle
 * effect. Clicking while ready shows an info popup. Clicking during cooldown asks to watch a
 * rewarded ad, whose callback cancels the battery time.
 */
using System;
using PP;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

namespace Game
{
    public class UIBattery : MonoBehaviour
    {
        public enum EState
        {
            Available,
            CD
        }

        public TextMeshProUGUI TimeLeft;
        public GameObject CD;
        public Image AD;
        public UIShineBright Shine;
        public PhantomParticle Effect;
        public GameObject Identifier;

        protected EState _state;

        /// <summary>
        /// Because this is called every frame, the effect is reset only when inactive and stopped
        /// only when active, so it is not restarted or stopped again each frame.
        /// </summary>
        private void SetState()
        {
            if (_state == EState.Available)
            {
                CD.gameObject.SetActive(false);
                AD.gameObject.SetActive(false);

                if (Effect.gameObject.activeSelf == false)
                {
                    Effect.Reset();
                }
            }
            else
            {
                CD.gameObject.SetActive(true);
                AD.gameObject.SetActive(true);

                if (Effect.gameObject.activeSelf)
                {
                    Effect.Stop();
                }
            }
        }

        /// <summary>
        /// Sets the initial state right away, so the view is correct before the first Update.
        /// </summary>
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
        public void OnClick()
        {
            if (_state == EState.Available)
            {
                CommonUIManager.Instance.ShowInfo("ui_battery_info");
            }
            else
            {
                // The confirm callback logs an analytics event and shows a rewarded ad. Only that
                // ad's completion callback clears the cooldown and refreshes the view.
                CommonUIManager.Instance.Ask("ui_battery_confirm",
                () =>
                {
                    Analytics.CustomEvent("ad_battery");
                    GameTool.ShowRewardAds(() =>
                    {
                        GameManager.Instance.PlayerData.CancelBatteryTime();
                        _state = EState.Available;
                        Shine.DoBrightShine();
                        SetState();
                    });
                }, () => { }, true);
            }

            // The hint identifier is hidden on any click, in either state.
            Identifier.gameObject.SetActive(false);
        }

        private void Update()
        {
            TimeSpan time;
            if (GameManager.Instance.PlayerData.CheckBatteryAvailable(out time) == false)
            {
                // Shows only the minutes and seconds components; for example, 4 minutes 9 seconds
                // reads "04 : 09".
                string format = "{0:D2} : {1:D2}";
                TimeLeft.text = string.Format(format, time.Minutes, time.Seconds);
                _state = EState.CD;
            }
            else
            {
                _state = EState.Available;
                // CD is still active from the previous frame's SetState only on the first frame
                // after the cooldown ends, so the shine plays once per recovery.
                if (CD.gameObject.activeSelf)
                {
                    Shine.DoBrightShine();
                }
            }
            SetState();
        }
    }
}
