/*
 * Runs the stage-clear screen after a won battle. Activate restores time scale, fills the reward
 * panel (SetUI), grants and saves the reward (UpdateData), hides both cameras and plays a
 * transition. The state process then moves from SFadeOut to SGlitchCharacter, which poses the
 * player model and slides the UI in. The buttons either return to the menu (OnNext) or reload the
 * same stage (OnRetry). OnWatchVideo grants the experience reward a second time after a rewarded
 * ad, at most once per activation.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
namespace Game
{
    public class UIStageClear : MonoBehaviour
    {
        public Camera Camera;
        public Camera Camera2;

        public GameObject UI;
        public GameObject StagePanel;
        public GameObject ChallengePanel;

        public GameObject CEXp;
        public GameObject CGem;
        public TextMeshProUGUI CNum;

        public TextMeshProUGUI Stage;
        public TextMeshProUGUI Reward;
        public Animator Transition;

        /// <summary>
        /// Runs SNone, SFadeOut and SGlitchCharacter; Awake registers them and Update advances them
        /// each frame.
        /// </summary>
        protected StateProcess _stateProcess = new StateProcess(false);
        /// <summary>
        /// Holds the experience UpdateData granted in Normal mode; OnWatchVideo grants this amount
        /// again and then doubles it for display.
        /// </summary>
        int    _exp;
        /// <summary>
        /// True when the timed 2x bonus already doubled _exp, which switches the ad label from [2X]
        /// to [4X].
        /// </summary>
        bool   _is2x;

        /// <summary>
        /// Cleared in Activate and set after a rewarded ad completes, so the ad bonus is paid at
        /// most once per clear screen.
        /// </summary>
        protected bool              _videoWatched;
        public UICommonButton       VideoButton;

        public string SNone(StateProcess owner)
        {
            return "SNone";
        }

        public string SFadeOut(StateProcess owner)
        {
            // Activate turned both cameras off; after 0.3 s they come back on with the battle UI
            // hidden and the title sound playing.
            if (owner.CurStateElapsedTime > .3f)
            {
                Camera2.gameObject.SetActive(true);
                Camera.gameObject.SetActive(true);
                BattleUIManager.Instance.HideBattleUI();
                SoundManager.Play("audio_title|Battle");
                // SGlitchCharacter keeps naming itself, so the screen stays in that state until
                // OnNext or OnRetry loads a scene.
                return "SGlitchCharacter";
            }
            return "SFadeOut";
        }

        public string SGlitchCharacter(StateProcess owner)
        {
            // The Flag(0) step takes the player model off controller sync so it can be placed
            // freely on layer 27. The model starts at x -14.84 (P2 at a higher y than other units)
            // and slides to x -5.99 with an elastic ease.
            if (owner.Flag(0))
            {
                GameManager.BattleMgr.Player.Visual.gameObject.SetLayerRecursively(27);
                GameManager.BattleMgr.Player.Visual.SyncToController = false;
                if (GameManager.BattleMgr.Player.Data.PrefId == "P2")
                    GameManager.BattleMgr.Player.Visual.transform.position = new Vector3(-14.84f, -1.87f, 10.36f);
                else
                    GameManager.BattleMgr.Player.Visual.transform.position = new Vector3(-14.84f, -3.96f, 10.36f);
                GameManager.BattleMgr.Player.Visual.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 142.17f, 0.0f));
                GameManager.BattleMgr.Player.Visual.Animator.Play("UnSelect");
                GameManager.BattleMgr.Player.Visual.DoBrightShine(1f, 0.3f);
                GameManager.BattleMgr.Player.Visual.DisableShadow();
                GameManager.BattleMgr.Player.Visual.transform.DOLocalMoveX(-5.99f, 0.5f).SetEase(Ease.OutElastic);
            }

            // After 0.2 s the result UI is enabled at local x 600 and bounces in to x 100.
            if (owner.CurStateElapsedTime > .2f && owner.Flag(1))
            {
               UI.SetActive(true);
               UI.transform.localPosition = new Vector3(600, 0, 0);
               UI.transform.DOLocalMoveX(100.0f, 0.5f).SetEase(Ease.OutElastic);
            }

            return "SGlitchCharacter";
        }

        void Awake()
        {
            _stateProcess.RegisterState("SNone", SNone);
            _stateProcess.RegisterState("SFadeOut", SFadeOut);
            _stateProcess.RegisterState("SGlitchCharacter", SGlitchCharacter);

            // The state starts idle until Activate switches to SFadeOut.
            _stateProcess.Reset("SNone");
        }

        void Update()
        {
            _stateProcess.Update();
        }

        void SetUI()
        {
            // Normal mode shows the stage number; Challenge mode shows an Exp or Gem icon with the
            // reward count. Other modes leave both panels untouched.
            if (GameManager.BattleMgr.BattleMode == EBattleMode.Normal)
            {
                var s = GameManager.Instance.PlayerData.GetStageDataByIndex(GameManager.Instance.CurBattleStage);
                Stage.text = GameManager.Instance.CurBattleStage.ToString();
                StagePanel.SetActive(true);
                ChallengePanel.SetActive(false);
            }
            else if (GameManager.BattleMgr.BattleMode == EBattleMode.Challenge)
            {
                StagePanel.SetActive(false);
                ChallengePanel.SetActive(true);
                var r = GameManager.Instance.ChallengeData.GetReward();
                if (r.Type == ChallengeData.EReward.Exp)
                {
                    CEXp.SetActive(true);
                    CGem.SetActive(false);
                }
                else
                {
                    CEXp.SetActive(false);
                    CGem.SetActive(true);
                }
                CNum.text = r.Num.ToString();
            }
        }

        void UpdateData()
        {
            if (GameManager.BattleMgr.BattleMode == EBattleMode.Normal)
            {
                var sData = GameManager.Instance.PlayerData.GetStageDataByIndex(GameManager.Instance.CurBattleStage);

                // The experience comes from the next index; for example, CurBattleStage 4 uses
                // GetStageExp(5).
                _exp = GameDef.GetStageExp(GameManager.Instance.CurBattleStage + 1);

                _is2x = false;
                // The reward doubles only when 2x is allowed and currently available, and the
                // TimeSpan result is ignored. For example, 120 becomes 240, labelled "240 [2X]" in
                // yellow.
                if (GameManager.Instance.PlayerData.CanUseExp2X)
                {
                    System.TimeSpan result;
                    if (GameManager.Instance.PlayerData.CheckExp2xAvailable(out result))
                    {
                        _exp = _exp * 2;
                        _is2x = true;
                    }
                }

                // In Normal mode a skippable ad appears only with probability ShowSkipableAdsP;
                // Challenge mode always shows one.
                if (GameTool.CheckProbability(GameDef.ShowSkipableAdsP))
                {
                    GameTool.ShowSkipableAds();
                }

                string expS = _exp.ToString();

                if (_is2x)
                {
                    expS += "<color=yellow> [2X] </color>";
                }

                Reward.text = expS;

                // The experience is added here and written by the SaveCurrentPlayer call at the
                // end of the method.
                GameManager.Instance.PlayerData.Exp += _exp;

                // Progress advances only when the cleared stage is the player's current stage.
                // Replays of earlier stages still give experience, and the failure flag set by
                // UIGameOver is cleared.
                if (GameManager.Instance.PlayerData.CurStage == GameManager.Instance.CurBattleStage)
                {
                    GameManager.Instance.PlayerData.Player.CurStage++;
                    GameManager.Instance.PlayerData.Player.CurStageFailed = false;
                    var name = "Progress.Stage_" + GameManager.Instance.CurBattleStage;
                    Analytics.CustomEvent(name);
                    // The score submitted is the already incremented stage value.
                    KTGameCenter.SharedCenter().SubmitScore(GameManager.Instance.PlayerData.Player.CurStage, "highest_stage");
                }

            }
            else if (GameManager.BattleMgr.BattleMode == EBattleMode.Challenge)
            {
                // The reward is read before BuildData runs, from the same data SetUI displayed
                // moments earlier.
                var r = GameManager.Instance.ChallengeData.GetReward();
                GameManager.Instance.PlayerData.ChallengeSuccessCount++;
                GameManager.Instance.ChallengeData.BuildData();

                #region      成就 社区记录
                //挑战者 成就
                var challengeNum = GameManager.Instance.PlayerData.ChallengeSuccessCount / 4f;
                // Achievement progress is successes / 4 as a percentage, capped at 100; for
                // example, 3 successes give 75 and 4 or more give 100.
                var value = Mathf.RoundToInt(challengeNum * 100);
                if(value > 100)
                    value = 100;
                KTGameCenter.SharedCenter().SubmitAchievement(value, "challenger", false);
                KTGameCenter.SharedCenter().SubmitScore(GameManager.Instance.PlayerData.ChallengeSuccessCount, "challenge_succeed_count");


                // The analytics bucket is capped at 5; for example, 7 successes send
                // "ChallengeSuccess.Count_5".
                int resultCount = GameManager.Instance.PlayerData.ChallengeSuccessCount;
                if (resultCount > 5)
                {
                    resultCount = 5;
                }
                {
                    string eventName = "ChallengeSuccess.Count_" + resultCount;
                    Analytics.CustomEvent(eventName);
                }

                #endregion

                GameTool.ShowSkipableAds();

                // The count and gems are saved by key. Challenge experience is written by the
                // SaveCurrentPlayer call below.
                GameManager.Instance.PlayerData.Save("ChallengeSuccessCount");
                if (r.Type == ChallengeData.EReward.Gem)
                {
                    GameManager.Instance.PlayerData.Gems += r.Num;
                    GameManager.Instance.PlayerData.Save("Gems");
                }
                else
                {
                    GameManager.Instance.PlayerData.Exp += r.Num;
                }
            }

            // Runs for every mode, including modes that granted nothing.
            GameManager.Instance.PlayerData.SaveCurrentPlayer();
        }

        public void Activate()
        {
            gameObject.SetActive(true);
            UI.SetActive(false);
            // The state is reset before the reward work so SFadeOut's 0.3 s timer starts with this
            // activation.
            _stateProcess.Reset("SFadeOut");
            SoundManager.StopBGM(-1);
            Time.timeScale = 1.0f;
            if (GameManager.BattleMgr.BattleMode == EBattleMode.Challenge)
            {
                GameManager.Instance.PlayerData.ResetChallengeTime();
            }
            // SetUI reads the challenge reward before UpdateData grants it and calls BuildData.
            SetUI();
            UpdateData();

            // Both cameras stay off while the transition plays; SFadeOut turns them on again.
            Camera2.gameObject.SetActive(false);
            Camera.gameObject.SetActive(false);
            Transition.gameObject.SetActive(true);
            Transition.Play("Transition");
            SoundManager.Play("audio_glitch2|Battle");

            _videoWatched = false;
            VideoButton.SetNoraml(string.Empty);
        }

        public void OnNext()
        {
            GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Battle, LoadingManager.ETarget.Menu,
                GameManager.Instance.PlayerData.CurMenuScene, 0.3f, 1f);
        }

        public void OnRetry()
        {
            // Clearing BattleInited before reloading the same stage makes the battle start from
            // scratch.
            GameManager.BattleMgr.BattleInited = false;
            GameManager.Instance.LoadBattle(GameManager.Instance.CurBattleStage, 0.3f);
        }

        public void OnWatchVideo()
        {
            if (_videoWatched)
            {
                return;
            }

            Analytics.CustomEvent("ad_bonus2x");

            // The callback adds _exp again, so the player ends up with double the stage reward,
            // and then doubles _exp only for the label. For example, base 100 with 2x active
            // becomes 200 granted plus 200 from the ad, shown as "400 [4X]". Without the 2x bonus
            // it shows "200 [2X]".
            GameTool.ShowRewardAds(()=>
            {
                GameManager.Instance.PlayerData.Exp += _exp;
                GameManager.Instance.PlayerData.SaveCurrentPlayer();
                _exp = _exp * 2;

                string expS = _exp.ToString();

                if (_is2x)
                {
                    expS += "<color=green> [4X] </color>";
                }
                else
                {
                    expS += "<color=yellow> [2X] </color>";
                }


                Reward.text = expS;
                _videoWatched = true;

                // The button is locked so the bonus cannot be requested again on this screen.
                VideoButton.SetLocked(string.Empty);
                return;
            });
        }
    }
}
