/*
 * Drives the challenge panel, switching between an available view with the three opposing units
 * and the reward, and a cooldown view with placeholder units, a locked button and a countdown.
 * Activate picks the first state from the player's challenge availability and builds the view.
 * Update rechecks availability each frame, refreshes the countdown and rebuilds the view only when
 * the state flips. OnClick loads the challenge scene when it is available and the stage gate is
 * met.
 */
using UnityEngine;
using TMPro;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Game
{
    public class UIChallengePanel : MonoBehaviour
    {
        public enum EState
        {
            Available,
            CD,
        }

        public UIUnitCard Enemy1;
        public UIUnitCard Enemy2;
        public UIUnitCard Enemy3;
        public UIUnitCard Player;

        public TextMeshProUGUI TimeLeft;
        public GameObject Rewards;

        public UICommonButton GoBtn;

        public UnityEngine.UI.Image Exp;
        public UnityEngine.UI.Image Gem;
        public TextMeshProUGUI Num;

        /// <summary>
        /// _lastState holds the state the view was last built for, so Update rebuilds only on a
        /// change.
        /// </summary>
        protected EState _state;
        protected EState _lastState;

        private void SetState()
        {
            if (_state == EState.Available)
            {
                Rewards.SetActive(true);
                TimeLeft.gameObject.SetActive(false);
                GoBtn.SetNoraml("GO");

                // Each enemy card shows the first unit of one of the first three waves, so the
                // challenge data needs at least three waves, each with a unit.
                Enemy1.Activate(GameManager.Instance.ChallengeData.Waves[0].Units[0].PrefId, true);
                Enemy2.Activate(GameManager.Instance.ChallengeData.Waves[1].Units[0].PrefId, true);
                Enemy3.Activate(GameManager.Instance.ChallengeData.Waves[2].Units[0].PrefId, true);

                Player.Activate(GameManager.Instance.PlayerData.Player.PrefId,false);


                var reward = GameManager.Instance.ChallengeData.GetReward();

                if (reward.Type == ChallengeData.EReward.Exp)
                {
                    Exp.gameObject.SetActive(true);
                    Gem.gameObject.SetActive(false);
                }
                else
                {
                    Exp.gameObject.SetActive(false);
                    Gem.gameObject.SetActive(true);
                }

                Num.text = reward.Num.ToString();
            }
            else
            {
                Rewards.SetActive(false);
                TimeLeft.gameObject.SetActive(true);
                GoBtn.SetLocked("GO");

                Enemy1.Activate("PU", true);
                Enemy2.Activate("PU", true);
                Enemy3.Activate("PU", true);
                Player.Activate(GameManager.Instance.PlayerData.Player.PrefId, false);
            }
            // This runs after both branches, so below stage 6 the button shows the localized lock
            // text instead of GO, whatever the state.
            if(GameManager.Instance.PlayerData.CurStage < 6)
            {
                string lockStr = LOCTABLE.GetString("ui_challenge_lock");
                GoBtn.SetLocked(lockStr);
            }
        }
         
        public void Activate()
        {
            gameObject.SetActive(true);

            _state = EState.Available;

            TimeSpan timeLeft;
            if (GameManager.Instance.PlayerData.CheckChallengeAvailable(out timeLeft) == false)
            {
                _state = EState.CD;
            }

            SetState();
            // Recording the built state here keeps the next Update from rebuilding the same view.
            _lastState = _state;
        }

        public void OnClick()
        {
            // This is the same stage 6 gate as in SetState, so a click on the locked button does
            // nothing.
            if (GameManager.Instance.PlayerData.CurStage < 6)
                return;

            if (_state == EState.Available)
            {
                // PartnerId is set to -1 before the menu loads the challenge battle scene.
                GameManager.Instance.PlayerData.PartnerId = -1;
                GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Menu, LoadingManager.ETarget.Battle, "Scenes/" + "Battle/Challenge");
            }
        }

        public void OnClose()
        {
            gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            TimeSpan timeLeft;
            if (GameManager.Instance.PlayerData.CheckChallengeAvailable(out timeLeft) == false)
            {
                string timeStr = "{0:D2} : {1:D2} : {2:D2}";

                // Only the hours, minutes and seconds components are shown, so days drop out: 26 h
                // 5 min 3 s shows 02 : 05 : 03.
                TimeLeft.text = string.Format(timeStr, timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
                _state = EState.CD;
            }
            else
            {
                _state = EState.Available;
            }

            if (_state != _lastState)
            {
                SetState();
                _lastState = _state;
            }

        }
    }
}
