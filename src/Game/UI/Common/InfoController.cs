/*
 * Message panel behind CommonUIManager's info popups, also reachable through a static Instance set
 * in Awake. Activate sets the text, plays the fade-in and enables the object. Deactivate only
 * plays the fade-out and leaves the object active for its owner to disable later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PublicInterface;
using Table;

namespace Game
{
  public class InfoController : MonoBehaviour
  {
    public Animator Animator;
    public TextMeshProUGUI Info;

    protected bool _deactivated;
    protected float _elapsedTime;

    protected static InfoController _instance;
    public static InfoController Instance
    {
      get { return _instance; }
    }

    private void Awake()
    {
      _instance = this;
    }

    public void Activate(string info)
    {
      Animator.Play("InfoFadeIn");
      Info.text = info;
      _deactivated = false;
      _elapsedTime = 0f;
      gameObject.SetActive(true);
    }

    public void Deactivate()
    {
      Animator.Play("InfoFadeOut");
      _deactivated = true;
      _elapsedTime = 0f;
    }

    private void Update()
    {
    }
  }
}
