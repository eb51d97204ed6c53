/*
 * Purchase confirmation panel that works like AskController but also shows a price: the amount in
 * Num next to either a gem or an exp icon. Choosing yes or no hides the price, runs the matching
 * callback, fades the panel out and hides the owner's background. Update deactivates the panel 0.5
 * s after the choice.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PublicInterface;

namespace Game
{
  public class BuyAskController : MonoBehaviour
  {
    public Animator Animator;
    public TextMeshProUGUI Info;
    public Image Gem;
    public Image Exp;
    public TextMeshProUGUI Num;
    
    private Action _yescb;
    private Action _nocb;

    protected float _elapsedTime;
    protected bool _decided;
    
    protected CommonUIManager _owner;
    
    public void Activate(string text, Action yescb, Action nocb, CommonUIManager owner, int num, bool isGem)
    {
      Animator.Play("InfoFadeIn");
      Info.text = text;
      gameObject.SetActive(true);

      _yescb = yescb;
      _nocb = nocb;
      _elapsedTime = 0f;
      _decided = false;
      _owner = owner;
      Num.gameObject.SetActive(true);
      Gem.gameObject.SetActive(true);
      Exp.gameObject.SetActive(true);
      
      // isGem picks the currency icon: true shows Gem and false shows Exp, so exactly one of the
      // two stays visible next to the amount.
      Num.text = num.ToString();
      if (isGem)
      {
        Gem.gameObject.SetActive(true);
        Exp.gameObject.SetActive(false);
      }
      else
      {
        Gem.gameObject.SetActive(false);
        Exp.gameObject.SetActive(true);
      }
    }

    private void Update()
    {
      if (!_decided)
        return;

      // Time is counted only after a choice, so the panel stays up until the player answers.
      _elapsedTime += Time.deltaTime;
      
      if (_elapsedTime > 0.5f)
      {
        gameObject.SetActive(false);
      }
    }

    public void OnYes()
    {
      // The price row is hidden at once, before the fade-out starts; both callbacks must be
      // non-null because they are called unchecked.
      Num.gameObject.SetActive(false);
      Gem.gameObject.SetActive(false);
      Exp.gameObject.SetActive(false);
      Animator.Play("InfoFadeOut");
      _yescb();
      _decided = true;
      _owner.Bkg.gameObject.SetActive(false);
      SoundManager.Play("audio_ui_click2|Common");
    }

    public void OnNo()
    {
      Num.gameObject.SetActive(false);
      Gem.gameObject.SetActive(false);
      Exp.gameObject.SetActive(false);
      Animator.Play("InfoFadeOut");
      _nocb();
      _decided = true;
      _owner.Bkg.gameObject.SetActive(false);
      SoundManager.Play("audio_ui_click3|Common");
    }
  }
}
