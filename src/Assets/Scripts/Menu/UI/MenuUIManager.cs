/*
 * Runs the stage-select menu through a single static instance that Awake sets. Init chooses
 * between a next-stage view, a retry view and a closing view based on the menu type and the
 * player's progress, prepares the panels, and picks a tutorial step from the player's saved flags.
 * SetTutorial brings tutorial targets forward by changing sibling order, and DisableTutorial
 * restores them using indices saved earlier, so each disable expects its matching set. The
 * remaining methods are button handlers that start battles, open panels, ask for confirmation or
 * send an analytics event.
 */
using UnityEngine;
using System.Collections;
using Game;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Analytics;


namespace Game
{
    public class MenuUIManager : MonoBehaviour
    {
        public LevelIconController LevelIconC;
        public UIUnitPanel UnitPanel;
        public UIPlayListPanel PlayListPanel;
        public UIArtifactsPanel ArtifactsPanel;
        public UIChallengePanel ChallengePanel;
        public UIChallengeLetter Letter;
        public UIContacts Contacts;
        protected int _contacts_index;
        public UIBattery Battery;
        public UIPartner Partner;
        protected int _partner_index;

        public Image TutorialBkg;
        public RectTransform TrainingButton;
        public RectTransform StartButton;
        public GameObject StartIdentifier;
        public GameObject MenuBkg;
        public UIMenuButtonManager MenuButtonMgr;
        public ItemPopupInfo ItemPopup;
        public TextMeshProUGUI Gems;
        public TextMeshProUGUI Golds;
        public RawImage PlayerIcon;
        public GameObject StageIconC;
        public GameObject RetryFight;
        public GameObject Thankyou;
        public Color BtnOK;
        public Color BtnDisable;
        public Image BtnBkg;
        public TextMeshProUGUI StageNum;
        public UIEXP2X EXP2X;
        public UIHint Hint;
        public UIOptionPanel OptionPanel;
        public UIShopPanel ShopPanel;
       
        public void RefreshGemGold()
        {
            Gems.text = GameManager.Instance.PlayerData.Gems.ToString();
            Golds.text = GameManager.Instance.PlayerData.Exp.ToString();
        }
        
        protected static MenuUIManager _instance;
        /// <summary>
        /// Holds whichever instance ran Awake last, and is null before any Awake has run.
        /// </summary>
        public static MenuUIManager Instance { get { return _instance; } }
        
        protected StateProcess _stateProcess = new StateProcess(false);
        protected int _oriSibling;

        void Awake()
        {
            _instance = this;
            _stateProcess.RegisterState("SNone", SNone);
            _stateProcess.Reset("SNone");
            // Captured before any tutorial reorders the UI, so DisableTutorial(1) can put Contacts
            // back at this index.
            _contacts_index = Contacts.transform.GetSiblingIndex();
            _partner_index = Contacts.transform.GetSiblingIndex();
        }

        /// <summary>
        /// Current tutorial step: -1 means none; otherwise it holds the value last passed to
        /// SetTutorial. Init resets it before choosing a step.
        /// </summary>
        public int _tutorial = -1;
        
        public void SetTutorial(int type)
        {
            _tutorial = type;
            // Types 0 to 4 each highlight one target; any other value is only stored in _tutorial.
            if (type == 0)
            {
                StartIdentifier.gameObject.SetActive(true);
            }
            else if (type == 1)
            {
                // Later siblings draw on top, so after these two calls Contacts is topmost and
                // Partner sits just below it.
                Partner.transform.SetAsLastSibling();
                Contacts.transform.SetAsLastSibling();
            }
            else if (type == 2)
            {
                // The unit button is moved under this object and to the end, and then the unit
                // panel is moved after it, so the panel ends up topmost with the button just
                // beneath it.
                MenuButtonMgr.UnitButton.transform.parent = transform;
                MenuButtonMgr.UnitButton.transform.SetAsLastSibling();
                // Saved before the panel moves so DisableTutorial(2) can restore it; without a
                // prior SetTutorial(2), this field keeps its default of 0.
                _oriSibling = UnitPanel.transform.GetSiblingIndex();
                UnitPanel.transform.SetAsLastSibling();
                MenuButtonMgr.UnitIdentifier.gameObject.SetActive(true);
                TutorialBkg.gameObject.SetActive(true);
            }
            else if (type == 3)
            {
                Battery.Identifier.gameObject.SetActive(true);
                // The battery tutorial is marked finished and saved as soon as it is shown, so
                // Init will not pick it again.
                GameManager.Instance.PlayerData.TutorialBatteryRefreshFinished = true;
                GameManager.Instance.PlayerData.Save("TutorialBatteryRefreshFinished");
            }
            else if (type == 4)
            {
                MenuButtonMgr.ChallengeIdentifier.gameObject.SetActive(true);
            }
        }
        
        public void DisableTutorial(int type)
        {
            // Type 0 needs no restore here; Init and OnNextLevel hide StartIdentifier instead.
            if (type == 0)
            {
            }
            else if (type == 1)
            {
                // Partner is placed at MenuBkg's current index rather than at a saved one, while
                // Contacts returns to the index saved in Awake.
                Partner.transform.SetSiblingIndex(MenuBkg.transform.GetSiblingIndex());
                Contacts.transform.SetSiblingIndex(_contacts_index);
            }
            else if (type == 2)
            {
                TutorialBkg.gameObject.SetActive(false);
                // Restores the panel to the index saved by SetTutorial(2) and hides the dimming
                // background.
                UnitPanel.transform.SetSiblingIndex(_oriSibling);
            }
            else if (type == 3)
            {
                Battery.Identifier.gameObject.SetActive(false);
            }
            else if (type == 4)
            {
                MenuButtonMgr.ChallengeIdentifier.gameObject.SetActive(false);
            }
        }
        
        public string SNone(StateProcess owner)
        {
            return "SNone";
        }

        void Update()
        {
            _stateProcess.Update();
        }

        public void Init()
        {
            // A Normal menu with stages left shows the next stage. A Dead menu offers a retry of
            // CurStage. Everything else, including a Normal menu after all stages are finished,
            // shows the closing view. BtnBkg gets BtnOK only in the first case.
            if (EnvMenuController.Instance.Type == EnvMenuController.EType.Normal && !GameManager.Instance.PlayerData.Player.AllStageFinished)
            {
                Thankyou.SetActive(false);
                StageIconC.SetActive(true);
                RetryFight.SetActive(false);
                LevelIconC.Initialize();

                BtnBkg.color = BtnOK;
            }
            else if (EnvMenuController.Instance.Type == EnvMenuController.EType.Dead)
            {
                Thankyou.SetActive(false);
                StageIconC.SetActive(false);
                RetryFight.SetActive(true);
                BtnBkg.color = BtnDisable;
                StageNum.text = GameManager.Instance.PlayerData.CurStage.ToString();
            }
            else
            {
                Thankyou.SetActive(true);
                StageIconC.SetActive(false);
                RetryFight.SetActive(false);
                BtnBkg.color = BtnDisable;
            }
            
            UnitPanel.PreInit(GameManager.Instance.PlayerData.Player);
            ShopPanel.Initialize(true);
            PlayListPanel.PreInit();
            ArtifactsPanel.PreInit();
            Contacts.PreInit(GameManager.Instance.PlayerData);
            StartIdentifier.gameObject.SetActive(false);
            // Cleared before the checks below, so a step chosen by an earlier Init does not
            // linger.
            _tutorial = -1;
            // At most one branch of this chain runs: dash at stage 0, upgrade at stage 1, or
            // battery from stage 2 onward when no battery is available.
            if (GameManager.Instance.PlayerData.CurStage == 0 && !GameManager.Instance.PlayerData.TutorialDashFinished)
            {
                MenuUIManager.Instance.SetTutorial(0);
            }
            else if (GameManager.Instance.PlayerData.CurStage == 1 && !GameManager.Instance.PlayerData.TutorialUpgradeFinished)
            {
                MenuUIManager.Instance.SetTutorial(2);
            }
            else if (GameManager.Instance.PlayerData.CurStage >= 2 && !GameManager.Instance.PlayerData.TutorialBatteryRefreshFinished)
            {
                System.TimeSpan res;
                // The out value is not used; only the availability result decides whether the
                // battery tutorial shows.
                if (!GameManager.Instance.PlayerData.CheckBatteryAvailable(out res))
                {
                    CommonUIManager.Instance.ShowInfo("tutorial_battery_refresh");
                    MenuUIManager.Instance.SetTutorial(3);
                }  
            }
            
            // This check is separate from the chain above, so when both apply at stage 6 it runs
            // afterwards and overwrites _tutorial with 4.
            if (GameManager.Instance.PlayerData.CurStage == 6 && !GameManager.Instance.PlayerData.TutorialChallengeFinished)
            {
                MenuUIManager.Instance.SetTutorial(4);
            }
            
            Battery.Activate();

            if (GameManager.Instance.PlayerData.CanUseExp2X)
            {
                EXP2X.Activate();
            }
            else
            {
                EXP2X.gameObject.SetActive(false);
            }
            
            // The path is built from the player's PrefId under Resources/Portraits; Resources.Load
            // returns null for a missing asset, which leaves the icon with no texture.
            PlayerIcon.texture = Resources.Load("Portraits/" + GameManager.Instance.PlayerData.Player.PrefId) as Texture;
        }
        
        public void OnNextLevel()
        {
            StartIdentifier.gameObject.SetActive(false);
            
            if (EnvMenuController.Instance.Type == EnvMenuController.EType.Normal)
            {
                // A level that needs a partner when none is chosen (AidUnit below 0) asks first;
                // confirming still starts the battle, and declining does nothing.
                if (GameManager.Instance.PlayerData.CurLevelData.NeedAid && GameManager.Instance.PlayerData.AidUnit < 0)
                {
                    CommonUIManager.Instance.Ask("ui_ask_partner", () =>
                    {
                        GameManager.EnvMenu.DoBattle();
                    }, () => { }, false);
                }
                else
                {
                    GameManager.EnvMenu.DoBattle();   
                }
            }
            else
            {
                // Menus that are not Normal go to the play list instead of a battle.
                MenuButtonMgr.SelectPlayList();  
            }
        }

        public void ShowPartner()
        {
            StartCoroutine(_ShowPartner());
        }

        public void ShowHint()
        {
            StartCoroutine(_ShowHint());
        }

        public IEnumerator _ShowPartner()
        {
            // WaitForSeconds counts scaled time, and the coroutine stops if this object is
            // disabled before the second has passed.
            yield return new WaitForSeconds(1f);
            Partner.Activate();
        }

        public IEnumerator _ShowHint()
        {
            yield return new WaitForSeconds(1f);
            Hint.Activate();
        }
        
        public void OnBackToHome()
        {
            CommonUIManager.Instance.Ask("ui_ask_backhome", () =>
            {
                // Loads the Home scene from the Menu target; the cancel branch does nothing.
                GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Menu, LoadingManager.ETarget.Home, "Scenes/Home");
            }, () =>
            {
                
            }, false);
        }

        public void OpenChallengePanel()
        {
            ChallengePanel.Activate();
        }

        public void OnRetryFight()
        {
            // Stages that need a partner open the contact list in select mode for the current
            // stage; other stages load the battle directly.
            if(GameManager.Instance.PlayerData.CurLevelData.NeedAid)
            {
                Contacts.Activate(UIContacts.EType.Select, GameManager.Instance.PlayerData.CurStage);
            }
            else
            {
                GameManager.Instance.LoadBattle(GameManager.Instance.PlayerData.CurStage);
            }

            // The analytics event is sent in both cases, after the load or panel call, carrying
            // the stage and CollectBattleInfo's result.
            var name = "retry_stat";

            var eventData = new System.Collections.Generic.Dictionary<string, object>()
            {
                { "stage", GameManager.Instance.PlayerData.CurStage },
                { "gameInfo", GameManager.Instance.CollectBattleInfo() }
            };

            Analytics.CustomEvent(name, eventData);
        }
       
        public void OnOpenOption()
        {
            OptionPanel.Activate();
        }
    }
}
