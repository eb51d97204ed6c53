/*
 * Scene-wide popup service reached through the static Instance. It shows tap-to-dismiss info
 * messages, yes/no questions and purchase questions. Text is passed either as a localization key
 * looked up in LOCTABLE or as ready-made text. Info messages run on a small state machine ticked
 * in Update: SInfo waits for a touch, SClose lets the fade-out play, and SNone is idle. Questions
 * go to AskController or BuyAskController, which hide the shared Bkg themselves when answered.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PublicInterface;

namespace Game
{
  public class CommonUIManager : MonoBehaviour
  {
    public InfoController Info;
    public AskController AskC;
    public BuyAskController BuyAskC;
    public Animator ClickAnim;
    public Image Bkg;

    public LOCText[] LocTexts;

    protected static CommonUIManager _instance;
    public static CommonUIManager Instance
    {
      get { return _instance; }
    }

    /// <summary>
    /// Each registered handler returns the name of the state to run next; returning its own name
    /// keeps the state.
    /// </summary>
    protected StateProcess _stateProcess = new StateProcess(true);
    public StateProcess StateP { get { return _stateProcess; } }

    /// <summary>
    /// Seconds an info message must be shown before a touch can close it; each Show call sets it.
    /// </summary>
    protected float _touchWaitTime = 1f;

    public void RefreshFonts()
    {
      foreach (var text in LocTexts)
      {
        text.RefreshFont();
      }
    }

    private void Awake()
    {
      _instance = this;
      RegisterStateFunctions();
    }
    
    private void Update()
    {
      _stateProcess.Update();
    }
    
    #region state_process

    private void RegisterStateFunctions()
    {
      _stateProcess.RegisterState("SNone", SNone);
      _stateProcess.RegisterState("SInfo", SInfo);
      _stateProcess.RegisterState("SClose", SClose);
      _stateProcess.Reset("SNone");
    }

    /// <summary>
    /// True when no info message is showing or closing, meaning the panel is inactive or the
    /// machine is idle.
    /// </summary>
    public bool InfoFinished()
    {
      if (!Info.gameObject.activeSelf)
        return true;
      return StateP.CurrentState == "SNone";
    }

    public string SNone(StateProcess owner)
    {
      return "SNone";
    }

    public string SClose(StateProcess owner)
    {
      // Gives the fade-out started by CloseInfo 0.5 s before the panel is deactivated and the
      // machine goes idle.
      if (owner.CurStateElapsedTime > 0.5f)
      {
        Info.gameObject.SetActive(false);
        return "SNone";
      }
      return "SClose";
    }

    public string SInfo(StateProcess owner)
    {
      // Touches are ignored for the first _touchWaitTime seconds. After that the click hint
      // appears and the next touch down closes the message.
      if (owner.CurStateElapsedTime > _touchWaitTime)
      {
        if (owner.Flag(0))
        {
          ClickAnim.gameObject.SetActive(true);
          ClickAnim.Play("Click");
        }
        if (BattleInputManager.TouchDown)
        {
          CloseInfo();
          return "SClose";
        }
      }
      return "SInfo";
    }
    #endregion

    public void ShowInfoNoLocKey(string info, float offset = 0f, bool useBkg = false, float touchWait = 1f)
    {
      ClickAnim.gameObject.SetActive(false);
      
      _touchWaitTime = touchWait;
      Info.Activate(info);
      Info.transform.localPosition = new Vector3(0f, offset, 0f);
      // The click hint sits at a fixed spot relative to the message and moves with offset; an
      // offset of 100 places it at (295.2, 81.3).
      ClickAnim.transform.localPosition = new Vector3(295.2f, -18.7f + offset, 0f);
      // Puts the machine back into SInfo, so a new message goes through the touch wait and close
      // sequence.
      _stateProcess.Reset("SInfo");
      SoundManager.Play("audio_info|Common", 0.5f);
      Bkg.gameObject.SetActive(useBkg);
    }
    
    public void ShowInfo(string key, float offset = 0f, bool useBkg = false, float touchWait = 1f)
    {
      ClickAnim.gameObject.SetActive(false);
      
      _touchWaitTime = touchWait;
      string loc = LOCTABLE.GetString(key);
      Info.Activate(loc);
      Info.transform.localPosition = new Vector3(0f, offset, 0f);
      ClickAnim.transform.localPosition = new Vector3(295.2f, -18.7f + offset, 0f);
      _stateProcess.Reset("SInfo");
      
      SoundManager.Play("audio_info|Common", 0.5f);
      Bkg.gameObject.SetActive(useBkg);
    }

    public void Ask(string key, System.Action yescb, System.Action nocb, bool useBkg = false)
    {
      ClickAnim.gameObject.SetActive(false);
      string loc = LOCTABLE.GetString(key);
      AskC.Activate(loc, yescb, nocb, this);
      SoundManager.Play("audio_info|Common", 0.5f);
      // Here the background follows useBkg, while both buy variants always show it.
      Bkg.gameObject.SetActive(useBkg);
    }
    
    public void AskNoLocKey(string info, System.Action yescb, System.Action nocb, bool useBkg = false)
    {
      ClickAnim.gameObject.SetActive(false);
      AskC.Activate(info, yescb, nocb, this);
      SoundManager.Play("audio_info|Common", 0.5f);
      Bkg.gameObject.SetActive(useBkg);
    }
    
    public void AskBuy(string key, System.Action yescb, System.Action nocb, int num, bool isGem)
    {
      ClickAnim.gameObject.SetActive(false);
      string loc = LOCTABLE.GetString(key);
      BuyAskC.Activate(loc, yescb, nocb, this, num, isGem);
      SoundManager.Play("audio_info|Common", 0.5f);
      Bkg.gameObject.SetActive(true);
    }
    
    public void AskBuyNoLocKey(string info, System.Action yescb, System.Action nocb, int num, bool isGem = true)
    {
      ClickAnim.gameObject.SetActive(false);
      BuyAskC.Activate(info, yescb, nocb, this, num, isGem);
      SoundManager.Play("audio_info|Common", 0.5f);
      Bkg.gameObject.SetActive(true);
    }

    public void CloseInfo()
    {
      ClickAnim.gameObject.SetActive(false);
      Info.Deactivate();
      Bkg.gameObject.SetActive(false);
    }
  }
}
