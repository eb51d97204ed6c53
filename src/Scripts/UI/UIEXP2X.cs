/*
 * Drives the double-experience boost button. CheckExp2xAvailable returning true is treated as
 * Available, which means a boost is running and its countdown is shown; false shows a buy button
 * priced in gems. Update re-polls every frame and calls SetState to swap between the two objects.
 * Buying asks for confirmation, checks and deducts gems, saves, refreshes the gem display and
 * calls ResetExpTime.
 */
using PP;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

namespace Game
{
    public class UIEXP2X : MonoBehaviour
    {
        /// <summary>
        /// Gem price, used for the label, the confirmation text, the balance check and the
        /// deduction.
        /// </summary>
        public const int EXP2_COST = 15;
        public enum EState
        {
            Available,
            No
        }

        public TextMeshProUGUI TimeLeft;
        public TextMeshProUGUI Prize;
        public UIShineBright Shine;
        public GameObject CDObj;
        public GameObject BuyObj;
        protected EState _state;
       
        /// <summary>
        /// Available shows the countdown object and hides the buy button; No does the reverse.
        /// </summary>
        private void SetState()
        {
            if (_state == EState.Available)
            {
                BuyObj.SetActive(false);
                CDObj.SetActive(true);
            }
            else
            {
                BuyObj.SetActive(true);
                CDObj.SetActive(false);
            }
        }

        public void Activate()
        {
            gameObject.SetActive(true);
            _state = EState.Available;
            TimeSpan time;
            if (GameManager.Instance.PlayerData.CheckExp2xAvailable(out time) == false)
            {
                _state = EState.No;
            }

            SetState();
            Prize.text = EXP2_COST.ToString();
        }

        /// <summary>
        /// While a boost is active, a click only shows info and offers no purchase.
        /// </summary>
        public void OnClick()
        {
            if (_state == EState.Available)
            {
                CommonUIManager.Instance.ShowInfo("ui_exp2x_info");
                return;
            }
            // confirm buy;
            var str = LOCTABLE.GetString("ui_buy_exp2x_confirm");
            // Fills the |price| placeholder in the localized text; a price of 15 becomes "15".
            str = str.Replace("|price|", EXP2_COST.ToString());
            CommonUIManager.Instance.AskBuyNoLocKey(str,
            () =>
            {
                // The balance is checked inside the confirm callback, at the moment of purchase,
                // so too few gems aborts before anything is deducted or saved.
                if (GameManager.Instance.PlayerData.Gems < EXP2_COST)
                {
                    CommonUIManager.Instance.ShowInfo("ui_gems_notenough", 0, false, 1);
                    return;
                }
                Analytics.CustomEvent("buy_exp_2x");
                GameManager.Instance.PlayerData.Gems -= EXP2_COST;
                // The gem change is saved right after the deduction, and the menu's gem and gold
                // display is refreshed next.
                GameManager.Instance.PlayerData.Save("Gems");
                MenuUIManager.Instance.RefreshGemGold();
                // Restarts the boost timer, then switches the view at once. Update re-reads the
                // real state on the next frame.
                GameManager.Instance.PlayerData.ResetExpTime();
                _state = EState.Available;
                Shine.DoBrightShine();
                SetState();
                SoundManager.Play("audio_ui_buy|Common");
            }, () => { }, EXP2_COST, isGem:true);
        }

        private void Update()
        {
            TimeSpan time;
            if (GameManager.Instance.PlayerData.CheckExp2xAvailable(out time) == true)
            {
                string format = "{0:D2} : {1:D2}";
                TimeLeft.text = string.Format(format, time.Minutes, time.Seconds);
                _state = EState.Available;
            }
            else
            {
                _state = EState.No;
                // BuyObj is inactive only if the previous frame was Available, so the shine plays
                // once, when a boost runs out.
                if (BuyObj.gameObject.activeSelf == false)
                {
                    Shine.DoBrightShine();
                }
            }
            SetState();
        }
    }
}
