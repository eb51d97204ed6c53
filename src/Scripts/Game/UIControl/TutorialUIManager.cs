/*
 * Runs the in-battle tutorial as a state machine keyed by strings. Update advances _stateProcess
 * every frame, and each registered state method does one step of work and returns the name of the
 * state to run next, or its own name to stay. Inside a state, numbered flags stage the work: a
 * block runs once its condition and owner.Flag(n) pass, and later blocks read owner.CurBool of
 * earlier indices. UI callbacks (pictures closed, confirm pressed, question answered, target
 * reached) call Flag so that the state can move on. Summoned enemies, the goal position and the
 * helper live in fields shared across states, and OnSkip jumps straight to SGuide.
 */
using UnityEngine;
using System.Collections.Generic;
using TapticPlugin;
using DG.Tweening;
using PP;
using Kino;
using DarkTonic;
using UnityEngine.UI;
using UnityEngine.Analytics;
using DG.Tweening.Plugins;

namespace Game
{
    /// <summary>
    /// Scene singleton for the tutorial; Instance stays null until Awake has run on the scene
    /// object.
    /// </summary>
    public class TutorialUIManager : MonoBehaviour
    {
        public GuestureController Guesture;
        public UINextConfirm Confirm;
        public TutorialPics Pics;

        /// <summary>
        /// The first two targets are chained in SMoveTutorial; the third is the goal of the guided
        /// walk in SGuide.
        /// </summary>
        public UIMoveTarget MoveTarget;
        public UIMoveTarget MoveTarget2;
        public UIMoveTarget MoveTarget3;

        public UIGuideArrow GuideArrow;

        /// <summary>
        /// SIntro resets this barrier effect and SGuide fades it out. Its x position also decides
        /// when SGuide swaps the battle bounds over to Bound2.
        /// </summary>
        public PhantomParticle Barrier;
        public GameObstacle Bound2;

        public TutorialCutScene CutScene;

        public Transform StartPos;
        public Transform EnemyPos;

        /// <summary>
        /// SAttackTutorial shows this button. SAutoActionTutorial and SGuide hide it again, so a
        /// skip is only offered during the middle lessons.
        /// </summary>
        public GameObject SkipButton;

        protected static TutorialUIManager _instance;
        public static TutorialUIManager Instance { get { return _instance; } }

        /// <summary>
        /// Constructed with false; every state is registered and the machine is reset to SNone in
        /// Awake.
        /// </summary>
        protected StateProcess _stateProcess = new StateProcess(false);
        public string CurrentState { get { return _stateProcess.CurrentState; } }

        /// <summary>
        /// Player input is refused while a CommonUIManager info panel is still showing or while the
        /// Confirm dialog is visible. This is why OnSkillTriggered, by showing Confirm, blocks
        /// control.
        /// </summary>
        public bool CanUseControl
        {
            get
            {
                if (!CommonUIManager.Instance.InfoFinished())
                    return false;
                if (Confirm.gameObject.activeSelf)
                    return false;

                return true;
            }
        }

        void Awake()
        {
            // Published first, so other components can reach the manager through Instance as soon
            // as this scene object wakes.
            _instance = this;
            // Confirm starts hidden; left active, it would make CanUseControl false before any
            // lesson begins.
            Confirm.gameObject.SetActive(false);
            RegisterStateFunctions();
        }
        
        // Update is called once per frame
        void Update ()
        {
            // The only driver of the state machine: each frame the current state function runs
            // once and its returned name picks the next state.
            _stateProcess.Update();
        }

        public void Activate(string state)
        {
            // The object is activated before the reset so that Update, which runs the states, is
            // called at all. The reset then starts at the named state, e.g. "SDashTutorial" or
            // "SAwakeTutorial".
            gameObject.SetActive(true);
            _stateProcess.Reset(state);
        }

        public bool Finished()
        {
            // True while idle: after Awake (which resets to SNone) and after the dash or awake
            // lessons complete by returning "SNone".
            return _stateProcess.CurrentState == "SNone";
        }
        
        /// <summary>
        /// Each name here must match the strings the state functions return and the names passed to
        /// Activate or Reset.
        /// </summary>
        void RegisterStateFunctions()
        {
            _stateProcess.RegisterState("SNone", SNone);
            _stateProcess.RegisterState("SIntro", SIntro);
            _stateProcess.RegisterState("SMoveTutorial", SMoveTutorial);
            _stateProcess.RegisterState("SSummonEnemy", SSummonEnemy);
            _stateProcess.RegisterState("SAttackTutorial", SAttackTutorial);
            _stateProcess.RegisterState("SSlashTutorial", SSlashTutorial);
            _stateProcess.RegisterState("SKillEnemy1", SKillEnemy1);
            _stateProcess.RegisterState("SKillEnemy2", SKillEnemy2);
            _stateProcess.RegisterState("STapGroundTutorial", STapGroundTutorial);
            _stateProcess.RegisterState("SHoldTutorial", SHoldTutorial);

            _stateProcess.RegisterState("STraining", STraining);
            _stateProcess.RegisterState("SGuide", SGuide);
            _stateProcess.RegisterState("SBossBattle", SBossBattle);
            _stateProcess.RegisterState("SFinal", SFinal);

            _stateProcess.RegisterState("SCutScene", SCutScene);

            _stateProcess.RegisterState("SDashTutorial", SDashTutorial);
            _stateProcess.RegisterState("SAwakeTutorial", SAwakeTutorial);
            _stateProcess.RegisterState("SAutoActionTutorial", SAutoActionTutorial);

            // Leaves the machine idle, so Finished() reports true until Activate picks a lesson.
            _stateProcess.Reset("SNone");
        }

        /// <summary>
        /// Scratch state shared by several lessons: _goalPos is recomputed before each spawn or
        /// camera move, and _summoned1 is overwritten by each state that spawns a first enemy.
        /// </summary>
        private UnitVisual _helper;
        protected Vector3 _goalPos;
        /// <summary>
        /// Elapsed-state time taken when SKillEnemy1 spawns the second enemy; it delays the next
        /// transition.
        /// </summary>
        protected float _infoClickedTime;
        protected UnitController _summoned1;
        /// <summary>
        /// Practice of automatic combat. After 0.5 s it refreshes skills and shows the auto
        /// controls. It then spawns a weaker exploding enemy, waits for it to die, and asks whether
        /// to continue the full lesson (SSummonEnemy) or jump to the guide (SGuide).
        /// </summary>
        public string SAutoActionTutorial(StateProcess owner)
        {
            if(owner.CurStateElapsedTime > 0.5f && owner.Flag(0))
            {
                var player = GameManager.BattleMgr.Player;
                player.Data.SkillMgr.RefreshSkills();
                BattleUIManager.Instance.AutoButton.gameObject.SetActive(true);
                BattleUIManager.Instance.AutoIdentifier.gameObject.SetActive(true);
                SkipButton.gameObject.SetActive(false);
                BattleUIManager.Instance.UISkillBar.SetSkillIconAvailable();
            }
            // Spawns on the side of the player that faces the bound centre. Example: player x =
            // 30, centre x = 10, diff.x = 20 > 0, so the goal is x = 15. Y is zeroed to put the
            // enemy on the ground plane.
            if(owner.CurBool[0] && owner.Flag(1))
            {
                var player = GameManager.BattleMgr.Player;
                Vector3 diff = player.transform.position - GameManager.BattleMgr.Bounds.WorldBound.center;
                if (diff.x > 0f)
                    _goalPos = player.transform.position - Vector3.right * 15f;
                else
                    _goalPos = player.transform.position + Vector3.right * 15f;
                _goalPos.y = 0f;

                // The integer argument here is 3, where the other spawns in this class pass 0.
                _summoned1 = GameManager.BattleMgr.AddUnitToPos("unit_e1_zombie_tutorial|none", 3, GameDef.Party2Tag, _goalPos);
                _summoned1.Data.UseFixData = true;
                // Lowers the unit's fixed HP by 700, then sets CurHp to whatever MaxHP reports
                // after the edit, so the enemy starts full.
                _summoned1.Data.FixData.FixData.Hp -= 700;
                _summoned1.Data.CurHp = _summoned1.Data.MaxHP;

                GameTool.ReleaseEffectAt("eft_appear_red|none", _summoned1.Visual.CenterSlot.position);

                _summoned1.SetMode(UnitController.EMode.Auto);

                _summoned1.LookAtPos(GameManager.BattleMgr.Player.transform.position);
                _summoned1.Data.NoTakeDamage = false;
                _summoned1.Data.MustExplode = true;
            }

            // Flag(2) is reached only once the auto-spawned enemy is dead, so the analytics event
            // is sent at most at that point.
            if(owner.CurBool[1] && _summoned1.IsDead && owner.Flag(2))
            {
                UnityEngine.Analytics.Analytics.CustomEvent("tutorial.auto_action_finished");
            }

            // Waits more than one second past owner.LastFlagTime, which in this flow follows the
            // kill flag, before hiding auto mode and asking.
            if(owner.CurBool[2] && owner.CurStateElapsedTime - owner.LastFlagTime > 1f && owner.Flag(5))
            {
                var player = GameManager.BattleMgr.Player;

                player.Data.NoTakeDamage = false;
                BattleUIManager.Instance.AutoIdentifier.gameObject.SetActive(false);

                // The yes answer sets flag 3, which leads to SSummonEnemy; the no answer sets flag
                // 4, which shows the boss info and leads to SGuide.
                CommonUIManager.Instance.Ask("tutorial_ask_advance", () =>
                {
                    owner.Flag(3);
                    
                }, () =>
                {
                    owner.Flag(4);
                }, false);

                GameManager.BattleMgr.Player.Data.SkillMgr.RefreshSkills();
            }

            if (owner.CurBool[3])
                return "SSummonEnemy";
            else if (owner.CurBool[4])
            {
                CommonUIManager.Instance.ShowInfo("tutorial_boss", 0f, false);
                return "SGuide";
            }
            return "SAutoActionTutorial";
        }

        /// <summary>
        /// Unlocks Skill37 and shows its info, then its picture, then a tap gesture on the player.
        /// The lesson completes once that skill's gauge reaches 0, then saves progress and returns
        /// to idle.
        /// </summary>
        public string SAwakeTutorial(StateProcess owner)
        {
            if(owner.Flag(0))
            {
                CommonUIManager.Instance.ShowInfo("tutorial_awake_unlock", 0f, false);
                var player = GameManager.BattleMgr.Player;
                var s = player.Data.SkillMgr.GetSkillData("Skill37", false);
                s.Locked = false;
            }

            // Waits for the unlock info to be dismissed before the picture opens; the picture's
            // close callback sets flag 2.
            if (owner.CurBool[0] && CommonUIManager.Instance.InfoFinished() && owner.Flag(1))
            {
                Pics.Activate("tutorial_awake", "TutorialPics/awake", () =>
                    {
                        owner.Flag(2);
                    });
                BattleUIManager.Instance.UISkillBar.SetTutorial(10);
            }

            if (owner.CurBool[2] && owner.Flag(3))
            {
                Guesture.ActivateTap(GameManager.BattleMgr.Player.transform.position, GameManager.BattleMgr.Player);
            }

            // Read every frame after the gesture is shown; a gauge of 0 is taken as the skill
            // having been used.
            if (owner.CurBool[3] && GameManager.BattleMgr.Player.Data.SkillMgr.GetSkillData("Skill37", false).CurGauge == 0)
            {
                BattleUIManager.Instance.UISkillBar.SetTutorial(11);
                Guesture.Deactivate();
                GameManager.Instance.PlayerData.TutorialAwakeFinished = true;
                // Saves the finished flag and then the whole current player record.
                GameManager.Instance.PlayerData.Save("TutorialAwakeFinished");
                GameManager.Instance.PlayerData.SaveCurrentPlayer();
                return "SNone";
            }
            return "SAwakeTutorial";
        }

        /// <summary>
        /// Same staging as SAwakeTutorial, but for Skill5 with a dash gesture. On completion it
        /// saves only the TutorialDashFinished entry before returning to SNone.
        /// </summary>
        public string SDashTutorial(StateProcess owner)
        {
            if (owner.Flag(0))
            {
                CommonUIManager.Instance.ShowInfo("tutorial_dash_unlock", 0f, false);

                var player = GameManager.BattleMgr.Player;
                var s = player.Data.SkillMgr.GetSkillData("Skill5", false);
                s.Locked = false;
            }

            if (owner.CurBool[0] && CommonUIManager.Instance.InfoFinished() && owner.Flag(1))
            {
                Pics.Activate("tutorial_dash", "TutorialPics/dash", () =>
                    {
                        owner.Flag(2);
                    });
                BattleUIManager.Instance.UISkillBar.SetTutorial(8);
            }

            if (owner.CurBool[2] && owner.Flag(3))
            {
                Guesture.Activate(ETutorialAction.PlayerDash, GameManager.BattleMgr.Player);
            }

            if (owner.CurBool[3] && GameManager.BattleMgr.Player.Data.SkillMgr.GetSkillData("Skill5", false).CurGauge == 0)
            {
                BattleUIManager.Instance.UISkillBar.SetTutorial(9);
                Guesture.Deactivate();
                GameManager.Instance.PlayerData.TutorialDashFinished = true;
                GameManager.Instance.PlayerData.Save("TutorialDashFinished");
                return "SNone";
            }
            return "SDashTutorial";
        }

        /// <summary>
        /// Idle state; it keeps returning itself until Activate or OnSkip resets the machine.
        /// </summary>
        public string SNone(StateProcess owner)
        {
            return "SNone";
        }

        /// <summary>
        /// Terminal state of the main tutorial. On its first frame it plays the cut scene, records
        /// the battle tutorial as finished, and hides the dash line and target UI; afterwards it
        /// stays here.
        /// </summary>
        public string SCutScene(StateProcess owner)
        {
            if(owner.Flag(0))
            {
                CutScene.Activate();

                GameManager.Instance.PlayerData.TutorialBattleFinished = true;
                GameManager.Instance.PlayerData.Save("TutorialBattleFinished");

                BattleUIManager.Instance.DashLine.Deactivate();
                BattleUIManager.Instance.UITarget.Deactivate();
            }
            return "SCutScene";
        }

        /// <summary>
        /// Finale staging: no state in this class returns it, so it starts through Activate. After
        /// 1 s the camera moves beside the boss, and a helper unit appears and aims a beam at it.
        /// After 2 s an explosion is attached to the boss.
        /// </summary>
        public string SFinal(StateProcess owner)
        {
            if(owner.CurStateElapsedTime > 1f && owner.Flag(0))
            {
                var boss = GameManager.BattleMgr.Party2[0];
                Vector3 diff = boss.transform.position - GameManager.BattleMgr.Bounds.WorldBound.center;
                // Same side choice as the spawns, but 25 units from the boss. Example: boss x =
                // -40, centre x = 0, diff.x < 0, so the helper stands at x = -15.
                if (diff.x > 0f)
                    _goalPos = boss.transform.position - Vector3.right * 25f;
                else
                    _goalPos = boss.transform.position + Vector3.right * 25f;
                _goalPos.y = 0f;
                GameManager.BattleMgr.CameraController.MoveTo(
                    _goalPos,
                    () =>
                    {
                        // Runs when the 1 s camera move arrives, so the helper and beam appear
                        // only once the camera is at the goal.
                        _helper = ResourceCache.Pool.GetObject("P9|none").GetComponent<UnitVisual>();
                        _helper.Init(null, null, "S4");
                        _helper.transform.position = _goalPos;
                        _helper.gameObject.SetActive(true);
                        _helper.DoBrightShine(1f, 0.3f);
                        _helper.LookAtPos(boss.transform.position);
                        _helper.Animator.Play("Base Layer.Attacks.SpecialAttack2_loop");
                        _helper.Animator.SetBool("SpecialAttack2Bool", true);

                        GameTool.ReleaseEffectAt("eft_summon|none", _goalPos);

                        var line = ResourceCache.Pool.GetObject("eft_rainbow|none").GetComponent<PhantomParticle>();
                        line.transform.position = _helper.CenterSlot.position;
                        // Beam length is the distance from the helper's centre slot to the boss's
                        // centre slot plus 1; e.g. 20 gives a rope length of 21. All three line
                        // layers get the same length.
                        float dist = (line.transform.position - boss.Visual.CenterSlot.position).magnitude;
                        dist += 1f;
                        line.transform.LookAt(boss.Visual.CenterSlot.position + Vector3.up * 5f);
                        var layer = line.GetLayer("line_glow");
                        layer.RendererData.RopeLength.ConstValue = dist;
                        var layer2 = line.GetLayer("line");
                        layer2.RendererData.RopeLength.ConstValue = dist;
                        var layer3 = line.GetLayer("line (1)");
                        layer3.RendererData.RopeLength.ConstValue = dist;

                        // Pans on to the boss over 3 s, then restarts the beam particle so it
                        // plays with the new lengths.
                        GameManager.BattleMgr.CameraController.MoveTo(boss.transform.position, null, 3f);
                        line.Reset();
                    },
                    1f);
            }

            if(owner.CurStateElapsedTime > 2f && owner.Flag(1))
            {
                var boss = GameManager.BattleMgr.Party2[0];
                var explode = ResourceCache.Pool.GetObject("DMExplode|none").GetComponent<DMExplode>();
                explode.transform.position = boss.Visual.CenterSlot.position + Vector3.up;
                explode.Activate(boss.Visual);
            }
            return "SFinal";
        }

        /// <summary>
        /// Boss intro and fight. The camera pans to the boss, which roars on arrival. After 3 s the
        /// camera is released and AI units switch to automatic mode. The cut scene follows once
        /// Party1 is empty.
        /// </summary>
        public string SBossBattle(StateProcess owner)
        {
            if(owner.Flag(0))
            {
                var boss = GameManager.BattleMgr.Party2[0].Visual;
                GameManager.BattleMgr.CameraController.MoveTo(boss.transform.position, () =>
                {
                    boss.Animator.Play("Base Layer.Attacks.Skill1");
                    SoundManager.Play("audio_roar|E9");
                }, 1f);
            }

            // Only units whose ControlType is AI are switched; other units keep their mode.
            if(owner.CurStateElapsedTime > 3f && owner.Flag(1))
            {
                GameManager.BattleMgr.CameraController.Stopped = false;

                foreach(var unit in GameManager.BattleMgr.AllUnits)
                {
                    if (unit.ControlType == UnitController.EType.AI)
                        unit.SetMode(UnitController.EMode.Auto);
                }
            }

            // Checked every frame, independently of the flags, so the state can leave even before
            // the 3 s release has happened.
            if (GameManager.BattleMgr.Party1.Count == 0)
            {
                UnityEngine.Analytics.Analytics.CustomEvent("tutorial.boss_finished");
                return "SCutScene";
            }

            return "SBossBattle";
        }

        /// <summary>
        /// Guided walk to the boss area: it hides skip, points an arrow, fades the barrier and
        /// re-enables player damage. When MoveTarget3 is reached, it enters SBossBattle.
        /// </summary>
        public string SGuide(StateProcess owner)
        {
            // Placed before the Flag(0) block but independent of it. Once the player is within 10
            // units in x of the barrier, the old bounds are disabled and Bound2 takes over as
            // BattleMgr.Bounds. Later side calculations against WorldBound then use the new area.
            if(Mathf.Abs(GameManager.BattleMgr.Player.transform.position.x - Barrier.transform.position.x) < 10f && owner.Flag(2))
            {
                GameManager.BattleMgr.Bounds.OnDisable();
                GameManager.BattleMgr.Bounds.gameObject.SetActive(false);
                Bound2.gameObject.SetActive(true);

                GameManager.BattleMgr.Bounds = Bound2;
            }

            if (owner.Flag(0))
            {
                SkipButton.gameObject.SetActive(false);

                GuideArrow.Activate(GameManager.BattleMgr.Player.Visual);
                Barrier.StopSmoothly(0.5f);

                // The reach callback clears the arrow and sets flag 1, which the check at the end
                // of this method turns into the transition.
                MoveTarget3.Activate(GameManager.BattleMgr.Player, () =>
                    {
                        GuideArrow.DeActivate();
                        owner.Flag(1);
                    });

                var player = GameManager.BattleMgr.Player;
                player.Data.SkillMgr.RefreshSkills();
                player.Data.NoTakeDamage = false;

            }

            if (owner.CurBool[1])
                return "SBossBattle";
            return "SGuide";
        }
        
        /// <summary>
        /// Shows two intro texts in turn while the player cannot take damage. A player who has not
        /// finished the battle tutorial goes straight to SMoveTutorial. Otherwise the player is
        /// asked, and the answer picks SMoveTutorial or STraining.
        /// </summary>
        public string SIntro(StateProcess owner)
        {
            if(owner.Flag(0))
            {
                CommonUIManager.Instance.ShowInfo("tutorial_intro1", 0f, false);

                GameManager.BattleMgr.Player.Data.NoTakeDamage = true;
                Barrier.Reset();
                UnityEngine.Analytics.Analytics.CustomEvent("tutorial.start");
            }

            if(owner.CurBool[0] && CommonUIManager.Instance.InfoFinished() && owner.Flag(1))
            {
                CommonUIManager.Instance.ShowInfo("tutorial_intro2", 0f, false);
            }

            if(owner.CurBool[1] && CommonUIManager.Instance.InfoFinished() && owner.Flag(2))
            {
                // The return happens after Flag(2), so the Ask below is skipped and the lesson
                // starts without a question.
                if (!GameManager.Instance.PlayerData.TutorialBattleFinished)
                    return "SMoveTutorial";

                CommonUIManager.Instance.Ask("tutorial_ask", () =>
                {
                    owner.Flag(3);
                }, () =>
                {
                    owner.Flag(4);
                }, false);
            }

            if(owner.CurBool[3])
            {
                return "SMoveTutorial";
            }

            if(owner.CurBool[4])
            {
                return "STraining";
            }
            return "SIntro";
        }

        protected UnitController _summoned2;
        /// <summary>
        /// Free practice: it spawns one invulnerable, idle enemy at the team 2 slot and never
        /// returns another state name itself.
        /// </summary>
        public string STraining(StateProcess owner)
        {
            if(owner.Flag(0))
            {
                _summoned1 = GameManager.BattleMgr.AddUnitToPos("unit_e1_zombie_tutorial|none", 0, GameDef.Party2Tag, GameManager.BattleMgr.Team2Slots.transform.position);
                GameTool.ReleaseEffectAt("eft_appear_red|none", _summoned1.Visual.CenterSlot.position);
                _summoned1.SetMode(UnitController.EMode.None);
                _summoned1.LookAtPos(GameManager.BattleMgr.Player.transform.position);
                _summoned1.Data.NoTakeDamage = true;
            }
            return "STraining";
        }
        
        /// <summary>
        /// Shows the move picture after 0.5 s, then chains two tap targets. Reaching the second
        /// target opens Confirm, whose callback sets flag 3 and leads to SAutoActionTutorial.
        /// </summary>
        public string SMoveTutorial(StateProcess owner)
        {
            if(owner.CurStateElapsedTime > 0.5f && owner.Flag(0))
            {
                Pics.Activate("tutorial_move", "TutorialPics/move", () =>
                {
                    owner.Flag(1);
                });
            }

            if(owner.CurBool[1] && owner.Flag(2))
            {
                Guesture.ActivateTap(MoveTarget.transform.position);

                // The nested callbacks enforce the order: the gesture moves to MoveTarget2 only
                // after the first target is reached, and Confirm opens only after the second.
                MoveTarget.Activate(GameManager.BattleMgr.Player, () =>
                    {
                        Guesture.ActivateTap(MoveTarget2.transform.position);

                        MoveTarget2.Activate(GameManager.BattleMgr.Player, () =>
                        {
                            Guesture.Deactivate();
                            Confirm.Activate(() => { owner.Flag(3); });
                        });
                    });
            }

            if(owner.CurBool[3])
            {
                Guesture.Deactivate();
                return "SAutoActionTutorial";
            }
            return "SMoveTutorial";
        }

        /// <summary>
        /// Attack lesson against the enemy from SSummonEnemy. It starts with the picture, a tap
        /// gesture on the enemy and the skip button. When the first skill's gauge is 0 after the
        /// picture closes, a cooldown picture follows, then Confirm, then SSlashTutorial.
        /// </summary>
        public string SAttackTutorial(StateProcess owner)
        {
            if(owner.CurStateElapsedTime > 0.5f && owner.Flag(0))
            {
                Pics.Activate("tutorial_attack", "TutorialPics/attack", () =>
                {
                    owner.Flag(1);
                });

                Guesture.Activate(ETutorialAction.EnemyTap, _summoned1);

                SkipButton.gameObject.SetActive(true);
            }

            var player = GameManager.BattleMgr.Player;
            // Flags run in the order 0, 1, 2, 5, 3, 4: flag 5 comes from the second picture's
            // close callback and gates the Confirm step.
            if(owner.CurBool[1] && player.Data.SkillMgr.SkillList[0].CurGauge == 0 && owner.Flag(2))
            {
                UnityEngine.Analytics.Analytics.CustomEvent("tutorial.attack_finished");
                Pics.Activate("tutorial_cd", "TutorialPics/reboot", () =>
                {
                    owner.Flag(5);
                });
            }

            if(owner.CurBool[5] && owner.Flag(3))
            {
                Guesture.Deactivate();
                Confirm.Activate(() => { owner.Flag(4); });
            }

            if (owner.CurBool[4])
                return "SSlashTutorial";
            return "SAttackTutorial";
        }

        /// <summary>
        /// Slash lesson: it shows the picture and a slash gesture on _summoned1. When the second
        /// skill's gauge drops below 3 after the picture closes, the gesture is removed and Confirm
        /// leads to SKillEnemy1.
        /// </summary>
        public string SSlashTutorial(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > 0.5f && owner.Flag(0))
            {
                BattleUIManager.Instance.UISkillBar.SetTutorial(2);
                Pics.Activate("tutorial_slash", "TutorialPics/slash", () =>
                {
                    owner.Flag(1);
                });
                Guesture.Activate(ETutorialAction.Slash, _summoned1);
            }

            var player = GameManager.BattleMgr.Player;
            if (player.Data.SkillMgr.SkillList[1].CurGauge < 3 && owner.CurBool[1] && owner.Flag(2))
            {
                Guesture.Deactivate();
                BattleUIManager.Instance.UISkillBar.SetTutorial(3);
                UnityEngine.Analytics.Analytics.CustomEvent("tutorial.slash_finished");
                Confirm.Activate(() => { owner.Flag(3); });
            }

            if (owner.CurBool[3])
                return "SKillEnemy1";
            return "SSlashTutorial";
        }
        
        /// <summary>
        /// Makes the first enemy vulnerable and active after the info text. Once it dies, it shows
        /// a continue text, then spawns a second idle, invulnerable enemy 22 units away on the side
        /// facing the bound centre.
        /// </summary>
        public string SKillEnemy1(StateProcess owner)
        {
            if(owner.CurStateElapsedTime > 0.5f && owner.Flag(0))
            {
                CommonUIManager.Instance.ShowInfo("tutorial_killenemy", 0f, false);
                var player = GameManager.BattleMgr.Player;
                player.Data.SkillMgr.RefreshSkills();
            }

            if (owner.CurBool[0] && CommonUIManager.Instance.InfoFinished() && owner.Flag(1))
            {
                // Until this point _summoned1 was idle and invulnerable from SSummonEnemy; the
                // fight begins only after the player dismisses the text.
                _summoned1.Data.NoTakeDamage = false;
                _summoned1.SetMode(UnitController.EMode.Auto);
            }

            if (owner.CurBool[1] && _summoned1.IsDead && owner.Flag(2))
            {
                UnityEngine.Analytics.Analytics.CustomEvent("tutorial.kill1_finished");
                CommonUIManager.Instance.ShowInfo("tutorial_continue", 0f, false);
            }

            if(owner.CurBool[2] && CommonUIManager.Instance.InfoFinished() && owner.Flag(3))
            {
                var player = GameManager.BattleMgr.Player;
                Vector3 diff = player.transform.position - GameManager.BattleMgr.Bounds.WorldBound.center;
                if (diff.x > 0f)
                    _goalPos = player.transform.position - Vector3.right * 22f;
                else
                    _goalPos = player.transform.position + Vector3.right * 22f;
                _goalPos.y = 0f;

                _summoned2 = GameManager.BattleMgr.AddUnitToPos("unit_e1_zombie_tutorial|none", 0, GameDef.Party2Tag, _goalPos);
                GameTool.ReleaseEffectAt("eft_appear_red|none", _summoned2.Visual.CenterSlot.position);
                _summoned2.SetMode(UnitController.EMode.None);
                _summoned2.LookAtPos(GameManager.BattleMgr.Player.transform.position);
                _summoned2.Data.NoTakeDamage = true;

                // Stored so that the transition below waits a little after the spawn.
                _infoClickedTime = owner.CurStateElapsedTime;
            }

            // Example: spawned at 6.0 s elapsed, so the move to STapGroundTutorial happens on the
            // first frame after 6.2 s.
            if (owner.CurBool[3] && owner.CurStateElapsedTime - _infoClickedTime > 0.2f)
                return "STapGroundTutorial";
            return "SKillEnemy1";
        }

        /// <summary>
        /// Ground-tap lesson. It shows a picture and a swipe gesture toward _summoned2, the second
        /// enemy from SKillEnemy1. When the third skill's gauge drops below 2, Confirm leads to
        /// SHoldTutorial.
        /// </summary>
        public string STapGroundTutorial(StateProcess owner)
        {
            var player = GameManager.BattleMgr.Player;

            if (owner.CurStateElapsedTime > 0.5f && owner.Flag(0))
            {
                BattleUIManager.Instance.UISkillBar.SetTutorial(4);
                Pics.Activate("tutorial_tap_ground", "TutorialPics/tap_ground", () =>
                {
                    owner.Flag(1);
                });

				// Swipes right when the enemy's x is greater than the player's, e.g. enemy 12,
				// player 5; otherwise it swipes left.
				if ( _summoned2.transform.position.x - player.transform.position.x > 0f ) 
				{
					Guesture.ActivateSwipeRight ( player );
				}
				else
					Guesture.ActivateSwipeLeft ( player );
			}

            if (player.Data.SkillMgr.SkillList[2].CurGauge < 2 && owner.CurBool[1] && owner.Flag(2))
            {
                Guesture.Deactivate();
                BattleUIManager.Instance.UISkillBar.SetTutorial(5);
                Confirm.Activate(() => { owner.Flag(3); });
                UnityEngine.Analytics.Analytics.CustomEvent("tutorial.ground_tap_finished");
            }

            // The transition also needs Flag(4) to pass after Confirm set flag 3.
            if (owner.CurBool[3] && owner.Flag(4))
                return "SHoldTutorial";
            return "STapGroundTutorial";
        }

        /// <summary>
        /// Hold lesson. Same staging as the ground-tap lesson, finishing when the fourth skill's
        /// gauge drops below 1, and leading to SKillEnemy2.
        /// </summary>
        public string SHoldTutorial(StateProcess owner)
        {
            var player = GameManager.BattleMgr.Player;

            if (owner.CurStateElapsedTime > 0.5f && owner.Flag(0))
            {
                BattleUIManager.Instance.UISkillBar.SetTutorial(6);
                Pics.Activate("tutorial_press", "TutorialPics/press_ground", () =>
                {
                    owner.Flag(1);
                });

				// The hold gesture sits halfway between the player and _summoned2; e.g. x = 0 and
				// x = 22 give a hold at x = 11.
				Guesture.ActivateHold((player.transform.position + _summoned2.transform.position)/2f);
            }

            if (player.Data.SkillMgr.SkillList[3].CurGauge < 1 && owner.CurBool[1] && owner.Flag(2))
            {
                Guesture.Deactivate();
                BattleUIManager.Instance.UISkillBar.SetTutorial(7);
                Confirm.Activate(() => { owner.Flag(3); });
                UnityEngine.Analytics.Analytics.CustomEvent("tutorial.hold_finished");
            }

            if (owner.CurBool[3] && owner.Flag(4))
                return "SKillEnemy2";
            return "SHoldTutorial";
        }

        /// <summary>
        /// Final practice fight: it refreshes skills, activates _summoned2 and spawns a fresh
        /// automatic enemy 15 units away. When both are dead it waits about a second, then shows
        /// the boss info and enters SGuide.
        /// </summary>
        public string SKillEnemy2(StateProcess owner)
        {
            if (owner.CurStateElapsedTime > 0.5f && owner.Flag(0))
            {
                var player = GameManager.BattleMgr.Player;
                player.Data.SkillMgr.RefreshSkills();
            }

            if (owner.CurBool[0] && owner.Flag(1))
            {
                _summoned2.Data.NoTakeDamage = false;
                _summoned2.SetMode(UnitController.EMode.Auto);

                var player = GameManager.BattleMgr.Player;
                Vector3 diff = player.transform.position - GameManager.BattleMgr.Bounds.WorldBound.center;
                if (diff.x > 0f)
                    _goalPos = player.transform.position - Vector3.right * 15f;
                else
                    _goalPos = player.transform.position + Vector3.right * 15f;
                _goalPos.y = 0f;
                
                // Overwrites _summoned1; the enemy killed in SKillEnemy1 is no longer referenced
                // here.
                _summoned1 = GameManager.BattleMgr.AddUnitToPos("unit_e1_zombie_tutorial|none", 0, GameDef.Party2Tag, _goalPos);
                GameTool.ReleaseEffectAt("eft_appear_red|none", _summoned1.Visual.CenterSlot.position);
                _summoned1.SetMode(UnitController.EMode.Auto);
                _summoned1.LookAtPos(GameManager.BattleMgr.Player.transform.position);
                _summoned1.Data.NoTakeDamage = false;
            }

            if(owner.CurBool[0] && _summoned1.IsDead && _summoned2.IsDead && owner.Flag(2))
            {
                UnityEngine.Analytics.Analytics.CustomEvent("tutorial.kill2_finished");
            }

            // Unlike the other exits, this one has no flag of its own; it relies on flag 2 and the
            // time since owner.LastFlagTime.
            if(owner.CurBool[2] && owner.CurStateElapsedTime - owner.LastFlagTime > 1f)
            {
                CommonUIManager.Instance.ShowInfo("tutorial_boss", 0f, false);

                return "SGuide";
            }
            return "SKillEnemy2";
        }
        
        /// <summary>
        /// Spawns the attack-lesson enemy 15 units from the player on the side facing the bound
        /// centre. The enemy is idle, invulnerable and set to explode. After 1 s the state sets the
        /// skill bar step and moves to SAttackTutorial.
        /// </summary>
        public string SSummonEnemy(StateProcess owner)
        {
            if(owner.Flag(0))
            {
                var player = GameManager.BattleMgr.Player;
                Vector3 diff = player.transform.position - GameManager.BattleMgr.Bounds.WorldBound.center;
                if (diff.x > 0f)
                    _goalPos = player.transform.position - Vector3.right * 15f;
                else
                    _goalPos = player.transform.position + Vector3.right * 15f;
                _goalPos.y = 0f;

                _summoned1 = GameManager.BattleMgr.AddUnitToPos("unit_e1_zombie_tutorial|none", 0, GameDef.Party2Tag, _goalPos);
                GameTool.ReleaseEffectAt("eft_appear_red|none", _summoned1.Visual.CenterSlot.position);
                _summoned1.SetMode(UnitController.EMode.None);
                _summoned1.LookAtPos(GameManager.BattleMgr.Player.transform.position);
                _summoned1.Data.NoTakeDamage = true;
                _summoned1.Data.MustExplode = true;
                // Sets the fixed HP entry to 0 rather than subtracting from it as
                // SAutoActionTutorial does, then sets CurHp to the resulting MaxHP.
                _summoned1.Data.FixData.FixData.Hp = 0;
                _summoned1.Data.CurHp = _summoned1.Data.MaxHP;
            }

            if (owner.CurBool[0] && owner.CurStateElapsedTime > 1f)
            {
                BattleUIManager.Instance.UISkillBar.SetTutorial(1);
                return "SAttackTutorial";
            }
            return "SSummonEnemy";
        }

        /// <summary>
        /// Showing Confirm makes CanUseControl false until the dialog is hidden again.
        /// </summary>
        public void OnSkillTriggered()
        {
            Confirm.gameObject.SetActive(true);
        }

        /// <summary>
        /// Skip handler. Any still-active summoned enemy is hidden along with its visual and UI,
        /// and removed from the enemy party. Tutorial overlays are cleared, skill icons re-enabled,
        /// and the machine jumps to SGuide.
        /// </summary>
        public void OnSkip()
        {
            // The null and activeSelf checks cover lessons that never spawned a unit and units
            // already hidden.
            if (_summoned1 != null && _summoned1.gameObject.activeSelf)
            {
                _summoned1.gameObject.SetActive(false);
                _summoned1.Visual.gameObject.SetActive(false);
                _summoned1.Visual.HideUI();
                // Removal from mParty2 keeps the hidden enemies out of the party list.
                GameManager.BattleMgr.mParty2.Remove(_summoned1);
            }
            if (_summoned2 != null && _summoned2.gameObject.activeSelf)
            {
                _summoned2.gameObject.SetActive(false);
                _summoned2.Visual.gameObject.SetActive(false);
                _summoned2.Visual.HideUI();
                GameManager.BattleMgr.mParty2.Remove(_summoned2);
            }

            Guesture.gameObject.SetActive(false);
            BattleUIManager.Instance.UISkillBar.SetSkillIconAvailable();
            BattleUIManager.Instance.DashLine.Deactivate();
            BattleUIManager.Instance.UITarget.Deactivate();
            Pics.Deactivate();

            // SGuide's first frame then hides the skip button, re-enables player damage and starts
            // the guided walk, just as after the normal lessons.
            _stateProcess.Reset("SGuide");
        }
    }
}
