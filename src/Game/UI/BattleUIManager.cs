/*
 * Battle-scene UI hub that holds the battle's UI widgets and object caches and exposes itself
 * through a static Instance set in Awake. It handles two button actions. The auto button plays a
 * bounce on itself and asks the player to act automatically. The exit button slows time, asks for
 * confirmation through CommonUIManager, and on yes loads the menu or home scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PublicInterface;
using DG.Tweening;
using Xft;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace Game
{
  public class BattleUIManager : MonoBehaviour
  {
	public UISkillBar UISkillBar;
    public UISlash UISlash;
    public MegaDragController MegaDrag;
    public UIIdentifier UITarget;
    public UISkillIdentifier UISkillIdentifier;
    public GameObjectCache HpBarCache;
    public GameObjectCache StatusCache;
    public GameObjectCache UIArcCache;
    public GameObjectCache HPNumberCache;
    public Animator BattleReady;
    public BattleResult BattleResult;
    public UIGameOver GameOver;
    public UIStageClear StageClear;
    public UIBattleBonus BattleBonus;
    public UIBattleAuto BattleAuto;
    public UIBattleWaveAnim BattleWave;
    public UIBattleOption BattleOption;
    public XffectComponent GlitchEffect;
    public DashLineController DashLine;
    public GameObject[] BattleUIs;
    public GameObject AutoButton;
    public Image AutoBkg;
    public GameObject AutoIdentifier;
    
    protected static BattleUIManager _instance;
    public static BattleUIManager Instance { get { return _instance; } }
    
    protected Tweener _shakeTweener;

    private void Awake()
    {
      _instance = this;
    }

    public void HideBattleUI()
    {
      foreach (var t in BattleUIs)
      {
        t.gameObject.SetActive(false);
      }
    }
    
    public void Init()
    {
      // Requires GameManager.BattleMgr and its Player to exist, since the skill bar is built from
      // the player's data.
      UISkillBar.Init(GameManager.BattleMgr.Player.Data);
    }
    
    public void OnAutoAction()
    {
      // Ignores presses that come before the battle is set up or when no player exists.
      if (GameManager.BattleMgr == null || !GameManager.BattleMgr.BattleInited || GameManager.BattleMgr.Player == null)
        return;

      // Kills a bounce that is still running so two scale tweens don't fight over the button.
      if (_shakeTweener != null && _shakeTweener.IsPlaying())
      {
        _shakeTweener.Kill();
      }
      AutoBkg.color = new Color(1f, 1f, 1f, 1f);
      // Pops the button to 1.4 times its size, then bounces it back to 1 over 0.2 s.
      AutoButton.transform.localScale = Vector3.one * 1.4f;
      _shakeTweener = AutoButton.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBounce);
      
      GameManager.BattleMgr.Player.DoAutoAction();
    }

    public void OnExitBattle()
    {
      // Time runs at 4% speed while the confirmation panel is up.
      Time.timeScale = 0.04f;
      CommonUIManager.Instance.Ask("ui_ask_battle_exit", () =>
      {
        // Returns to the scene the battle was entered from: the current menu scene if that was the
        // menu, otherwise home.
        if (GameManager.Instance.LoadingMgr.Prev == LoadingManager.ETarget.Menu)
        {
          GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Battle, LoadingManager.ETarget.Menu, GameManager.Instance.PlayerData.CurMenuScene, 0.3f);
        }
        else 
        {
          GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Battle, LoadingManager.ETarget.Home, "Scenes/Home", 0.3f);
        }
        // Both callbacks restore normal speed. AskController counts its 0.5 s hide delay in scaled
        // time, so at 0.04 that delay would last 12.5 s.
        Time.timeScale = 1f;
      }, () =>
      {
        Time.timeScale = 1f;
      });
    }
  }
}
