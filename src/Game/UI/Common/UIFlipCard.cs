/*
 * Flips a card by tweening its x scale from 0 to -1 over 0.5 s, then to 1 over another 0.5 s. When
 * the flip ends it calls the callback given to Activate, which must not be null.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

namespace Game
{
  public class UIFlipCard : MonoBehaviour
  {
    protected Action _callback;
    
    public void Activate(Action cb)
    {
      _callback = cb;
      transform.localScale = new Vector3(0f, 1f, 1f);
      Sequence s = DOTween.Sequence();
      s.Append(transform.DOScaleX(-1f, 0.5f).SetEase(Ease.InQuad));
      s.Append(transform.DOScaleX(1f, 0.5f).SetEase(Ease.OutQuad).OnComplete(() =>
      {
        _callback();
      }));
    }
  }
}
