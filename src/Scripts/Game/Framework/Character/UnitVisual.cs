/*
 * Drives the visible side of a battle unit: it follows a UnitController, feeds animator speed,
 * attaches weapons, a wing effect, an hp bar, an attack-arc indicator and an emote, and resolves
 * melee hits on enemies in an arc or rectangle. Init must run first, because it fills the
 * colliders, renderers, shadow and weapon components, and it registers the material-effect state
 * functions that other methods depend on. The flash, shine and ice effects swap the shader on each
 * collected skinned renderer and reset mStateProcess to a named state. Update ticks that process
 * every frame, and each state function writes shader properties from its elapsed time and returns
 * the name of the next state. LateUpdate then sets animator speed, or zero while paused, and
 * copies the controller's position and rotation while syncing is on.
 */
namespace Game
{
    using UnityEngine.SceneManagement;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Unity component on a unit's model, paired with a UnitController whose transform it copies
    /// and whose Data supplies emote chances, animation speed and skill damage.
    /// </summary>
    public class UnitVisual : MonoBehaviour
    {
        /// <summary>
        /// May be null; Update, LateUpdate, AnimSpeed and AlwaysShowHpBar branch on that, but the
        /// hit checks, emotes, UseAgi and the SyncToController setter dereference it directly.
        /// </summary>
        public UnitController Controller;
        // weapon and weapon slot, for weapon guard
        public GameObject WeaponLeft;
        public GameObject WeaponRight;
        /// <summary>
        /// ApplySoul sets this to the last weapon it clones, so the right weapon wins when the soul
        /// has both.
        /// </summary>
        public GameObject WeaponSlot; // only for swap
        /// <summary>
        /// CenterSlot positions the wing trigger effect and CenterScreenPos; HeadSlot parents the
        /// emote; WingSlot parents the wing effect and must be set for LoadWing to be called from
        /// Init.
        /// </summary>
        public Transform CenterSlot;
        public Transform HeadSlot;
        public Transform WingSlot;

        public Animator Animator;
        public SkinnedMeshRenderer Renderer;
        /// <summary>
        /// When true, Init calls ApplySoul with the soul id before reading the weapon components.
        /// </summary>
        public bool IsHuman;
        public bool ComboFinished;
        public string MyTag;
        public PopupEmote Emote;
        /// <summary>
        /// LoadWing compares the game object's name with these; a match selects the angel wing
        /// effect and any other name selects the enemy wing effect.
        /// </summary>
        public string[] PNAMES = new string[] { "P1", "P2", "P3", "P4", "P5", "P6" };
        public float DeadPosFix;
        public float HomePosFix;
        // all the magic effect is cached here
        protected UIHpbar mUIHp;
        protected UIArcArea mArcArea;
        /// <summary>
        /// Created once by LoadWing and stays null when WingSlot is null, which makes CanDoWing and
        /// TriggerWing report false.
        /// </summary>
        protected PP.PhantomParticle _swingEffect;
        protected FS_ShadowSimple _shadow;
        // renderer
        protected SkinnedMeshRenderer[] mRenderers;
        // shader
        protected Shader mNormalShader;
        protected Shader mShineShader;
        protected Shader mOutlineShader;
        protected Shader mIceShader;
        /// <summary>
        /// Loaded in Init and bound by SetIceShader to the ice material's texture slots.
        /// </summary>
        protected Texture _noiseTex1;
        protected Texture _noiseTex2;
        // Props
        // RVO stuff, how big is the group of the entity
        public float RVORadius = 2f;
        // Determines how large an impact the RVO has on the agents
        [UnityEngine.Range(0.0f, 1.0f)]
        public float RVOPriority = 0.5f;
        // attack range
        public float AtkRadius = 12f;
        /// <summary>
        /// Used with AtkRadius by CheckDoAttackHurt and the arc indicator; ApplySoul overwrites
        /// both from the soul prefab.
        /// </summary>
        public float AtkAngle = 30f;
        // movement
        public float MoveSpeed = 35f;
        public float RotationSpeed = 40f;
        // damage to that enemy will cause him to back some meter
        public float ImpactBackFactor = 1f;
        public bool IsPhantom = false;
        /// <summary>
        /// _collider is this object's own BoxCollider and _bigCollider the one on the direct child
        /// "BiggerCollider"; both are found only in Init, so HideCollider before Init hits null
        /// fields.
        /// </summary>
        protected BoxCollider _collider;
        protected BoxCollider _bigCollider;
        protected bool mSyncToController = true;
        /// <summary>
        /// Holds the current material-effect state; every name passed to Reset here must have been
        /// registered in RegisterStateFunctions.
        /// </summary>
        public StateProcess mStateProcess = new StateProcess(false);
        /// <summary>
        /// Read in Init after ApplySoul, so they point at the cloned soul weapons; null when the
        /// weapon object carries no WeaponBase, which the weapon methods below check.
        /// </summary>
        private WeaponBase _pwLeft;
        private WeaponBase _pwRight;
        // Bright
        protected Color _brightColor = Color.white;
        /// <summary>
        /// Length of each tap half, so a full tap (STapIn then STapOut) lasts about twice this, 0.2
        /// s at the default.
        /// </summary>
        protected float _tapDuration = 0.1f;
        /// <summary>
        /// Final _IceAlpha that SIceIn ramps up to.
        /// </summary>
        private float _freezePower = 0.7f;
        /// <summary>
        /// SBrightIn ramps _SHINE_BRIGHT from 0 to 1 over _brightInTime; SBrightOut ramps it back
        /// to 0 over _brightOutTime.
        /// </summary>
        protected float _brightInTime = 0.3f;
        protected float _brightOutTime = 0.3f;
        /// <summary>
        /// mShineLoopTime is the total run of SShineLoop and mShineLoopT the length of one sweep; 1
        /// and 0.2 give five sweeps.
        /// </summary>
        protected float mShineLoopTime = 1f;
        protected float mShineLoopT = 0.2f;

        /// <summary>
        /// PlayProvokeSound appends "|" and the unit's PrefId; an empty value plays nothing.
        /// </summary>
        public string ProvokeSound = string.Empty;
        public bool Inited = false;
        // FACE KEY
        static string[] PROVOKE_KEY = new string[] { "Cool", "Duh", "Teeth" };
        static string[] HURT_KEY = new string[] { "Cry", "Dead", "Gasp", "Hermph" };
        static string[] Angry_KEY = new string[] { "Angry", "Evil", "Rage" };

        /// <summary>
        /// True only when a controller exists and MyTag equals GameDef.Party1Tag.
        /// </summary>
        public bool AlwaysShowHpBar
        {
            get
            {
                if (Controller == null)
                {
                    return false;
                }
                return MyTag == GameDef.Party1Tag;
            }
        }

        /// <summary>
        /// _shadow is fetched in Init, so both shadow toggles require Init to have run.
        /// </summary>
        public void DisableShadow()
        {
            _shadow.enabled = false;
        }

        public void EnableShadow()
        {
            _shadow.enabled = true;
        }

        /// <summary>
        /// Same test TriggerWing uses to decide whether it can act.
        /// </summary>
        public bool CanDoWing
        {
            get
            {
                return WingSlot != null && _swingEffect != null;
            }
        }

        /// <summary>
        /// Stops the wing effect, releases the trigger effect at CenterSlot, slows battle time and
        /// flashes white; returns false with no side effect when the slot or effect is missing.
        /// </summary>
        public bool TriggerWing()
        {
            if (WingSlot == null || _swingEffect == null)
            {
                return false;
            }
            _swingEffect.Stop();
            GameTool.ReleaseEffectAt("eft_angel_swing_trigger|Battle", CenterSlot.transform.position);
            GameManager.BattleMgr.TimeSlow(0.5f, 0.04f);
            // DoBright ignores this flash while the unit is iced or in SShineLoop.
            DoBright(Color.white, 1f, 0.2f, 0.2f);
            return true;
        }

        public Vector3 CenterScreenPos
        {
            get
            {
                // Projects CenterSlot through the battle camera, so it needs GameManager.BattleMgr
                // and its camera to exist.
                return GameManager.BattleMgr.CameraController.MyCamera.WorldToScreenPoint(this.CenterSlot.position);
            }
        }

        public UIHpbar Hpbar
        {
            get
            {
                return this.mUIHp;
            }
        }

        public AnimatorStateInfo CurStateInfo
        {
            get
            {
                return Animator.GetCurrentAnimatorStateInfo(0);
            }
        }

        public AnimatorTransitionInfo CurTransitionInfo
        {
            get
            {
                return this.Animator.GetAnimatorTransitionInfo(0);
            }
        }

        /// <summary>
        /// First renderer collected under Animator in Init; empty or uninitialized arrays make this
        /// fail.
        /// </summary>
        public SkinnedMeshRenderer BodyRenderer
        {
            get
            {
                return mRenderers[0];
            }
        }

        /// <summary>
        /// IsPhantom is checked only on the first read; the chosen shader is cached, so changing
        /// IsPhantom later does not change it.
        /// </summary>
        public Shader NormalShader
        {
            get
            {
                if (mNormalShader == null)
                {
                    if (IsPhantom)
                    {
                        mNormalShader = Shader.Find("Torvadex/TexBlend");
                    }
                    else
                    {

                        mNormalShader = Shader.Find("ro/UnlitShadowCast");
                    }
                }
                return mNormalShader;
            }
        }

        public Shader ShineShader
        {
            get
            {
                if (mShineShader == null)
                {
                    mShineShader = Shader.Find("Torvadex/ShineObject_Shadow");
                }
                return mShineShader;
            }
        }

        public Shader IceShader
        {
            get
            {
                if (mIceShader == null)
                {
                    mIceShader = Shader.Find("Torvadex/Ice");
                }
                return mIceShader;
            }
        }

        public void HideCollider()
        {
            this._collider.enabled = false;
            this._bigCollider.enabled = false;
        }

        /// <summary>
        /// Each UI piece is checked separately because units without a controller get no hp bar or
        /// arc area, and the emote exists only when UseEmote is on.
        /// </summary>
        public void HideUI()
        {
            if (this.mUIHp != null)
            {
                this.mUIHp.gameObject.SetActive(false);
            }
            if (this.Emote != null)
            {
                this.Emote.gameObject.SetActive(false);
            }
            if (this.mArcArea != null)
            {
                this.mArcArea.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides UI and deactivates the object without destroying it, so OnDestroy and its material
        /// cleanup do not run from this call.
        /// </summary>
        public void Destroy()
        {
            HideUI();
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Loads "UnitSouls/" plus the name from Resources, copies attack and movement tuning from
        /// that prefab's UnitVisual, clones its weapons onto matching bones and takes its animator
        /// controller; a null or empty name changes nothing.
        /// </summary>
        public void ApplySoul(string soulPref)
        {
            if (string.IsNullOrEmpty(soulPref))
            {
                return;
            }
            GameObject orign = UnityEngine.Resources.Load("UnitSouls/" + soulPref) as GameObject;
            UnitVisual uv = orign.GetComponent<UnitVisual>();
            this.AtkRadius = uv.AtkRadius;
            this.AtkAngle = uv.AtkAngle;
            this.MoveSpeed = uv.MoveSpeed;
            this.RotationSpeed = uv.RotationSpeed;
            if (uv.WeaponLeft != null)
            {
                var go = GameObject.Instantiate(uv.WeaponLeft.gameObject);
                // The bone is found by searching this hierarchy for the source weapon's parent
                // name, so bone names must match between the soul prefab and this model.
                go.transform.parent = this.transform.FindDeepChild(uv.WeaponLeft.transform.parent.name);
                go.transform.localPosition = uv.WeaponLeft.transform.localPosition;
                go.transform.localRotation = uv.WeaponLeft.transform.localRotation;

                //处理创建后的武器是否会超大或者比例改变
                Vector3 scale = uv.WeaponLeft.transform.localScale;
                // Each axis is divided by the Animator's local scale; with a source scale of
                // (1,1,1) and an Animator scale of (2,2,2) the clone gets (0.5,0.5,0.5).
                scale.x /= this.Animator.transform.localScale.x;
                scale.y /= this.Animator.transform.localScale.y;
                scale.z /= this.Animator.transform.localScale.z;
                go.transform.localScale = scale;

                var weapon = go.GetComponent<WeaponBase>();
                if (weapon != null)
                {
                    weapon.Initialize();
                }
                this.WeaponLeft = go;
                this.WeaponSlot = this.WeaponLeft;
            }
            else
            {
                // Without a soul weapon the hand joint stands in, so Init's
                // GetComponent<WeaponBase> looks at that joint instead.
                this.WeaponLeft = this.transform.FindDeepChild("Hand_Left_jnt").gameObject;
            }

            if (uv.WeaponRight != null)
            {
                var go = GameObject.Instantiate(uv.WeaponRight.gameObject);
                go.transform.parent = this.transform.FindDeepChild(uv.WeaponRight.transform.parent.name);
                go.transform.localPosition = uv.WeaponRight.transform.localPosition;
                go.transform.localRotation = uv.WeaponRight.transform.localRotation;

                //处理创建后的武器是否会超大或者比例改变
                Vector3 scale = uv.WeaponRight.transform.localScale;
                scale.x /= this.Animator.transform.localScale.x;
                scale.y /= this.Animator.transform.localScale.y;
                scale.z /= this.Animator.transform.localScale.z;
                go.transform.localScale = scale;

                var weapon = go.GetComponent<WeaponBase>();
                if (weapon != null)
                {
                    weapon.Initialize();
                }
                this.WeaponRight = go;
                this.WeaponSlot = this.WeaponRight;
            }
            else
            {
                this.WeaponRight = this.transform.FindDeepChild("Hand_Right_jnt").gameObject;
            }
            // Replaces the current animator controller with the soul's, after weapons are placed.
            this.Animator.runtimeAnimatorController = uv.Animator.runtimeAnimatorController;
        }

        /// <summary>
        /// Builds the wing effect once, choosing the variant by object name, parents it at
        /// WingSlot's origin and leaves it inactive; afterwards it resets the effect when force is
        /// set or data.Reborn is above zero. WingSlot must be non-null.
        /// </summary>
        public void LoadWing(UnitData data, bool force = false)
        {
            if (_swingEffect == null)
            {
                bool enemyVis = true;
                for (int idx = 0; idx < PNAMES.Length; idx++)
                {
                    if (PNAMES[idx] == this.gameObject.name)
                    {
                        enemyVis = false;
                        break;
                    }
                }
                if (enemyVis)
                {
                    _swingEffect = (GameObject.Instantiate(UnityEngine.Resources.Load("Effects/eft_enemy_swing") as GameObject)).GetComponent<PP.PhantomParticle>();
                }
                else
                {
                    _swingEffect = (GameObject.Instantiate(UnityEngine.Resources.Load("Effects/eft_angel_swing") as GameObject)).GetComponent<PP.PhantomParticle>();
                }
                var currScene = SceneManager.GetActiveScene();
                // In the "Home" scene, or in "Space" after a won battle, the slot is turned 90
                // degrees about Z and moved to its parent's origin before the effect is attached.
                if (currScene.name == "Home" ||
                    (SceneManager.GetActiveScene().name == "Space" && GameManager.Instance.LastBattleResult == GameManager.EBattleResult.Win))
                {
                    this.WingSlot.transform.localRotation = Quaternion.Euler(0, 0, 90f);
                    this.WingSlot.transform.localPosition = Vector3.zero;
                }
                this._swingEffect.transform.SetParent(this.WingSlot.transform);
                this._swingEffect.transform.localPosition = Vector3.zero;
                this._swingEffect.transform.localRotation = UnityEngine.Quaternion.identity;
                this._swingEffect.gameObject.SetActive(false);
            }
            if (force)
            {
                this._swingEffect.Reset();
            }
            else
            {
                if (data.Reborn > 0)
                {
                    this._swingEffect.Reset();
                }
            }
        }

        /// <summary>
        /// Flattening the goal's height keeps the turn around the vertical axis; a goal of (5,10,0)
        /// for a unit at y = 0 is treated as (5,0,0).
        /// </summary>
        public void LookAtPos(Vector3 goal)
        {
            goal.y = this.transform.position.y;
            this.transform.LookAt(goal);
        }

        /// <summary>
        /// Order matters: colliders, controller link and pooled UI first, then wing, soul and
        /// weapon components, then renderers, shadow and state functions, so the later steps see
        /// the soul's weapons and the effect states exist before any effect runs.
        /// </summary>
        public void Init(UnitController controller, UnitData data, string soulId)
        {
            this._collider = gameObject.GetComponent<BoxCollider>();
            // Transform.Find with a plain name searches only direct children, so "BiggerCollider"
            // must sit directly under this object.
            var bigColliderObj = this.transform.Find("BiggerCollider");
            this._bigCollider = bigColliderObj.gameObject.GetComponent<BoxCollider>();
            this._collider.enabled = true;
            this._bigCollider.enabled = true;
            // Only logs; Init continues with the radii as they are (defaults 2 and 12).
            if (this.RVORadius >= this.AtkRadius)
            {
                Debug.LogError("RVO RADOIS SHOULD NOT GREATER THAN ATTACK RADIUS:" + this.gameObject.name);
            }
            if (controller != null)
            {
                controller.RVO.radius = this.RVORadius;
                controller.RVO.agentTimeHorizon = 0.2f;
                controller.RVO.obstacleTimeHorizon = 0.3f;
                controller.RVO.priority = this.RVOPriority;
                controller.RVO.center = 0;
                controller.RVO.height = 99;
                this.Controller = controller;
                // The controller's tag is copied so this object and MyTag carry the same side as
                // the controller.
                gameObject.tag = controller.tag;
                this.MyTag = controller.tag;
                // The property setter also snaps this transform to the controller's position and
                // rotation right away.
                this.SyncToController = true;
                // 创建血条与攻击范围指示物体
                GameObject go = BattleUIManager.Instance.HpBarCache.GetObject("Hpbar|none", false);
                go.SetActive(true);
                this.mUIHp = go.GetComponent<UIHpbar>();
                this.mUIHp.Initialize(this);
                GameObject ag = BattleUIManager.Instance.UIArcCache.GetObject("ArcRange|none", false);
                this.mArcArea = ag.GetComponent<UIArcArea>();
                this.mArcArea.Hide();
            }
            if (data != null && WingSlot != null)
            {
                // load effect
                LoadWing(data);
            }
            // ApplySoul runs before the WeaponBase lookups below so those read the cloned weapons
            // or hand joints.
            if (IsHuman)
            {
                this.ApplySoul(soulId);
            }
            if (this.WeaponLeft != null)
            {
                _pwLeft = this.WeaponLeft.GetComponent<WeaponBase>();
            }
            if (this.WeaponRight != null)
            {
                _pwRight = this.WeaponRight.GetComponent<WeaponBase>();
            }
            // Weapons start hidden through WeaponBase.ShowWeapon.
            this.ShowWeapon(false);
            // Every material effect and OnDestroy work on this list, so renderers added under
            // Animator later are not affected.
            this.mRenderers = Animator.GetComponentsInChildren<SkinnedMeshRenderer>();
            this._shadow = this.GetComponent<FS_ShadowSimple>();
            this.EnableShadow();
            // parpair state machine
            RegisterStateFunctions();
            _noiseTex1 = UnityEngine.Resources.Load<Texture>("Textures/noise1");
            _noiseTex2 = UnityEngine.Resources.Load<Texture>("Textures/noise2");
            _customAnimSpeed = 1f;
            this.PauseAnimation(false);
            if (this.Controller != null && this.Controller.Data.UseEmote)
            {
                this.InitEmotion();
            }
            this.Inited = true;
        }

        public void InitEmotion()
        {
            // Loads the "Emote" prefab, parents it at HeadSlot's origin and leaves it hidden until
            // an emote is shown.
            UnityEngine.Object origin = UnityEngine.Resources.Load("Emote");
            Emote = (GameObject.Instantiate(origin as GameObject)).GetComponent<PopupEmote>();
            this.Emote.transform.parent = this.HeadSlot.transform;
            this.Emote.transform.localPosition = Vector3.zero;
            this.Emote.gameObject.SetActive(false);
        }

        /// <summary>
        /// 显示表情
        /// </summary>
        /// <param name="key"></param>
        public void ShowEmotion(string key)
        {
            // Unlike the EEmotion overload, this one checks neither UseEmote nor a null Emote, so
            // InitEmotion must already have run.
            this.Emote.ShowEmote(key);
        }

        public void PlayProvokeSound()
        {
            if (!string.IsNullOrEmpty(ProvokeSound))
            {
                SoundManager.Play(ProvokeSound + "|" + this.Controller.Data.PrefId);
            }
        }

        /// <summary>
        /// Returns early when emotes are off or absent, and when interrupt is false while an emote
        /// is showing; otherwise each type rolls its own chance from Data unless force skips the
        /// roll.
        /// </summary>
        public void ShowEmotion(EEmotion type, bool interrupt = true, bool force = false)
        {
            if (!this.Controller.Data.UseEmote || Emote == null)
            {
                return;
            }
            if (!interrupt && this.Emote.gameObject.activeSelf)
            {
                return;
            }
            if (type == EEmotion.Provoke)
            {
                if (force || GameTool.CheckProbability(this.Controller.Data.ProvokeP))
                {
                    string key = PROVOKE_KEY[UnityEngine.Random.Range(0, PROVOKE_KEY.Length)];
                    this.Emote.ShowEmote(key);
                }
            }
            else if (type == EEmotion.Hurt)
            {
                if (force || GameTool.CheckProbability(this.Controller.Data.HurtP))
                {
                    string key = HURT_KEY[UnityEngine.Random.Range(0, HURT_KEY.Length)];
                    this.Emote.ShowEmote(key);
                }
            }
            else if (type == EEmotion.Angry)
            {
                if (force || GameTool.CheckProbability(this.Controller.Data.AngryP))
                {
                    string key = Angry_KEY[UnityEngine.Random.Range(0, Angry_KEY.Length)];
                    this.Emote.ShowEmote(key);
                }
            }
        }

        /// <summary>
        /// Hits each enemy in an arc of the given angle and AtkRadius for the skill's damage times
        /// df, truncated to int, then adds BuffFreeze at the skill's level; 40 times 1.5 gives 60,
        /// and 59.9 would become 59.
        /// </summary>
        public System.Collections.Generic.List<UnitController> CheckDoMagicPunchHurt(string skillName, float df, float angle, string expEffect, EHitDir hdir, float force = 60, float time = 0.2f)
        {
            var units = GameTool.GetEnemiesInArcArea(this.Controller, angle, this.AtkRadius);
            for (int idx = 0; idx < units.Count; idx++)
            {
                UnitController u = units[idx];
                Vector3 impactDir = u.transform.position - this.Controller.transform.position;
                // Looked up again for every target, though the name is the same each time.
                var skillData = Controller.Data.SkillMgr.GetSkillData(skillName);
                float damage = skillData.CalculateDamage(u) * df;
                u.Hurt(this.Controller, (int)damage, impactDir, expEffect, hdir, force, time);
                u.Data.BuffMgr.AddBuff("BuffFreeze", skillData.Level, this.Controller);
            }
            return units;
        }

        /// <summary>
        /// A negative angle selects GetEnemiesInRect with 6 and 20; any other angle uses a fixed 80
        /// degree, radius 12 arc, ignoring the angle's value and AtkRadius. Each hit also receives
        /// BuffFire.
        /// </summary>
        public System.Collections.Generic.List<UnitController> CheckDoFirePunchHurt(string skillName, float df, float angle, string expEffect, EHitDir hdir, float force = 60, float time = 0.2f)
        {
            System.Collections.Generic.List<UnitController> units = null;
            if (angle < 0)
            {
                units = GameTool.GetEnemiesInRect(this.Controller, 6f, 20f);
            }
            else
            {
                units = GameTool.GetEnemiesInArcArea(this.Controller, 80f, 12f);
            }
            for (int idx = 0; idx < units.Count; idx++)
            {
                UnitController u = units[idx];
                Vector3 impactDir = u.transform.position - this.Controller.transform.position;
                var skillData = Controller.Data.SkillMgr.GetSkillData(skillName);
                float damage = skillData.CalculateDamage(u) * df;
                u.Hurt(this.Controller, (int)damage, impactDir, expEffect, hdir, force, time);
                u.Data.BuffMgr.AddBuff("BuffFire", skillData.Level, this.Controller);
            }
            return units;
        }

        /// <summary>
        /// Same area choice and damage as CheckDoFirePunchHurt, without adding a buff.
        /// </summary>
        public System.Collections.Generic.List<UnitController> CheckDoRedFirePunchHurt(string skillName, float df, float angle, string expEffect, EHitDir hdir, float force = 60, float time = 0.2f)
        {
            System.Collections.Generic.List<UnitController> units = null;
            if (angle < 0)
            {
                units = GameTool.GetEnemiesInRect(this.Controller, 6f, 20f);
            }
            else
            {
                units = GameTool.GetEnemiesInArcArea(this.Controller, 80f, 12f);
            }
            for (int idx = 0; idx < units.Count; idx++)
            {
                UnitController u = units[idx];
                Vector3 impactDir = u.transform.position - this.Controller.transform.position;
                var skillData = Controller.Data.SkillMgr.GetSkillData(skillName);
                float damage = skillData.CalculateDamage(u) * df;
                u.Hurt(this.Controller, (int)damage, impactDir, expEffect, hdir, force, time);
            }
            return units;
        }


        /// <summary>
        /// Returns null without a controller; otherwise returns every unit in the
        /// AtkAngle/AtkRadius arc, blocked ones included. Blockers take no damage, Skill28 with
        /// BuffLightningSword may stun for added damage, and the rest take a normal hit.
        /// </summary>
        public System.Collections.Generic.List<UnitController> CheckDoAttackHurt(string skillName, float df, EHitDir hdir, float force = 60, float time = 0.2f)
        {
            if (this.Controller == null)
            {
                return null;
            }
            var units = GameTool.GetEnemiesInArcArea(Controller, AtkAngle, AtkRadius);
            for (int idx = 0; idx < units.Count; idx++)
            {
                UnitController u = units[idx];
                Vector3 impactDir = u.transform.position - Controller.transform.position;
                var blocking = u.CanAutoBlock(this.Controller);
                if (blocking)
                {
                    // A block passes reduced knockback: default force 60 becomes 18 and time 0.2
                    // becomes 0.1.
                    u.Block(Controller, impactDir, hdir, force * 0.3f, time * 0.5f);
                    continue;
                }
                // none block
                float damage = Controller.Data.SkillMgr.GetSkillData(skillName).CalculateDamage(u) * df;
                // 鹰击闪技能允许触发雷击附着的额外伤害
                if (skillName == "Skill28" && Controller.Data.BuffMgr.HasBuff("BuffLightningSword"))
                {
                    var lightningSkillBuff = Controller.Data.BuffMgr.GetBuff("BuffLightningSword");
                    if (GameTool.CheckProbability(lightningSkillBuff.param2))
                    {
                        // 雷击鹰击的加成
                        float edmg = Controller.Data.SkillMgr.GetSkillData(skillName).CalculateDamage(u, lightningSkillBuff.param1);
                        // The extra damage is added to the base before Stun, which then replaces
                        // the normal hurt for this target.
                        damage += edmg;
                        u.Stun(Controller, 0.5f,(int)damage, impactDir, "eft_lightning_explode|Skill31", hdir, force, time);
                        continue;
                    }
                }
                // normal hurt
                SoundManager.Play("audio_hit|Battle");
                u.Hurt(Controller, (int)damage, impactDir, "eft_hit_blood|Battle", hdir, force, time);
            }
            return units;
        }


        /// <summary>
        /// Reading Renderer.material makes a per-renderer material copy, so those copies are
        /// destroyed here; Init never having run leaves mRenderers null and nothing to free.
        /// </summary>
        void OnDestroy()
        {
            if (mRenderers == null)
            {
                return;
            }
            for (int idx = 0; idx < mRenderers.Length; idx++)
            {
                SkinnedMeshRenderer r = mRenderers[idx];
                if (r == null)
                {
                    continue;
                }
                // This resolves to UnityEngine.Object.Destroy, because the class's own Destroy
                // takes no argument.
                Destroy(r.material);
            }
        }

        /// <summary>
        /// On: ice shader plus both noise textures on every renderer. Off: back to the normal
        /// shader, with phantoms given a fixed blue _Color.
        /// </summary>
        private void SetIceShader(bool flag)
        {
            if (flag)
            {
                foreach (SkinnedMeshRenderer render in mRenderers)
                {
                    render.material.shader = IceShader;
                    // set texture
                    render.material.SetTexture("_IceTex", _noiseTex2);
                    render.material.SetTexture("_RaoDong", _noiseTex1);
                }
            }
            else
            {
                foreach (SkinnedMeshRenderer render in mRenderers)
                {
                    render.material.shader = NormalShader;
                    if (IsPhantom)
                    {
                        render.material.SetColor("_Color", new Color(0, 97 / 255f, 1f));
                    }
                }
            }
        }

        /// <summary>
        /// Phantoms never receive the shine shader; turning shine off restores the normal shader
        /// and the phantom blue, the same as turning ice off.
        /// </summary>
        private void SetShineShader(bool flag)
        {
            if (flag)
            {
                // 仅非创魔方
                if (IsPhantom)
                {
                    return;
                }
                foreach (SkinnedMeshRenderer render in mRenderers)
                {
                    render.material.shader = ShineShader;
                }
            }
            else
            {
                foreach (SkinnedMeshRenderer render in mRenderers)
                {
                    render.material.shader = NormalShader;
                    if (IsPhantom)
                    {
                        render.material.SetColor("_Color", new Color(0, 97 / 255f, 1f));
                    }
                }
            }
        }

        /// <summary>
        /// Writes the property to each collected renderer's material instance.
        /// </summary>
        private void SetMaterialFloat(string name, float value)
        {
            for (int idx = 0; idx < mRenderers.Length; idx++)
            {
                SkinnedMeshRenderer render = mRenderers[idx];
                render.material.SetFloat(name, value);
            }
        }

        private void SetMaterialColor(string name, Color color)
        {
            for (int idx = 0; idx < mRenderers.Length; idx++)
            {
                SkinnedMeshRenderer render = mRenderers[idx];
                render.material.SetColor(name, color);
            }
        }

        /// <summary>
        /// Skipped while iced or during SShineLoop; otherwise sets tint and shine values and runs
        /// SBrightIn then SBrightOut, 0.4 s with the defaults. A negative inTime starts at full
        /// brightness in SBrightOut.
        /// </summary>
        public void DoBright(Color color, float power = 1f, float inTime = 0.2f, float outTime = 0.2f)
        {
            if (mRenderers[0].material.shader == IceShader || mStateProcess.CurrentState == "SShineLoop")
            {
                return;
            }
            _brightColor = color;
            _brightInTime = inTime;
            _brightOutTime = outTime;
            SetShineShader(true);
            SetMaterialColor("_TintColor", _brightColor);
            SetMaterialFloat("_SHINE_ANGLE", 90);
            SetMaterialFloat("_SHINE_ALPHA", 1);
            SetMaterialFloat("_SHINE_BRIGHT", 0);
            SetMaterialFloat("_SHINE_POWER", power);
            if (inTime < 0)
            {
                SetMaterialFloat("_SHINE_BRIGHT", 1);
                mStateProcess.Reset("SBrightOut");
            }
            else
            {
                mStateProcess.Reset("SBrightIn");
            }
        }
        /// <summary>
        /// Starts only from SNone or an ongoing tap, so it never cuts into a longer effect;
        /// retriggering restarts the ramp from zero.
        /// </summary>
        public void ShowTapBright(Color color, float power = 1f, float duration = 0.2f)
        {
            if (mRenderers[0].material.shader == IceShader)
            {
                return;
            }
            if (mStateProcess.CurrentState != "SNone"
                && mStateProcess.CurrentState != "STapIn"
                && mStateProcess.CurrentState != "STapOut")
            {
                return;
            }
            _tapDuration = duration;
            SetShineShader(true);
            SetMaterialColor("_TintColor", color);
            SetMaterialFloat("_SHINE_ANGLE", 90);
            SetMaterialFloat("_SHINE_ALPHA", 1);
            SetMaterialFloat("_SHINE_BRIGHT", 0);
            SetMaterialFloat("_SHINE_POWER", power);
            mStateProcess.Reset("STapIn");
        }

        /// <summary>
        /// Ramps brightness over brightInTime, then SShineBrightIn hands over to the reverse sweep
        /// in SShineIn.
        /// </summary>
        public void DoBrightShine(float power = 1f, float brightInTime = 0.3f)
        {
            if (mRenderers[0].material.shader == IceShader)
            {
                return;
            }
            _brightInTime = brightInTime;
            SetShineShader(true);
            SetMaterialColor("_TintColor", Color.white);
            SetMaterialFloat("_SHINE_ANGLE", 90);
            SetMaterialFloat("_SHINE_ALPHA", 1);
            SetMaterialFloat("_SHINE_BRIGHT", 0);
            SetMaterialFloat("_SHINE_POWER", power);
            mStateProcess.Reset("SShineBrightIn");
        }

        /// <summary>
        /// Sets _SHINE_BRIGHT to -1 and runs one forward sweep of _SHINE_FLASH in SShineOut.
        /// </summary>
        public void DoShine(float power = 1f)
        {
            if (mRenderers[0].material.shader == IceShader)
            {
                return;
            }
            SetShineShader(true);
            SetMaterialColor("_TintColor", Color.white);
            SetMaterialFloat("_SHINE_ANGLE", 90);
            SetMaterialFloat("_SHINE_ALPHA", 1);
            SetMaterialFloat("_SHINE_BRIGHT", -1);
            SetMaterialFloat("_SHINE_POWER", power);
            mStateProcess.Reset("SShineOut");
        }

        /// <summary>
        /// Repeats the forward sweep every t seconds until duration has passed.
        /// </summary>
        public void DoShineLoop(float power = 1f, float duration = 1f, float t = 0.2f)
        {
            if (mRenderers[0].material.shader == IceShader)
            {
                return;
            }
            SetShineShader(true);
            SetMaterialColor("_TintColor", Color.white);
            SetMaterialFloat("_SHINE_ANGLE", 90);
            SetMaterialFloat("_SHINE_ALPHA", 1);
            SetMaterialFloat("_SHINE_BRIGHT", -1);
            SetMaterialFloat("_SHINE_POWER", power);
            this.mShineLoopTime = duration;
            this.mShineLoopT = t;
            mStateProcess.Reset("SShineLoop");
        }

        /// <summary>
        /// Acts only while the shine shader is on, so it leaves an ice shader untouched.
        /// </summary>
        public void StopShine()
        {
            if (mRenderers[0].material.shader != ShineShader)
            {
                return;
            }
            SetShineShader(false);
            mStateProcess.Reset("SNone");
        }


        /// <summary>
        /// On: ice shader, zeroed _XiaoRong and _IceAlpha, fixed ice tint, then SIceIn ramps them.
        /// Off: normal shader and SNone, which also cancels any running effect. power is stored in
        /// both cases.
        /// </summary>
        public void ShowIce(bool flag, float power = 0.7f)
        {
            _freezePower = power;
            if (flag)
            {
                // ICE
                SetIceShader(true);
                SetMaterialFloat("_XiaoRong", 0);
                SetMaterialFloat("_IceAlpha", 0);
                SetMaterialColor("_Color", new Color(70 / 255f, 150 / 255f, 206 / 255f));
                mStateProcess.Reset("SIceIn");
            }
            else
            {
                SetIceShader(false);
                mStateProcess.Reset("SNone");
            }
        }

        /// <summary>
        /// Maps each state name to its function and starts idle.
        /// </summary>
        private void RegisterStateFunctions()
        {
            mStateProcess.RegisterState("SNone", SNone);
            mStateProcess.RegisterState("SShineOut", SShineOut);
            mStateProcess.RegisterState("SShineIn", SShineIn);
            mStateProcess.RegisterState("SBrightIn", SBrightIn);
            mStateProcess.RegisterState("SBrightOut", SBrightOut);
            mStateProcess.RegisterState("SShineBrightIn", SShineBrightIn);
            mStateProcess.RegisterState("SShineLoop", SShineLoop);
            mStateProcess.RegisterState("SIceIn", SIceIn);
            mStateProcess.RegisterState("STapIn", STapIn);
            mStateProcess.RegisterState("STapOut", STapOut);
            mStateProcess.Reset("SNone");
        }

        /// <summary>
        /// Idle state: keeps returning itself so nothing changes.
        /// </summary>
        public string SNone(StateProcess owner)
        {
            return "SNone";
        }

        /// <summary>
        /// _SHINE_BRIGHT is elapsed over _tapDuration without a clamp, so the final frame can
        /// exceed 1; with 0.1 s and 0.05 s elapsed it is 0.5.
        /// </summary>
        public string STapIn(StateProcess owner)
        {
            float t = owner.CurStateElapsedTime / _tapDuration;
            float bright = t;
            SetMaterialFloat("_SHINE_BRIGHT", bright);
            if (t >= 1f)
            {
                // reset
                return "STapOut";
            }
            return "STapIn";
        }

        /// <summary>
        /// Mathf.Lerp clamps t, so brightness ends at exactly 0 before the normal shader returns.
        /// </summary>
        public string STapOut(StateProcess owner)
        {
            float t = owner.CurStateElapsedTime / _tapDuration;
            float bright = Mathf.Lerp(1f, 0f, t);
            SetMaterialFloat("_SHINE_BRIGHT", bright);
            if (t >= 1f)
            {
                SetShineShader(false);
                return "SNone";
            }
            return "STapOut";
        }

        /// <summary>
        /// Over a fixed 0.3 s, _XiaoRong goes 0 to 0.8 and _IceAlpha 0 to _freezePower; at 0.15 s
        /// with power 0.7 they are 0.4 and 0.35. It ends in SNone but leaves the ice shader on.
        /// </summary>
        public string SIceIn(StateProcess owner)
        {
            float t = owner.CurStateElapsedTime / 0.3f;
            t = Mathf.Clamp(t, 0, 1f);
            float rong = Mathf.Lerp(0, 0.8f, t);
            float alpha = Mathf.Lerp(0, _freezePower, t);
            SetMaterialFloat("_XiaoRong", rong);
            SetMaterialFloat("_IceAlpha", alpha);
            if (t >= 1)
            {
                return "SNone";
            }
            return "SIceIn";
        }

        /// <summary>
        /// Same unclamped ramp as STapIn, timed by _brightInTime, then always continues into
        /// SBrightOut.
        /// </summary>
        public string SBrightIn(StateProcess owner)
        {
            float t = owner.CurStateElapsedTime / _brightInTime;
            SetMaterialFloat("_SHINE_BRIGHT", t);
            if (t >= 1)
            {
                return "SBrightOut";
            }
            return "SBrightIn";
        }

        /// <summary>
        /// Clamped fade from 1 to 0 over _brightOutTime, then the normal shader returns.
        /// </summary>
        public string SBrightOut(StateProcess owner)
        {
            float t = owner.CurStateElapsedTime / _brightOutTime;
            float bright = Mathf.Lerp(1f, 0f, t);
            SetMaterialFloat("_SHINE_BRIGHT", bright);
            if (t >= 1f)
            {
                SetShineShader(false);
                return "SNone";
            }
            return "SBrightOut";
        }

        /// <summary>
        /// After the ramp it resets angle, alpha and brightness, then starts the reverse sweep.
        /// </summary>
        public string SShineBrightIn(StateProcess owner)
        {
            float t = owner.CurStateElapsedTime / _brightInTime;
            SetMaterialFloat("_SHINE_BRIGHT", t);
            if (t >= 1)
            {
                // next
                SetMaterialFloat("_SHINE_ANGLE", 90);
                SetMaterialFloat("_SHINE_ALPHA", 1);
                SetMaterialFloat("_SHINE_BRIGHT", -1);
                return "SShineIn";
            }
            return "SShineBrightIn";
        }

        /// <summary>
        /// _SHINE_FLASH sweeps from -0.5 to 2 over 0.5 s; at 0.25 s it is 0.75.
        /// </summary>
        public string SShineOut(StateProcess owner)
        {
            float t = owner.CurStateElapsedTime / 0.5f;
            float left = Mathf.Lerp(-0.5f, 2, t);
            SetMaterialFloat("_SHINE_FLASH", left);
            if (t >= 1f)
            {
                SetShineShader(false);
                return "SNone";
            }
            return "SShineOut";
        }

        /// <summary>
        /// The modulo restarts each sweep: elapsed 0.3 with a 0.2 period gives t 1.5, then 0.5, so
        /// _SHINE_FLASH is 0.75. Ends once elapsed time passes mShineLoopTime.
        /// </summary>
        public string SShineLoop(StateProcess owner)
        {
            float t = owner.CurStateElapsedTime / mShineLoopT;
            t %= 1;
            float left = Mathf.Lerp(-0.5f, 2, t);
            SetMaterialFloat("_SHINE_FLASH", left);
            if (owner.CurStateElapsedTime > mShineLoopTime)
            {
                SetShineShader(false);
                return "SNone";
            }
            return "SShineLoop";
        }

        /// <summary>
        /// Reverse of SShineOut: _SHINE_FLASH goes from 2 to -0.5 over 0.5 s.
        /// </summary>
        public string SShineIn(StateProcess owner)
        {
            float t = owner.CurStateElapsedTime / 0.5f;
            float left = Mathf.Lerp(2, -0.5f, t);
            SetMaterialFloat("_SHINE_FLASH", left);
            if (t >= 1f)
            {
                SetShineShader(false);
                return "SNone";
            }
            return "SShineIn";
        }

        /// <summary>
        /// Delegates to each WeaponBase; null components from Init are skipped.
        /// </summary>
        public void ShowWeapon(bool flag)
        {
            if (this._pwLeft != null)
            {
                this._pwLeft.ShowWeapon(flag);
            }
            if (this._pwRight != null)
            {
                this._pwRight.ShowWeapon(flag);
            }
        }

        /// <summary>
        /// Deactivates the weapon objects themselves, unlike ShowWeapon(false), which leaves that
        /// to WeaponBase.
        /// </summary>
        public void HideWeapon()
        {
            if (this._pwLeft != null)
            {
                this._pwLeft.gameObject.SetActive(false);
            }
            if (this._pwRight != null)
            {
                this._pwRight.gameObject.SetActive(false);
            }
        }

        public void HideWeaponEffect()
        {
            if (this._pwLeft != null)
            {
                this._pwLeft.HideEffect();
            }
            if (this._pwRight != null)
            {
                this._pwRight.HideEffect();
            }
        }

        /// <summary>
        /// Moving and Running always get the same value and Input Z is set to 1; stopping also
        /// sends a zero move to the controller.
        /// </summary>
        public void TriggerRun(bool flag = true)
        {
            Animator.SetBool("Moving", flag);
            Animator.SetBool("Running", flag);
            Animator.SetFloat("Input Z", 1f);
            if (!flag && Controller != null)
            {
                Controller.Move(Vector3.zero);
            }
        }

        public void TriggerDash(int dir = 1)
        {
            Animator.SetInteger("Dash", dir);
        }

        public void TriggerAttack(int atk = 1)
        {
            Animator.SetInteger("Attack", atk);
        }

        /// <summary>
        /// The setter copies the controller's transform even when turning sync off, so Controller
        /// must be non-null.
        /// </summary>
        public bool SyncToController
        {
            set
            {
                mSyncToController = value;
                this.transform.position = Controller.transform.position;
                this.transform.rotation = Controller.transform.rotation;
            }
            get
            {
                return mSyncToController;
            }
        }

        /// <summary>
        /// The effect state process ticks with or without a controller; with one, the arc indicator
        /// is shown each frame while ShowAttackRange is on.
        /// </summary>
        void Update()
        {
            if (Controller == null)
            {
                mStateProcess.Update();
                return;
            }
            if (GameManager.BattleMgr.ShowAttackRange)
            {
                this.mArcArea.Show(this.transform, this.AtkAngle, this.AtkRadius);
            }
            mStateProcess.Update();
        }

        /// <summary>
        /// Read by LateUpdate, which forces animator speed to zero while this is set.
        /// </summary>
        bool _animationPaused = false;
        public void PauseAnimation(bool flag)
        {
            _animationPaused = flag;
        }

        protected float _customAnimSpeed = 1f;
        /// <summary>
        /// Switches the extra multiplier between Data.AgiSpeed and 1, which AnimSpeed applies.
        /// </summary>
        public void UseAgi(bool flag)
        {
            if (flag)
            {
                this._customAnimSpeed = this.Controller.Data.AgiSpeed;
            }
            else
            {
                this._customAnimSpeed = 1f;
            }
        }

        /// <summary>
        /// Combines the ice look with paused animation; false restores the normal shader and
        /// resumes animation.
        /// </summary>
        public void Freeze(bool flag)
        {
            this.ShowIce(flag, 0.7f);
            this.PauseAnimation(flag);
        }

        /// <summary>
        /// Product of the data multiplier and the custom speed; 1.2 times an AgiSpeed of 1.5 gives
        /// 1.8.
        /// </summary>
        public float AnimSpeed
        {
            get
            {
                if (this.Controller == null)
                {
                    return 1f;
                }
                // 动画速度调整
                return this.Controller.Data.AnimSpeedMultiplier * this._customAnimSpeed;
            }
        }

        /// <summary>
        /// LateUpdate runs after all Update calls in a frame, so the copied transform includes this
        /// frame's controller movement.
        /// </summary>
        void LateUpdate()
        {
            if (this.Controller == null)
            {
                return;
            }
            // update animator speed
            if (!_animationPaused)
            {
                Animator.speed = AnimSpeed;
            }
            else
            {
                Animator.speed = 0f;
            }
            if (SyncToController)
            {
                this.transform.position = Controller.transform.position;
                this.transform.rotation = Controller.transform.rotation;
            }
        }

        /// <summary>
        /// The first loop subtracts 2π until a0 is no greater than a1; a0 7 and a1 1 become 0.717
        /// to 1. The second draws lines between 41 points on that arc, with a zero-length first
        /// line.
        /// </summary>
        private static void DrawCircle(Vector3 p, float radius, float a0, float a1)
        {
            for (; a0 > a1; a0 -= (float)(Math.PI * 2.0f))
            {
            }
            Vector3 prev = new Vector3(Mathf.Cos(a0) * radius, 0f, Mathf.Sin(a0) * radius);
            for (int i = 0; i <= 40f; i++)
            {
                Vector3 next = new Vector3(Mathf.Cos(Mathf.Lerp(a0, a1, i / 40f)) * radius, 0f, Mathf.Sin(Mathf.Lerp(a0, a1, i / 40f)) * radius);
                Gizmos.DrawLine(p + prev, p + next);
                prev = next;
            }
        }

        void OnDrawGizmosSelected()
        {

        }

        public enum EVisualType
        {
            Human = 0,
            Worm = 1
        }

        /// <summary>
        /// ShowEmotion picks the key array and chance field from this value.
        /// </summary>
        public enum EEmotion
        {
            Provoke = 0,
            Hurt = 1,
            Angry = 2,
        }
    }
}
