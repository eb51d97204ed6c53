/*
 * Yes/no confirmation panel. Activate shows the text and stores the two callbacks. A button press
 * runs one callback, fades the panel out and hides the owner's shared background. Update then
 * deactivates the panel 0.5 s after the choice, which leaves time for the fade-out to play.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PublicInterface;

namespace Game
{
  public class AskController : MonoBehaviour
  {
    public Animator Animator;
    public TextMeshProUGUI Info;
    
    private Action _yescb;
    private Action _nocb;

    protected float _elapsedTime;
    protected bool _decided;
    
    protected CommonUIManager _owner;
    
    public void Activate(string text, Action yescb, Action nocb, CommonUIManager owner)
    {
      Animator.Play("InfoFadeIn");
      Info.text = text;
      gameObject.SetActive(true);

      _yescb = yescb;
      _nocb = nocb;
      _elapsedTime = 0f;
      _decided = false;
      _owner = owner;
    }

    private void Update()
    {
      if (!_decided)
        return;

      _elapsedTime += Time.deltaTime;
      
      // Until a choice is made the panel stays up; afterwards it hides once 0.5 s of scaled time
      // has passed.
      if (_elapsedTime > 0.5f)
      {
        gameObject.SetActive(false);
      }
    }

    public void OnYes()
    {
      Animator.Play("InfoFadeOut");
      // Callbacks are invoked without a null check, so both must be supplied to Activate.
      _yescb();
      _decided = true;
      _owner.Bkg.gameObject.SetActive(false);
      SoundManager.Play("audio_ui_click2|Common");
    }

    public void OnNo()
    {
      Animator.Play("InfoFadeOut");
      _nocb();
      _decided = true;
      _owner.Bkg.gameObject.SetActive(false);
      SoundManager.Play("audio_ui_click3|Common");
    }
  }
}
