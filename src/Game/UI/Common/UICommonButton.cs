/*
 * Reusable button that recolors its background, front and title images from one of three inspector
 * palettes (normal, locked, Ex) and can optionally replace its label. OnClick fires the event
 * assigned in the inspector, either at once or after 0.21 s when DelayEvent is set. It also
 * flashes ShineBkg when that image is present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Resources = UnityEngine.Resources;

namespace Game
{
  public class UICommonButton : MonoBehaviour
  {
    public Color NormalBkg;
    public Color NormalFront;
    public Color NormalTitle;

    public Color LockBkg;
    public Color LockFront;
    public Color LockTitle;

    public Color ExBkg;
    public Color ExFront;
    public Color ExTitle;

    public Image BtnBkg;
    public Image BtnFront;
    public Image BtnTitle;
    public TextMeshProUGUI Text;
    public UnityEngine.Events.UnityEvent EventDelegate;
    
    public Image ShineBkg;

    public bool DelayEvent;

    protected Animator _animator;
    /// <summary>
    /// Looked up on the same object on first use, then cached.
    /// </summary>
    public Animator Animator
    {
      get
      {
        if (_animator == null)
        {
          _animator = GetComponent<Animator>();
        }
        return _animator;
      }
    }

    public void SetEx(string text)
    {
      if (BtnBkg != null)
      {
        BtnBkg.color = ExBkg;
      }
      if (BtnFront != null)
      {
        BtnFront.color = ExFront;
      }
      if (BtnTitle != null)
      {
        BtnTitle.color = ExTitle;
      }
      // An empty or null text keeps the current label, so a call can change only the colors.
      if (!string.IsNullOrEmpty(text))
      {
        Text.text = text;
      }
    }
    public void SetNoraml(string text)
    {
      if (BtnBkg != null)
      {
        BtnBkg.color = NormalBkg;
      }
      if (BtnFront != null)
      {
        BtnFront.color = NormalFront;
      }
      if (BtnTitle != null)
      {
        BtnTitle.color = NormalTitle;
      }
      if (!string.IsNullOrEmpty(text))
      {
        Text.text = text;
      }
    }
    
    public void SetLocked(string text)
    {
      if (BtnBkg != null)
      {
        BtnBkg.color = LockBkg;
      }
      if (BtnFront != null)
      {
        BtnFront.color = LockFront;
      }
      if (BtnTitle != null)
      {
        BtnTitle.color = LockTitle;
      }
      if (!string.IsNullOrEmpty(text))
      {
        Text.text = text;
      }
    }

    public IEnumerator _EventDeliver()
    {
      // WaitForSeconds counts scaled time, so a slowed Time.timeScale stretches this delay.
      yield return new WaitForSeconds(0.21f);

      EventDelegate.Invoke();
    }
    
    public void OnClick()
    {
      if (DelayEvent)
        StartCoroutine(_EventDeliver());
      else
        EventDelegate.Invoke();

      if (ShineBkg != null)
      {
        // The flash always starts from zero alpha, whatever a previous click left behind.
        ShineBkg.color = new Color(ShineBkg.color.r, ShineBkg.color.g, ShineBkg.color.b, 0f);
        // Killing tweens that target ShineBkg stops an earlier click's flash. The sequence below
        // uses the same target, so the next click can stop it too.
        DOTween.Kill(ShineBkg);
        Sequence s = DOTween.Sequence().SetTarget(ShineBkg);
        Tweener tweener;
				// Fades to 0.8 alpha in 0.1 s and back to 0 in 0.1 s, a 0.2 s flash in total.
				tweener = ShineBkg.DOFade(0.8f, 0.1f).SetEase(Ease.OutQuad);
        s.Append(tweener);
        tweener = ShineBkg.DOFade(0f, 0.1f).SetEase(Ease.InQuad);
        s.Append(tweener);
      }
    }
  }
}
