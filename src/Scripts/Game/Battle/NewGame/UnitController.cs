/*
 * Runs one battle unit each frame. Touch input, an automatic skill picker and Panda behaviour-tree
 * tasks each request a state, either by writing a name into mGoalState together with a goal
 * position or by switching at once through ChangeStateImmediately. LateUpdate applies pending
 * requests through the SState objects built in Init, and Update moves the unit with its RVO
 * controller. Hurt, Stun, Freeze, HurtContinuous and Block send incoming hits through ReduceHp,
 * which changes HP, applies buff side effects and can switch the unit to SDead. Update picks the
 * driver by mode: Player runs input or a queued auto skill, Auto runs the behaviour tree, and None
 * idles.
 */
namespace Game {
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using PP;
    using DG.Tweening;
    using PathologicalGames;

    /// <summary>
    /// Common component that every battle unit has. Contains common logic then deliver the jobs to skill module.
    /// </summary>
    public class UnitController : MonoBehaviour {
        /// <summary>
        /// Read-only view of mMode. SetMode writes it, and Update branches on it every frame to
        /// choose between input, the behaviour tree and idling.
        /// </summary>
        public EMode Mode {
            get {
                return mMode;
            }
        }

        /// <summary>
        /// If a visual is already attached, the RVO target is set to the unit's own position so it
        /// holds still there. The speed used is the visual's MoveSpeed scaled by its AnimSpeed.
        /// </summary>
        private void Start() {
            if (Visual != null)
                SetMoveTarget(this.transform.position, Visual.MoveSpeed * Visual.AnimSpeed);
        }
        /// <summary>
        /// Prefab ids that IsTank matches. ChangeEnemy type 2 skips opponents with these ids when
        /// it can find any other living opponent.
        /// </summary>
        public static string[] TANKE = new string[] { "E34", "E5", "E35", "E17","E3","P19", "P21" };

        /// <summary>
        /// Player marks the unit driven by touch input, and CurTarget changes on such a unit update
        /// the target UI. ChangeEnemy type 1 prefers opponents marked AI.
        /// </summary>
        public enum EType {
            Player,
            AI
        }

        /// <summary>
        /// Pending state request. LateUpdate tries to apply it every frame and clears it on
        /// success, so a refused request keeps being retried until something overwrites it.
        /// </summary>
        public string GoalState {
            get {
                return mGoalState;
            }
            set {
                mGoalState = value;
            }
        }

        /// <summary>
        /// Destination written together with a state request by the input handlers, the auto
        /// pickers and the behaviour tasks.
        /// </summary>
        public Vector3 GoalPos {
            get {
                return mGoalPos;
            }
            set {
                mGoalPos = value;
            }
        }

        /// <summary>
        /// Position of the visual, which is a separate transform from this controller. Hurt copies
        /// the controller position onto it after a teleport.
        /// </summary>
        public Vector3 VPos {
            get {
                return Visual.transform.position;
            }
        }

        /// <summary>
        /// A unit counts as dead as soon as CurHp reaches zero or below. This is checked before
        /// ReduceHp decides between a reborn heal and SDead.
        /// </summary>
        public bool IsDead {
            get {
                return Data.CurHp <= 0;
            }
        }

        /// <summary>
        /// Player runs input or queued auto skills, Auto enables the behaviour tree, and None
        /// disables it and idles. Units in None mode are also refused by the AcquireEnemy tasks and
        /// by the first pick in ChangeEnemy types 0 and 1.
        /// </summary>
        public enum EMode {
            Player,
            Auto,
            None
        }

        /// <summary>
        /// Selects how Destroy tears the unit down. Only ContinuesWin, ContinuesWinNoPartner and
        /// ContinuesLose destroy the GameObject itself.
        /// </summary>
        public enum EDestroy {
            ContinuesWin,
            Dead,
            Victory,
            ContinuesLose,
            ContinuesWinNoPartner
        }

        public UnitController.EMode mMode = UnitController.EMode.Auto;
        public UnitController.EType mType;
        /// <summary>
        /// Filled lazily by the RVO property the first time it is read.
        /// </summary>
        protected Pathfinding.RVO.RVOController mRvoController;
        /// <summary>
        /// Action state machine. Init registers every action state name with StateDeliver as its
        /// handler, and Update ticks it once per frame.
        /// </summary>
        public StateProcess mStateProcess = new StateProcess(false);
        /// <summary>
        /// SState objects that GetState looks up by name. Init fills this list with the same names
        /// it registers in mStateProcess; a name missing here makes GetState log an error and
        /// return null.
        /// </summary>
        protected List<SState> mStates = new List<SState>();

        protected UnitController mTarget;
        public UnitController CurTarget {
            get {
                return mTarget;
            }
            // A null value is rejected with a warning and the old target stays, so a target cannot
            // be cleared through this setter. On the player-controlled unit, the target marker UI
            // moves to the new target and the target briefly flashes in the enemy-click colour.
            set {
                if (value == null) {
                    Debug.LogWarning("try to set target with null pointer");
                    return;
                }
                mTarget = value;
                if (mType == UnitController.EType.Player) {
                    BattleUIManager.Instance.UITarget.Activate(mTarget);
                    mTarget.Visual.ShowTapBright(GameManager.GameData.EnemyClickColor, 1f, 0.1f);
                }
            }
        }
      
        /// <summary>
        /// Ally chosen by CheckDoHealingSkill as the unit to heal.
        /// </summary>
        protected UnitController mTeamTarget;
        public UnitController CurTeamTarget {
            get {
                return mTeamTarget;
            }
            set {
                mTeamTarget = value;
            }
        }

        public UnitController.EType ControlType {
            get {
                return mType;
            }

            set {
                mType = value;
            }
        }

        /// <summary>
        /// Data holds HP, buffs and skills. Init replaces Visual with a pooled instance keyed by
        /// the prefab id.
        /// </summary>
        public UnitData Data;
        public UnitVisual Visual;

        public StateProcess State {
            get {
                return mStateProcess;
            }
        }
       

        public Vector3 VisualPos {
            get {
                return this.Visual.transform.position;
            }
        }

        /// <summary>
        /// Looks the RVOController component up once and caches it for every later movement call.
        /// </summary>
        public Pathfinding.RVO.RVOController RVO {
            get {
                if (mRvoController == null) {
                    mRvoController = GetComponent<Pathfinding.RVO.RVOController>();
                }
                return mRvoController;
            }
        }

        protected Vector3 mGoalPos;
        protected string mGoalState;
        /// <summary>
        /// Knockback parameters. DoImpact writes them and UpdateImpactMove consumes them; the
        /// initial values are overwritten on every DoImpact call.
        /// </summary>
        protected float mImpactForce = 30f;
        protected float mImpactElapsedTime;
        protected float mImpactTime = 0.5f;

        protected Vector3 mImpactDir;
        /// <summary>
        /// True while a knockback is playing out. UpdateImpactMove clears it when the impact time
        /// runs out.
        /// </summary>
        public bool mDoImpact;

        /// <summary>
        /// Seconds since ResetDamageCounter was last called. Once this passes 2, Update zeroes
        /// TakedDamage on every frame.
        /// </summary>
        protected float _damageElapsedTime;
        /// <summary>
        /// When false, Update does not turn the unit toward its movement direction. SetMoveRVO ties
        /// this to whether the RVO is unlocked, and an active knockback forces it off.
        /// </summary>
        public bool EnableRotation;

        /// <summary>
        /// Speed last requested through Move or SetMoveTarget. _AutoAvoidStuck compares it with the
        /// RVO's actual velocity to decide whether the unit is stuck.
        /// </summary>
        [HideInInspector]
        public float DesiredSpeed;

        public void StopMoving() {
            Move(Vector3.zero);
        }

        /// <summary>
        /// Hands a velocity straight to the RVO controller and records its length as DesiredSpeed,
        /// so a zero vector also marks the unit as not wanting to move.
        /// </summary>
        public void Move(Vector3 vel) {
            DesiredSpeed = vel.magnitude;
            RVO.Move(vel);
        }

        /// <summary>
        /// Steers the RVO toward pos at the given speed, passing twice that speed as the third
        /// argument. For example, speed 8 is passed as 8 and 16.
        /// </summary>
        public void SetMoveTarget(Vector3 pos, float speed) {
            DesiredSpeed = speed;
            RVO.SetTarget(pos, speed, speed * 2);
        }

        /// <summary>
        /// Any tag other than Party1's counts as Party2. A unit with any other tag would therefore
        /// treat Party1 as its enemies.
        /// </summary>
        public string EnemyTag {
            get {
                return gameObject.tag == GameDef.Party1Tag ? GameDef.Party2Tag : GameDef.Party1Tag;
            }
        }

        /// <summary>
        /// The goal is clamped into the battle bounds relative to the current position before
        /// teleporting. The clamped point is returned, so callers know where the unit actually
        /// landed.
        /// </summary>
        public Vector3 Teleport(Vector3 goal) {
            goal = GameManager.BattleMgr.ClampInBounds(this.transform.position, goal);
            RVO.Teleport(goal);
            return goal;
        }

        /// <summary>
        /// Zeroes the RVO velocity, then faces pos without flattening its height. A higher or lower
        /// point therefore tilts the unit, and unlike LookAtPos the visual's rotation is not
        /// copied.
        /// </summary>
        public void LookImmediately(Vector3 pos) {
            Move(Vector3.zero);
            transform.LookAt(pos);
        }

        /// <summary>
        /// Flattens the goal to the unit's own height so the unit only turns about the vertical
        /// axis. The visual is then given the same rotation.
        /// </summary>
        public void LookAtPos(Vector3 goal) {
            goal.y = this.transform.position.y;
            transform.LookAt(goal);
            this.Visual.transform.rotation = this.transform.rotation;
        }

        /// <summary>
        /// A block is refused while the unit is stunned, frozen or in continuous hurt. Otherwise
        /// only BornBuffAutoBlock allows one, using its param1 as the chance on each call.
        /// </summary>
        public virtual bool CanAutoBlock(UnitController attacker) {
            if (mStateProcess.CurrentState == "SStunned" || mStateProcess.CurrentState == "SFreezed" || mStateProcess.CurrentState == "SHurtContinuous") {
                return false;
            }
            if (Data.BuffMgr.HasBuff("BornBuffAutoBlock")) {
                var buff = Data.BuffMgr.GetBuff("BornBuffAutoBlock");
                if (GameTool.CheckProbability(buff.param1)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Plays a sword spark at the left weapon, turns toward the attacker, applies knockback and
        /// queues SAutoBlock aimed at the attacker's position. No HP is removed, and the block
        /// state is entered later by LateUpdate, not here.
        /// </summary>
        public virtual void Block(UnitController attacker, Vector3 backDir, EHitDir hdir = EHitDir.Left, float impactMag = 0f, float impactTime = 0.4f) {
            PhantomParticle bloodef = ResourceCache.Pool.GetObject("eft_hit_sword|Battle", true).GetComponent<PhantomParticle>();
            bloodef.transform.position = Visual.WeaponLeft.transform.position;
            bloodef.transform.rotation = GameTool.GetHitEffectDir(backDir, hdir, attacker);
            bloodef.Reset();

            CurAttacker = attacker;
            this.LookAtPos(attacker.VisualPos);
            DoImpact(backDir, impactMag, impactTime);
            mGoalPos = attacker.transform.position;
            mGoalState = "SAutoBlock";
        }

        /// <summary>
        /// Does nothing once dead. Otherwise it forces SIdle at once, zeroes the velocity and
        /// restarts the idle animation, so the visual does not keep playing whatever the previous
        /// state set.
        /// </summary>
        public void Stop() {
            if (mStateProcess.CurrentState == "SDead") {
                return;
            }
            ChangeStateImmediately("SIdle");
            StopMoving();
            Visual.Animator.Play("Base Layer.Idle");
        }

        /// <summary>
        /// Immediate form of the transition that LateUpdate performs for mGoalState. It returns
        /// true when the unit is in, or was put into, goalState, and false when the current state
        /// refuses the interrupt or the new state refuses entry.
        /// </summary>
        public bool ChangeStateImmediately(string goalState) {
            SState currentState = this.GetState(mStateProcess.CurrentState);

            // Asking for the state the unit is already in resets that state. This branch returns
            // true whatever SStateReset reports, and it leaves mGoalState untouched.
            if (goalState == mStateProcess.CurrentState) {
                currentState.SStateReset();
                return true;
            }

            // The current state decides whether goalState may interrupt it. A refusal against
            // SDead is only logged as a warning; the unit keeps its state even though it may have
            // zero HP.
            bool interruptable = currentState.SCanBeInterrupt(goalState);
            if (!interruptable && goalState == "SDead") {
                Debug.LogWarning("Invincible state triggered:" + mStateProcess.CurrentState);
            }

            if (interruptable) {
                SState newState = this.GetState(goalState);
                // The new state can also veto entry based on the state being left.
                if (newState.SCanEnter(mStateProcess.CurrentState)) {
                    // call the old one
                    currentState.ApplyParam(false);
                    currentState.SSInterruptedExit(goalState);

                    // enter the new one
                    newState.ApplyParam(true);
                    newState.SStateEnter(mStateProcess.CurrentState);
                    this.mStateProcess.Reset(goalState);
                    // Clearing the pending request means an immediate switch overrides anything
                    // queued earlier. For example, Hurt's switch to SHurt drops an SMove the input
                    // handler had just requested.
                    mGoalState = string.Empty;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies a normal hit, and the order of checks matters. A ready Skill81 dodges the hit
        /// before any damage, effect or state check. Then hit effects play, and a state that
        /// refuses SDead ignores the damage. ReduceHp then applies the damage, after which shields
        /// and buffs may still keep the unit out of SHurt even though HP has already gone down. The
        /// default impactMag of -1 means no knockback, because every knockback branch needs a
        /// positive value.
        /// </summary>
        public virtual void Hurt(UnitController attacker, int damage, Vector3 backDir, string effectName = "eft_hit_blood|Battle", EHitDir hdir = EHitDir.Forward, float impactMag = -1f, float impactTime = 0.4f, string missileSkill = "", bool reflected = false) {

            // Skill81 works as a one-shot dodge. Its charge is consumed, the unit teleports to a
            // position from GetSummonPos around the attacker at a random angle, faces the attacker
            // and taunts, and the method returns without any damage.
            if (Data.SkillMgr.CheckSkill("Skill81")) {
                Data.SkillMgr.ConsumeSkill("Skill81");
                List<Vector3> random_pos = GameTool.GetSummonPos(attacker, 1, UnityEngine.Random.Range(0f, 360f), 20f);
                GameTool.ReleaseEffectAt("eft_teleport_out2|Skill81", Visual.transform.position);
                Visual.DoBrightShine(1f, 0.3f);
                Teleport(random_pos[0]);
                // The visual is separate from this transform, so it is moved onto the teleported
                // position before the arrival effect is placed at its CenterSlot.
                Visual.transform.position = this.transform.position;
                GameTool.ReleaseEffectAt("eft_teleport_in2|Skill81", Visual.CenterSlot.transform.position);
                this.LookAtPos(attacker.transform.position);
                Visual.ShowEmotion(UnitVisual.EEmotion.Provoke,true,true);
                SoundManager.Play("audio_joker_laugh2|Skill81");
                return;
            }

            // Only a positive knockback is scaled by the visual's ImpactBackFactor. For example,
            // 10 with a factor of 0.5 becomes 5, while the default -1 stays -1 and never reaches
            // DoImpact.
            if (impactMag > 0) {
                impactMag *= Visual.ImpactBackFactor;
            }
            // The blood direction is stored on the SHurt object before any state change, so it is
            // already set if the switch to SHurt happens further down.
            SHurt shurt = this.GetState("SHurt") as SHurt;
            shurt.BloodDir = hdir;

            // A zero direction is replaced with forward. As a result, the later backDir != zero
            // checks in this method always pass, and only impactMag decides whether knockback
            // happens.
            if (backDir == Vector3.zero) {
                backDir = Vector3.forward;
            }

            // Effects are placed slightly above the visual's origin and oriented from backDir,
            // hdir and the attacker. Blood hits also leave a ground splash. Both play even if the
            // damage is ignored below.
            if (!string.IsNullOrEmpty(effectName)) {
                PhantomParticle bloodef = GameTool.ReleaseEffectAt(effectName, Visual.transform.position+Vector3.up*0.11f, GameTool.GetHitEffectDir(backDir, hdir, attacker));
                if (effectName.Contains("eft_hit_blood")) {
                    PhantomParticle bloodground = GameTool.ReleaseEffectAt("eft_hit_blood_ground|Battle", Visual.transform.position + Vector3.up * 0.11f, GameTool.GetHitEffectDir(backDir, hdir, attacker));
                }
            }

            // The current state's answer to an SDead interrupt is the gate for taking damage at
            // all. If it refuses, the unit takes no damage and does not stagger, although the
            // effects above have already played.
            SState currentState = this.GetState(mStateProcess.CurrentState);
            bool actived = currentState.SCanBeInterrupt("SDead");
            if (!actived) {
                return;
            }

            // The name used for the log and for IsBuffHurt is the missile's skill when one is
            // given, otherwise whatever state the attacker is in at this moment.
            string doSkill = !string.IsNullOrEmpty(missileSkill) ? missileSkill : attacker.State.CurrentState;

            // True means the hit was lethal and SDead has been requested. Knockback is doubled (10
            // becomes 20) and the stagger handling is skipped.
            if (ReduceHp(attacker, doSkill, damage,reflected)) {
                impactMag *= 2f;
                if (backDir != Vector3.zero && impactMag > 0) {
                    DoImpact(backDir, impactMag, impactTime);
                }
                return;
            }


            // From here on, HP has already been reduced; these buffs only decide whether the unit
            // staggers. BuffSoulShield passes the hit direction to its shield controller instead
            // of entering SHurt.
            if (Data.BuffMgr.HasBuff("BuffSoulShield")) {
                var buffSoul = Data.BuffMgr.GetBuff("BuffSoulShield");
                BuffSoulShield iBuff = buffSoul.Impl as BuffSoulShield;
                iBuff.ShieldController.OnHit(backDir);
                return;
            }

            // While BuffBloodAwake is active, hits never stagger the unit.
            if (Data.BuffMgr.HasBuff("BuffBloodAwake")) {
                return;
            }

            // Iron skin gives a param1 chance to skip the stagger, shown by a short white flash.
            // The weak variant is only consulted when the full one is absent, so a unit holding
            // both rolls once, with BornBuffIronSkin's param1.
            if (Data.BuffMgr.HasBuff("BornBuffIronSkin")) {
                var buff = Data.BuffMgr.GetBuff("BornBuffIronSkin");
                if (GameTool.CheckProbability(buff.param1)) {
                    Visual.DoBright(Color.white, 1f, 0.08f, 0.08f);
                    return;
                }
            }
            else if (Data.BuffMgr.HasBuff("BornBuffIronSkinWeak")) {
                var buff = Data.BuffMgr.GetBuff("BornBuffIronSkinWeak");
                if (GameTool.CheckProbability(buff.param1)) {
                    Visual.DoBright(Color.white, 1f, 0.08f, 0.08f);
                    return;
                }
            }
            // Damage sent by another unit's BornBuffReflection hurts but never staggers.
            if (reflected) {
                return;
            }
            // A successful switch to SHurt clears TakedDamage and applies knockback. If the switch
            // is refused while stunned, the unit stays stunned, restarts a light-hit animation
            // from its first frame and is still knocked back.
            if (ChangeStateImmediately("SHurt")) {
                this.TakedDamage = 0;
                if (backDir != Vector3.zero && impactMag > 0) {
                    DoImpact(backDir, impactMag, impactTime);
                }
            } else if (mStateProcess.CurrentState == "SStunned") {

                Visual.Animator.Play("Base Layer.Reactions.LightHit", 0, 0);
                if (backDir != Vector3.zero && impactMag > 0) {
                    DoImpact(backDir, impactMag, impactTime);
                }
            }
        }

        /// <summary>
        /// Starts damage over time. Returns false when the current state refuses SDead or when the
        /// first damage is lethal; otherwise returns true once SHurtContinuous has been attempted.
        /// The log name gets a [HurtContinuous] prefix, so IsBuffHurt never matches it and the
        /// attacker's on-hit buffs still apply.
        /// </summary>
        public bool HurtContinuous(UnitController attacker, int damage, float continuousTime, string effect) {
            SState currentState = this.GetState(mStateProcess.CurrentState);
            bool actived = currentState.SCanBeInterrupt("SDead");
            if (!actived) {
                return false;
            }
            string doSkill = attacker.State.CurrentState;
            if (ReduceHp(attacker, "[HurtContinuous]" + doSkill, damage)) {
                return false;
            }

            // Effect and duration are written to the state object before the switch, so they are
            // in place when SStateEnter runs.
            SHurtContinuous shurt = this.GetState("SHurtContinuous") as SHurtContinuous;
            shurt.ContinuousEffect = effect;
            shurt.ContinuousTime = continuousTime;
            this.ChangeStateImmediately("SHurtContinuous");
            return true;
        }

        /// <summary>
        /// Uses the same damage gate and death handling as Hurt but ends in SStunned with the given
        /// duration. There is no shield, iron-skin or reflected check, impactMag is not scaled, and
        /// a zero backDir is kept, so a zero direction means no knockback.
        /// </summary>
        public void Stun(UnitController attacker, float duration, int damage, Vector3 backDir, string effectName = "eft_hit_blood|Battle", EHitDir hdir = EHitDir.Left, float impactMag = -1f, float impactTime = 0.4f, string missileSkill = "") {
            // This effect is taken straight from the pool and placed at the visual's CenterSlot,
            // not at the point just above the visual origin that Hurt uses.
            if (!string.IsNullOrEmpty(effectName)) {
                PhantomParticle bloodef = ResourceCache.Pool.GetObject(effectName, true).GetComponent<PhantomParticle>();
                bloodef.transform.position = Visual.CenterSlot.position;
                bloodef.transform.rotation = GameTool.GetHitEffectDir(backDir, hdir, attacker);
                bloodef.Reset();
                if (effectName.Contains("eft_hit_blood")) {
                    PhantomParticle bloodground = GameTool.ReleaseEffectAt("eft_hit_blood_ground|Battle", Visual.transform.position + Vector3.up * 0.1f, GameTool.GetHitEffectDir(backDir, hdir, attacker));
                }
            }

            SState currentState = this.GetState(mStateProcess.CurrentState);
            bool actived = currentState.SCanBeInterrupt("SDead");
            if (!actived) {
                return;
            }

            string doSkill = !string.IsNullOrEmpty(missileSkill) ? missileSkill : attacker.State.CurrentState;
            if (ReduceHp(attacker, doSkill, damage)) {
                impactMag *= 2f;
                if (backDir != Vector3.zero && impactMag > 0) {
                    DoImpact(backDir, impactMag, impactTime);
                }
                return;
            }

            // Duration is set on the SStunned object before the switch, so it is in place when
            // SStateEnter runs. Knockback is applied only if the switch succeeds.
            SStunned nextState = this.GetState("SStunned") as SStunned;
            nextState.Duration = duration;
            if (ChangeStateImmediately("SStunned")) {
                if (backDir != Vector3.zero && impactMag > 0) {
                    DoImpact(backDir, impactMag, impactTime);
                }
            }
        }

        /// <summary>
        /// Unlike Hurt and Stun, a state that refuses SDead only skips the damage here. The switch
        /// to SFreezed is still attempted and left to ChangeStateImmediately's own checks. The
        /// effects always use an upward hit direction, wherever the attacker stands.
        /// </summary>
        public void Freeze(int damage, UnitController attacker, float duration) {
            PhantomParticle bloodef = ResourceCache.Pool.GetObject("eft_hit_blood|Battle", true).GetComponent<PhantomParticle>();
            bloodef.transform.position = Visual.CenterSlot.position;
            bloodef.transform.rotation = GameTool.GetHitEffectDir(Vector3.forward, EHitDir.Up, null);
            bloodef.Reset();
            PhantomParticle bloodground = GameTool.ReleaseEffectAt("eft_hit_blood_ground|Battle", Visual.transform.position + Vector3.up * 0.1f, GameTool.GetHitEffectDir(Vector3.forward, EHitDir.Up, attacker));

            SState currentState = this.GetState(mStateProcess.CurrentState);
            bool actived = currentState.SCanBeInterrupt("SDead");

            if (actived) {
                string doSkill = attacker.State.CurrentState;
                // A lethal hit returns before SFreezed is requested, so a dead unit is not frozen.
                if (ReduceHp(attacker, doSkill, damage)) {
                    return;
                }
            }

            SFreezed newState = this.GetState("SFreezed") as SFreezed;
            newState.Duration = duration;
            ChangeStateImmediately("SFreezed");
        }

        /// <summary>
        /// Returns true only when the unit died and SDead was requested; every other path returns
        /// false, including a reborn save. With DebugNoDamage on, the HP change, HP bar, number
        /// popup, life steal and reflection are all skipped. Logging, the death check against the
        /// unchanged HP, and the fire and frost procs still run.
        /// </summary>
        public bool ReduceHp(UnitController attacker, string skill, int damage, bool reflected = false) {
            if (!GameManager.BattleMgr.DebugNoDamage) {
                // The HP bar receives the PHP value from before CurHp changes, and the number
                // popup only appears for positive damage.
                var prevHp = Data.PHP;
                Data.CurHp -= damage;
                Visual.Hpbar.ReduceHP(prevHp);
                if (damage > 0) {
                    UIHPNumber hpNumber = BattleUIManager.Instance.HPNumberCache.GetObject("HPNumber|none", true).GetComponent<UIHPNumber>();
                    hpNumber.Activate(Visual, damage, true);
                }
                // Life steal returns param1 of the damage to a living attacker, truncated to an
                // integer. For example, 200 damage with param1 0.1 heals 20, and 50 damage with
                // 0.15 heals 7. Damage-over-time ticks and reflected hits never steal.
                if (attacker.Data.BuffMgr.HasBuff("BornBuffLifeSteal") && !attacker.IsDead && !IsBuffHurt(skill) && !reflected) {
                    var buff = attacker.Data.BuffMgr.GetBuff("BornBuffLifeSteal");
                    var steal = (int)(damage * buff.param1);
                    attacker.AddHP(this, "LifeSteal", steal);
                }
                // The weak life steal applies only when the attacker lacks the full
                // BornBuffLifeSteal, so the two never stack.
                if (attacker.Data.BuffMgr.HasBuff("BornBuffLifeStealWeak") && !attacker.IsDead && !IsBuffHurt(skill) && !reflected &&
                    !attacker.Data.BuffMgr.HasBuff("BornBuffLifeSteal")) {
                    var buff = attacker.Data.BuffMgr.GetBuff("BornBuffLifeStealWeak");
                    var steal = (int)(damage * buff.param1);
                    attacker.AddHP(this, "LifeStealWeak", steal);
                }

                // Reflection deals param1 of the damage to every enemy within 15 units. Hurt is
                // called with reflected set to true, so the receivers do not reflect again, steal
                // life, gain procs or stagger, and the damage cannot bounce back and forth.
                if (Data.BuffMgr.HasBuff("BornBuffReflection") && !IsBuffHurt(skill) && !reflected) {
                    var buff = Data.BuffMgr.GetBuff("BornBuffReflection");
                    int refDamage = (int)(damage * buff.param1);
                    GameTool.ReleaseEffectAt("eft_reflection|BornBuffReflection:Item3:Item12", Visual.CenterSlot.position);
                    var list = GameTool.GetEnemiesInRadius(this, 15f);
                    for (int i = 0;i< list.Count;i++) {
                        UnitController unit = list[i];
                        unit.Hurt(this, refDamage, Vector3.zero, "eft_hit_blood|Battle", EHitDir.Forward, -1f, 0.4f, string.Empty, true);
                    }
                }
                    
            }
            // A battle log entry is written only when a skill name is present.
            if (!string.IsNullOrEmpty(skill)) {
                BattleLog.LogBattle(attacker, this, skill, damage);
            }
            // Reborn turns the first lethal hit into a heal when the unit has a Reborn level and
            // its wing is available. Level 1 restores 30% of MaxHP, level 2 restores 60%, any
            // other level 100%, and prefab P22 always 60%. For example, with MaxHP 1200, level 1
            // and CurHp at -50 after the hit, AddHP adds 360 and CurHp becomes 310.
            // RebornTriggered is set afterwards, so the next lethal hit takes the death branch.
            if (Data.CurHp <= 0) {
                if (Data.Reborn > 0 && !Data.RebornTriggered && Visual.CanDoWing) {
                    Visual.TriggerWing();
                    float percent = 0f;
                    if (Data.Reborn == 1) {
                        percent = 0.3f;
                    }
                    else if (Data.Reborn == 2) {
                        percent = 0.6f;
                    }
                    else {
                        percent = 1f;
                    }
                    if (Data.PrefId == "P22") {
                        percent = 0.6f;
                    }
                    this.AddHP(this, "Reborn", (int)(percent * Data.MaxHP));
                    Data.RebornTriggered = true;
                }
                else {
                    // The death explodes when one hit took more than HOLD_TIME (0.2) times
                    // GameDef.DAMAGE_FIX of MaxHP, or when MustExplode was set; MustExplode is
                    // consumed here. For example, 300 damage against MaxHP 1000 gives 0.3 for that
                    // comparison.
                    SDead state = this.GetState("SDead") as SDead;
                    float percent = (float)damage / Data.MaxHP;
                    if (percent > HOLD_TIME * GameDef.DAMAGE_FIX || Data.MustExplode) {
                        state.Exlode = true;
                        Data.MustExplode = false;
                    }
                    else {
                        state.Exlode = false;
                    }
                    this.ChangeStateImmediately("SDead");
                    return true;
                }

            }

            // On-hit procs come from the attacker's buffs. Each rolls its param1 and adds the
            // matching debuff to this unit at the buff's level. They only run when the unit
            // survived, and never for damage-over-time ticks or reflected hits.
            if (attacker.Data.BuffMgr.HasBuff("BornBuffFireAdd") && !IsBuffHurt(skill) && !reflected) {
                var buff = attacker.Data.BuffMgr.GetBuff("BornBuffFireAdd");
                if (GameTool.CheckProbability(buff.param1)) {
                    Data.BuffMgr.AddBuff("BuffFire", buff.Level, attacker);
                }
            }

            if (attacker.Data.BuffMgr.HasBuff("BornBuffFrostAdd") && !IsBuffHurt(skill) && !reflected) {
                var buff = attacker.Data.BuffMgr.GetBuff("BornBuffFrostAdd");
                if (GameTool.CheckProbability(buff.param1)) {
                    Data.BuffMgr.AddBuff("BuffFreeze", buff.Level, attacker);
                }
            }

            // Every surviving hit shows the angry and hurt emotions, including zero-damage hits
            // and reborn saves.
            Visual.ShowEmotion(UnitVisual.EEmotion.Angry, true, false);
            Visual.ShowEmotion(UnitVisual.EEmotion.Hurt, true, false);

            return false;
        }

        /// <summary>
        /// Names of damage-over-time sources. A match makes ReduceHp skip life steal, reflection
        /// and the fire and frost procs.
        /// </summary>
        private bool IsBuffHurt(string skill) {
            if (skill == "BuffFire" || skill == "BuffPoison" || skill == "BuffPoison2" || skill == "BuffBleeding" || skill == "BuffTimeDistortion") {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ignored while the unit is in SDead. The heal is always logged with an [HP ADDED] prefix,
        /// even when DebugNoDamage skips the HP change and its effect.
        /// </summary>
        public void AddHP(UnitController sender, string skill, int damage) {
            if (mStateProcess.CurrentState == "SDead") {
                return;
            }
            if (!GameManager.BattleMgr.DebugNoDamage) {
                var prevHp = Data.PHP;
                Data.CurHp += damage;
                Visual.Hpbar.AddHP(prevHp);
                GameTool.ReleaseEffectAt("eft_life_steal|Battle", Visual.CenterSlot.position);
            }

            BattleLog.LogBattle(sender, this, "[HP ADDED]" + skill, damage);
        }

        /// <summary>
        /// Starts a knockback that UpdateImpactMove plays out over time seconds. A new call
        /// restarts the timer and replaces any knockback already running, and the zero move cancels
        /// the current velocity at once.
        /// </summary>
        public void DoImpact(Vector3 dir, float mag, float time) {
            mDoImpact = true;
            mImpactElapsedTime = 0f;
            mImpactTime = time; 
            mImpactForce = mag;
            mImpactDir = dir;

            Move(Vector3.zero);
        }

        /// <summary>
        /// Runs from Update after SetMoveRVO, so during a knockback it overrides the state-based
        /// lock. The speed is GameData.ImpactCurve sampled at the normalised time, times the force.
        /// For example, with time 0.4 and force 30, at 0.1 s the curve is read at 0.25 and that
        /// value times 30 becomes the speed along the normalised direction.
        /// </summary>
        private void UpdateImpactMove() {
            if (!mDoImpact) {
                return;
            }

            mImpactElapsedTime += Time.deltaTime;
            // When the time runs out, the flag is cleared and the unit is stopped once. After
            // that, Update's normal lock decides whether it moves.
            if (mImpactElapsedTime > mImpactTime) {
                mDoImpact = false;
                Move(Vector3.zero);
                return;
            }

            // The RVO is unlocked even in states that normally lock it, and movement-facing
            // rotation is turned off, so the unit slides backwards without turning.
            SetMoveRVO(true);
            EnableRotation = false;
            float force = GameManager.GameData.ImpactCurve.Evaluate(mImpactElapsedTime / mImpactTime) * mImpactForce;
            Move(mImpactDir.normalized * force);
        }

        /// <summary>
        /// Locks the RVO when movement is not wanted and ties EnableRotation to the same flag.
        /// Update calls this every frame, which is what keeps units still outside the moving
        /// states.
        /// </summary>
        public void SetMoveRVO(bool flag) {
            RVO.locked = !flag;
            EnableRotation = flag;
        }

        /// <summary>
        /// Restarts the 2-second window after which Update clears TakedDamage.
        /// </summary>
        public void ResetDamageCounter() {
            _damageElapsedTime = 0f;
        }

        /// <summary>
        /// Tears the unit down according to the end-of-fight situation. Buffs are cleared in every
        /// case, but only three of the cases release the visual and destroy the GameObject.
        /// </summary>
        public void Destroy(EDestroy type) {
            if (type == EDestroy.ContinuesWin) {
                Visual.Destroy();
                Data.BuffMgr.ClearBuff();
                // The data of every Party1 unit is passed to RemoveResources as the exception
                // list, alongside this unit's own data.
                List<UnitData> exceptUnit = new List<UnitData>();
                foreach (var unit in GameManager.BattleMgr.Party1) {
                    exceptUnit.Add(unit.Data);
                }
                ResourceCache.Instance.RemoveResources(this.Data, exceptUnit);
                UnityEngine.Object.Destroy(this.gameObject);
            }
            else if (type == EDestroy.ContinuesWinNoPartner) {
                Visual.Destroy();
                Data.BuffMgr.ClearBuff();
                // Same as ContinuesWin, except that the Player unit's data is left out of the
                // exception list.
                List<UnitData> exceptUnit = new List<UnitData>();
                foreach (var unit in GameManager.BattleMgr.Party1) {
                    if (unit != GameManager.BattleMgr.Player) {
                        exceptUnit.Add(unit.Data);
                    }
                }
                ResourceCache.Instance.RemoveResources(this.Data, exceptUnit);
                UnityEngine.Object.Destroy(this.gameObject);
            }
            else if (type == EDestroy.ContinuesLose) {
                // A loss skips resource release; only the visual, the buffs and the GameObject are
                // removed.
                Visual.Destroy();
                Data.BuffMgr.ClearBuff();
                UnityEngine.Object.Destroy(this.gameObject);
            }
            else if (type == EDestroy.Dead) {
                // A dead unit keeps its GameObject and visual. Buffs are cleared, the collider
                // hidden and the shine stopped, and for the player's unit the dash line UI is
                // turned off.
                Data.BuffMgr.ClearBuff();
                Visual.HideCollider();
                Visual.StopShine();
                if (mType == EType.Player) {
                    BattleUIManager.Instance.DashLine.Deactivate();
                }
            }
            else if (type == EDestroy.Victory) {
                // Victory hides the unit, returns the animator to idle with the attack and run
                // triggers reset, and hides the unit's UI.
                Data.BuffMgr.ClearBuff();
                this.gameObject.SetActive(false);
                Visual.Animator.Play("Base Layer.Idle");
                Visual.TriggerAttack(-1);
                Visual.TriggerRun(false);
                Visual.HideUI();
            }
        }

        /// <summary>
        /// Linear search by StateName. A miss logs an error and returns null, and the callers in
        /// this class cast and use the result directly, so every name requested must exist in
        /// mStates.
        /// </summary>
        public SState GetState(string stateName) {
            for (int i = 0; i < mStates.Count; i++) {
                if (mStates[i].StateName == stateName) {
                    return mStates[i];
                }
            }
            Debug.LogError("skill state didn't exit!: " + stateName, this.gameObject);
            return null;
        }

        /// <summary>
        /// True when the current state's name is a skill whose trigger type is Hold. A null result
        /// from GetSkillData gives false.
        /// </summary>
        public bool IsInHoldingSkillState() {
            SState state = this.GetState(mStateProcess.CurrentState);
            string skill = state.StateName;
            var sdata = this.Data.SkillMgr.GetSkillData(skill);
            if (sdata != null && sdata.DataPref.TriggerType == ESkillTrigger.Hold) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same lookup, with GetSkillData's second argument set to true, testing for ShortAttack.
        /// IEnemyTouch skips GroundClick skills while this returns true.
        /// </summary>
        public bool IsInComboSkillState() {
            SState state = this.GetState(mStateProcess.CurrentState);
            string skill = state.StateName;
            var sdata = this.Data.SkillMgr.GetSkillData(skill,true);
            if (sdata != null && sdata.DataPref.TriggerType == ESkillTrigger.ShortAttack) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handler registered in Init for every action state. It forwards the tick to the current
        /// SState's SStateUpdate and returns the name it reports to the StateProcess. When that
        /// name differs, ApplyParam(false) runs on the old state; this method calls neither
        /// SSInterruptedExit nor the new state's SStateEnter.
        /// </summary>
        public string StateDeliver(StateProcess owner) {
            SState curState = this.GetState(owner.CurrentState);
            string newState = curState.SStateUpdate(owner);
            if (newState != owner.CurrentState) {
                curState.ApplyParam(false);
            }
            return newState;
        }

        /// <summary>
        /// Picks a point range units from the target, off to one side of the line between them, and
        /// queues SMove toward it. It does nothing while already in SMove, so a run in progress is
        /// not re-rolled on every call.
        /// </summary>
        private void RunAround(float range) {
            if (mStateProcess.CurrentState == "SMove") {
                return;
            }

            Vector3 vec = VisualPos - this.CurTarget.Visual.transform.position;
            // Crossing up with the target-to-self vector gives a horizontal perpendicular, and a
            // coin flip picks the side. For example, self at (10,0,0) and target at the origin
            // give (0,0,-10), so range 20 aims at (0,0,-20) or (0,0,20).
            Vector3 tangent = Vector3.Cross(Vector3.up, vec);
            if (GameTool.CheckProbability(0.5f)) {
                tangent = -tangent;
            }
            Vector3 pos = this.CurTarget.Visual.transform.position + tangent.normalized * range;
            // If that side is out of bounds the opposite side is tried. If both are out, only a
            // warning is logged, and the clamp below pulls the point back inside.
            if (GameManager.BattleMgr.IsOutBound(pos)) {
                pos = this.CurTarget.Visual.transform.position - tangent.normalized * range;
                if (GameManager.BattleMgr.IsOutBound(pos)) {
                    Debug.LogWarning("RunAroundEnemy in corner:" + gameObject.name);
                }
            }
            BattleUIManager.Instance.DashLine.Activate(this, pos, Color.green);
            // The dash line shows the unclamped point; only the goal itself is clamped, relative
            // to the visual.
            pos = GameManager.BattleMgr.ClampInBounds(VisualPos, pos);
            this.GoalPos = pos;
            mGoalState = "SMove";
        }

        /// <summary>
        /// Prepares a GroundSlash skill for the auto pickers. A slash line of length 2r passes
        /// through the target, perpendicular to the line from this unit, with its direction chosen
        /// by a coin flip; r 6 gives a 12-unit line. StartPos, EndPos and the hit list are written
        /// onto the skill state, and GoalPos is set, but no state is requested here.
        /// </summary>
        private void DoGroundSlash(string goal, float r) {
            GoalPos = CurTarget.transform.position;

            Vector3 vec = this.CurTarget.transform.position - this.transform.position;
            Vector3 tangent = Vector3.Cross(Vector3.up, vec);
            if (GameTool.CheckProbability(0.5f)) {
                tangent = -tangent;
            }
            SkillBase bs = this.GetState(goal) as SkillBase;
            bs.StartPos = this.CurTarget.transform.position + tangent.normalized * r;
            bs.EndPos = this.CurTarget.transform.position - tangent.normalized * r;

            // The ray runs 4 units above the ground along the slash and only hits the unit layer,
            // ignoring triggers. Colliders whose visual shares this unit's tag are skipped, so
            // allies never end up in the list.
            Vector3 start = bs.StartPos + Vector3.up * 4f;
            Vector3 end = bs.EndPos + Vector3.up * 4f;
            Vector3 dir = end - start;

            List<UnitController> list = new List<UnitController>();

            RaycastHit[] raycastHit;
            Ray ray = new Ray(start, dir);
            raycastHit = Physics.RaycastAll(ray, dir.magnitude, 1 << GameDef.UnitLayer, QueryTriggerInteraction.Ignore);
            if (raycastHit != null && raycastHit.Length > 0) {
                for (int i = 0; i < raycastHit.Length; i++) {
                    var visual = raycastHit[i].collider.gameObject.GetComponent<UnitVisual>();
                    if (visual.tag == this.gameObject.tag) {
                        continue;
                    }
                    list.Add(visual.Controller);
                }
            }

            bs.Targets = list;
        }

        /// <summary>
        /// Automatic skill choice for prefab P1. It only writes _autoState (and _autoPos for aimed
        /// skills), which Update turns into the goal state in Player mode. SelfClick comes first
        /// unless BuffLightningAwake is active. While a combo is unfinished only ShortAttack is
        /// considered; otherwise the order depends on whether the target is beyond AtkRadius, and
        /// with nothing ready the unit circles at 20.
        /// </summary>
        public void DoAutoP1() {
            // No new choice is made while the unit is in Skill8.
            if (mStateProcess.CurrentState == "Skill8")
                return;
            Vector3 vec = this.CurTarget.transform.position - this.transform.position;

            string doSkill = string.Empty;

            if (!this.HasBuff("BuffLightningAwake")) {
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.SelfClick);

                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoState = doSkill;
                    ;
                    return;
                }
            }

            // While a combo is unfinished the method always returns here. It either continues with
            // ShortAttack or, if none is ready, waits without choosing anything.
            if (!Visual.ComboFinished) {

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                if (!string.IsNullOrEmpty(doSkill)) {
                    // CheckEnemyInAttackRadius with offset 1 decides between attacking in place
                    // and SChaseAttack, with the chase state's NextState set to that attack.
                    if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;
                    }
                }
                return;
            }

            // 大于半径
            if (vec.sqrMagnitude > Visual.AtkRadius * Visual.AtkRadius) {
                // With the target beyond AtkRadius (compared squared, so distance 12 against
                // radius 10 gives 144 > 100), the order is GroundClick, EnemySlash, Hold, then
                // ShortAttack, which chases when out of range.
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemySlash);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;
                    _autoState = doSkill;
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.Hold);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;
                    _autoState = doSkill;

                    SkillBase bs = this.GetState(_autoState) as SkillBase;
                    // IsAutoAction marks a Hold skill started by the picker; CheckHoldSkill clears
                    // it for holds started by touch.
                    bs.IsAutoAction = true;
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                if (!string.IsNullOrEmpty(doSkill)) {
                    if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;
                    }
                    return;
                }
            }
            else {
                // 小于半径
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                // Inside AtkRadius, ShortAttack is tried first, then EnemySlash, GroundClick and
                // Hold.
                if (!string.IsNullOrEmpty(doSkill)) {
                    if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;
                    }
                    return;
                }


                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemySlash);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;
                    _autoState = doSkill;
                    return;
                }


                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.Hold);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;
                    _autoState = doSkill;

                    SkillBase bs = this.GetState(_autoState) as SkillBase;
                    bs.IsAutoAction = true;
                    return;
                }


            }

            // Reached only when no skill was ready, because every ShortAttack block returns
            // whether it attacks or chases.
            RunAround(20f);

        }

        /// <summary>
        /// When the target is farther than len, queues SMove to a point len - 5 units from the
        /// target on this unit's side and returns true. For example, len 48 with the unit 60 units
        /// away moves it to 43 units from the target. A missing or dead target, or one already
        /// within len, returns false.
        /// </summary>
        bool CheckMoveToNear(float len) {
            if (this.CurTarget == null || this.CurTarget.IsDead) {
                return false;
            }
            Vector3 dvec = this.transform.position - this.CurTarget.Visual.transform.position;
            if (dvec.sqrMagnitude <= len * len) {
                return false;
            }
            Vector3 pos = this.CurTarget.Visual.transform.position + dvec.normalized * (len - 5f);
            GoalPos = pos;
            mGoalState = "SMove";
            BattleUIManager.Instance.DashLine.Activate(this, pos, Color.green);
            return true;
        }


        /// <summary>
        /// P2 has no distance split and no ShortAttack step. It tries SelfClick unless
        /// BuffSoulShield is active, then GroundSlash (slash radius 20), EnemyClick and GroundClick
        /// at any range. It then closes to within 48 units before considering Hold, and otherwise
        /// circles at 25. Nothing is chosen while in Skill4.
        /// </summary>
        public void DoAutoP2() {

            if (mStateProcess.CurrentState == "Skill4")
                return;

            string doSkill = string.Empty;

            if (!this.HasBuff("BuffSoulShield")) {
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.SelfClick);

                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoState = doSkill;
                    ;
                    return;
                }
            }

            doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundSlash);
            if (!string.IsNullOrEmpty(doSkill)) {
                DoGroundSlash(doSkill, 20f);
                _autoPos = CurTarget.Visual.transform.position;
                _autoState = doSkill;
                return;
            }

            doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemyClick);
            if (!string.IsNullOrEmpty(doSkill)) {
                _autoPos = CurTarget.Visual.transform.position;
                _autoState = doSkill;
                return;
            }

            doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
            if (!string.IsNullOrEmpty(doSkill)) {
                _autoPos = CurTarget.Visual.transform.position;

                _autoState = doSkill;
                return;
            }

            if (CheckMoveToNear(48)) {
                return;
            }

            doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.Hold);
            if (!string.IsNullOrEmpty(doSkill)) {
                _autoPos = CurTarget.Visual.transform.position;

                _autoState = doSkill;
                SkillBase bs = this.GetState(_autoState) as SkillBase;
                bs.IsAutoAction = true;
                return;
            }


            RunAround(25f);
        }

        /// <summary>
        /// Same structure as P1, with these differences: no choice while in Skill10, SelfClick
        /// blocked by BuffFireAwake, and an extra EnemySlash step ahead of everything else whenever
        /// SkillMgr.CheckSkill("Skill18", 2) passes.
        /// </summary>
        public void DoAutoP3() {
            if (mStateProcess.CurrentState == "Skill10")
                return;
            Vector3 vec = this.CurTarget.transform.position - this.transform.position;

            string doSkill = string.Empty;
            if (!this.HasBuff("BuffFireAwake")) {
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.SelfClick);

                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoState = doSkill;
                    ;
                    return;
                }
            }
            if (Data.SkillMgr.CheckSkill("Skill18", 2)) {
                // 如果可以，永远放出青岚破
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemySlash);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    return;
                }
            }

            // 正在连击
            if (Visual.Animator.GetInteger("Attack") > 0) {

                // Here a running combo is read from the animator's Attack integer being above
                // zero, not from Visual.ComboFinished.
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                if (!string.IsNullOrEmpty(doSkill)) {
                    if (GameTool.CheckEnemyInAttackRadius(this,CurTarget,1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;
                    }
                }
                return;
            }

            // 大于半径
            if (vec.sqrMagnitude > Visual.AtkRadius * Visual.AtkRadius) {
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemySlash);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;
                    _autoState = doSkill;
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.Hold);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;
                    _autoState = doSkill;

                    SkillBase bs = this.GetState(_autoState) as SkillBase;
                    bs.IsAutoAction = true;
                    return;
                }


                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                if (!string.IsNullOrEmpty(doSkill)) {
                    if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;
                    }
                    return;
                }
            }
            else {
                // 小于半径
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                if (!string.IsNullOrEmpty(doSkill)) {
                    if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;
                    }
                    return;
                }

                // The close branch here has no EnemySlash step; it goes ShortAttack, GroundClick,
                // Hold.
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.Hold);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;
                    _autoState = doSkill;

                    SkillBase bs = this.GetState(_autoState) as SkillBase;
                    bs.IsAutoAction = true;
                    return;
                }

            }

            RunAround(20f);
        }

        public void DoAutoP4() {

            // 如果正在大招，不输出任何技能
            if (mStateProcess.CurrentState == "Skill13")
                return;
            // Picker for P4. No choice is made in Skill13, and SelfClick is blocked by
            // BuffIceShield. Combo handling uses the animator's Attack integer, as in P3.
            Vector3 vec = this.CurTarget.transform.position - this.transform.position;

            string doSkill = string.Empty;

            if (!this.HasBuff("BuffIceShield")) {
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.SelfClick);

                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoState = doSkill;

                    return;
                }
            }

            // 正在连击
            if (Visual.Animator.GetInteger("Attack") > 0) {
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                if (!string.IsNullOrEmpty(doSkill)){
                    if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;
                    }
                }
               return;
            }

            // 大于半径
            if (vec.sqrMagnitude > Visual.AtkRadius * Visual.AtkRadius) {
                // Both distance branches start with GroundSlash (slash radius 6), so it always
                // takes priority over ShortAttack for P4.
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundSlash);
                if (!string.IsNullOrEmpty(doSkill)) {
                    DoGroundSlash(doSkill, 6f);
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    return;
                }

                // When far, after GroundClick the unit first closes to within 45 units before Hold
                // or ShortAttack are considered.
                if (CheckMoveToNear(45)) {
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.Hold);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;

                    SkillBase bs = this.GetState(_autoState) as SkillBase;
                    bs.IsAutoAction = true;
                    return;
                }


                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                if (!string.IsNullOrEmpty(doSkill)) {
                    if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;
                    }
                    return;
                }
            }
            else {
                // 小于半径

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundSlash);
                if (!string.IsNullOrEmpty(doSkill)) {
                    DoGroundSlash(doSkill, 6f);
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                if (!string.IsNullOrEmpty(doSkill)) {
                    if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;
                    }
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.Hold);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    SkillBase bs = this.GetState(_autoState) as SkillBase;
                    bs.IsAutoAction = true;
                    return;
                }


            }
            RunAround(25f);
        }

        public void DoAutoP5() {

            // 如果正在大招，不输出任何技能
            if (mStateProcess.CurrentState == "Skill27")
                return;
            // Picker for P5. No choice is made in Skill27, and SelfClick is blocked by
            // BuffLightningSword. The far order is GroundClick, EnemySlash, Hold, ShortAttack; the
            // close order is ShortAttack, EnemySlash, GroundClick, Hold. EnemySlash is skipped
            // while in Skill29.
            Vector3 vec = this.CurTarget.transform.position - this.transform.position;

            string doSkill = string.Empty;

            if (!this.HasBuff("BuffLightningSword")) {
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.SelfClick);

                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoState = doSkill;

                    return;
                }
            }

            // 正在连击
            if (Visual.Animator.GetInteger("Attack") > 0) {
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                if (!string.IsNullOrEmpty(doSkill)) {
                    if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;
                    }
                }
                return;
            }

            // 大于半径
            if (vec.sqrMagnitude > Visual.AtkRadius * Visual.AtkRadius) {
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;
                    _autoState = doSkill;
                    return;
                }

                if (mStateProcess.CurrentState != "Skill29") { // 放冲天刀时候不用释放青岚破
                    doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemySlash);
                    if (!string.IsNullOrEmpty(doSkill)) {
                        _autoPos = CurTarget.Visual.transform.position;
                        _autoState = doSkill;
                        return;
                    }
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.Hold);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    SkillBase bs = this.GetState(_autoState) as SkillBase;
                    bs.IsAutoAction = true;

                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                if (!string.IsNullOrEmpty(doSkill)) {
                    if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;
                    }
                    return;
                }
            }
            else {
                // 小于半径
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                if (!string.IsNullOrEmpty(doSkill)) {
                    if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                        _autoState = doSkill;
                        return;
                    }
                    else {
                        _autoState = "SChaseAttack";
                        SkillBase bs = this.GetState(_autoState) as SkillBase;
                        bs.NextState = doSkill;

                    }
                    return;
                }

                if (mStateProcess.CurrentState != "Skill29") {
                    doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemySlash);
                    if (!string.IsNullOrEmpty(doSkill)) {
                        _autoPos = CurTarget.Visual.transform.position;
                        _autoState = doSkill;
                        return;
                    }
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;
                    _autoState = doSkill;
                    return;
                }

                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.Hold);
                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoPos = CurTarget.Visual.transform.position;

                    _autoState = doSkill;
                    SkillBase bs = this.GetState(_autoState) as SkillBase;
                    bs.IsAutoAction = true;

                    return;
                }


            }
            RunAround(20f);
        }

        public void DoAutoP6() {
            if (mStateProcess.CurrentState == "Skill35")
                return;
            // Picker for P6, with no choice made in Skill35. Apart from the sphere check below
            // there is no distance split: SelfClick (unless BuffBloodAwake), GroundClick,
            // EnemyClick, GroundSlash (slash radius 14) and Hold are tried in that order, then the
            // unit circles at 25.
            string doSkill = string.Empty;

            // 多球融合优先
            if (CurTarget.Data.BuffMgr.HasBuff("BuffBloodSphere")) {
                // When the target carries BuffBloodSphere in the Connected state, EnemyClick and
                // then GroundSlash take priority over everything else, including SelfClick.
                var buff = CurTarget.Data.BuffMgr.GetBuff("BuffBloodSphere").Impl as BuffBloodSphere;
                if (buff.State == BuffBloodSphere.Sphere.EState.Connected) {
                    doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemyClick);
                    if (!string.IsNullOrEmpty(doSkill)) {
                        _autoPos = CurTarget.Visual.transform.position;

                        _autoState = doSkill;
                        return;
                    }

                    doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundSlash);
                    if (!string.IsNullOrEmpty(doSkill)) {
                        DoGroundSlash(doSkill, 14f);
                        _autoPos = CurTarget.Visual.transform.position;

                        _autoState = doSkill;
                        return;
                    }

                }
            }

            if (!this.HasBuff("BuffBloodAwake")) {
                doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.SelfClick);

                if (!string.IsNullOrEmpty(doSkill)) {
                    _autoState = doSkill;
                    return;
                }
            }
            doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
            if (!string.IsNullOrEmpty(doSkill)) {
                _autoPos = CurTarget.Visual.transform.position;
                _autoState = doSkill;
                return;
            }

            doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemyClick);
            if (!string.IsNullOrEmpty(doSkill)) {
                _autoPos = CurTarget.Visual.transform.position;
                _autoState = doSkill;
                return;
            }

            doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundSlash);
            if (!string.IsNullOrEmpty(doSkill)) {
                DoGroundSlash(doSkill, 14f);
                _autoPos = CurTarget.Visual.transform.position;
                _autoState = doSkill;
                return;
            }

            doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.Hold);
            if (!string.IsNullOrEmpty(doSkill)) {
                _autoPos = CurTarget.Visual.transform.position;
                _autoState = doSkill;

                SkillBase bs = this.GetState(_autoState) as SkillBase;
                bs.IsAutoAction = true;
                return;
            }
            RunAround(25f);
        }

        /// <summary>
        /// Retargets to the nearest unit with the enemy tag within 999 units when the target is
        /// missing or dead. The CurTarget setter ignores a null result, so the old target stays.
        /// The method stops if there is still no living target, and only prefabs P1 to P6 have a
        /// picker.
        /// </summary>
        public void DoAutoAction() {
            if (this.CurTarget == null || this.CurTarget.IsDead) {
                this.CurTarget = GameTool.FindNearestUnitInRange(this, this.EnemyTag, 999f);
            }

            if (this.CurTarget == null || this.CurTarget.IsDead) {
                return;
            }

            if (Data.PrefId == "P1") {
                DoAutoP1();
            }
            else if (Data.PrefId == "P2") {
                DoAutoP2();
            }
            else if (Data.PrefId == "P3") {
                DoAutoP3();
            }
            else if (Data.PrefId == "P4") {
                DoAutoP4();
            }
            else if (Data.PrefId == "P5") {
                DoAutoP5();
            }
            else if (Data.PrefId == "P6") {
                DoAutoP6();
            }
        }

        /// <summary>
        /// Input state entered after CheckHoldSkill has queued a Hold skill. It stays here until
        /// the touch ends, then hides the drag UI and returns to INormal.
        /// </summary>
        public string IHold(StateProcess owner) {
            GameTouch gameTouch = BattleInputManager.CurTouch();

            if (gameTouch.TouchPhase == ETouchPhase.Ended) {
                BattleUIManager.Instance.MegaDrag.Deactivate();
                return "INormal";
            }
            else {
                return "IHold";
            }
        }

        /// <summary>
        /// Waits for a touch to begin and routes it by what was touched: the player unit, a living
        /// Party2 unit or the ground. A touch on a dead enemy, or of any other type, stays in
        /// INormal.
        /// </summary>
        public string INormal(StateProcess owner) {
            GameTouch gameTouch = BattleInputManager.CurTouch();

            if (gameTouch.TouchPhase == ETouchPhase.Began) {
                if (gameTouch.TouchType == ETouchType.Player) {
                    return "IPlayerTouch";
                }
                else if (gameTouch.TouchType == ETouchType.Party2 && (!gameTouch.TouchedUnit.IsDead)) {
                    return "IEnemyTouch";
                }
                else if (gameTouch.TouchType == ETouchType.Ground) {
                    return "IGroundTouch";
                }
            }
            return "INormal";
        }

        /// <summary>
        /// Handles a touch that began on the player unit until it is released, becomes a long press
        /// or turns into a drag.
        /// </summary>
        public string IPlayerTouch(StateProcess owner) {

            GameTouch gameTouch = BattleInputManager.CurTouch();

            if (gameTouch.TouchPhase == ETouchPhase.Ended) {
                BattleUIManager.Instance.MegaDrag.Deactivate();

                Vector3 distance = gameTouch.CurGroundTouchedPos - gameTouch.StartGroundTouchPos;
                // A tap lasts under 0.4 s, drifts under about 3.2 ground units (squared 10) and
                // has a screen speed below HOLD_TIME. A small touch fires a ready SelfClick skill
                // at the touch point. Otherwise, if screen movement stayed within SWIPE_DELTA, the
                // unit moves to the touch point. Every release returns to INormal.
                if (gameTouch.PressedTime < (0.4f) && distance.sqrMagnitude < 10 && gameTouch.ScreenMoveSpeed < (HOLD_TIME)) {
                    if (gameTouch.IsSmallTouched) {
                        string doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.SelfClick);

                        if (!string.IsNullOrEmpty(doSkill)) {
                            mGoalPos = gameTouch.CurGroundTouchedPos;
                            mGoalState = doSkill;
                            return "INormal";
                        }
                    }

                    if ((!gameTouch.IsSmallTouched) && (gameTouch.MovedPos.sqrMagnitude < (SWIPE_DELTA * SWIPE_DELTA))) {
                        DoMove();
                    }
                }

                return "INormal";
            }

            // While the finger is down, a long press can start a Hold skill first. Otherwise,
            // movement turns the gesture into a drag unless it is still a small touch on the
            // player.
            if (CheckHoldSkill()) {
                return "IHold";
            }

            if ((gameTouch.TouchType != ETouchType.Player || !gameTouch.IsSmallTouched) && BattleInputManager.Moved) {
                return "IPlayerDrag";
            }


            return "IPlayerTouch";
        }

        /// <summary>
        /// Handles a touch that began on an enemy. The Hold check runs before release handling, so
        /// a long press starts a Hold skill instead of an attack.
        /// </summary>
        public string IEnemyTouch(StateProcess owner) {
            GameTouch gameTouch = BattleInputManager.CurTouch();

            if (CheckHoldSkill()) {
                return "IHold";
            }

            if (gameTouch.TouchPhase == ETouchPhase.Ended) {
                // On release, a slash takes priority. A GroundSlash skill receives the slash
                // start, end and slashed units; without one, an EnemySlash skill targets
                // SlashedParty2Unit.
                if (gameTouch.Slashed) {
                    string goal = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundSlash);
                    if (!string.IsNullOrEmpty(goal)) {
                        mGoalPos = gameTouch.CurGroundTouchedPos;
                        mGoalState = goal;

                        SkillBase bs = this.GetState(goal) as SkillBase;
                        bs.StartPos = gameTouch.StartGroundTouchPos;
                        bs.EndPos = gameTouch.CurGroundTouchedPos;
                        bs.Targets = gameTouch.SlashedParty2Units;

                        return "INormal";
                    }

                    if (gameTouch.SlashedParty2Unit != null) {
                        goal = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemySlash);
                        if (!string.IsNullOrEmpty(goal)) {
                            this.CurTarget = gameTouch.SlashedParty2Unit;
                            mGoalState = goal;
                            return "INormal";
                        }
                    }
                }

                // A plain tap on an enemy retargets it, then tries ShortAttack (attacking in
                // place, or chasing with a red dash line), EnemyClick, and GroundClick unless
                // mid-combo.
                if (gameTouch.TouchType == ETouchType.Party2) {
                    CurTarget = gameTouch.TouchedUnit;
                    if (!CurTarget.IsDead) {
                        string goal = Data.SkillMgr.CheckDoSkill(ESkillTrigger.ShortAttack);
                        if (!string.IsNullOrEmpty(goal)) {
                            if (GameTool.CheckEnemyInAttackRadius(this, CurTarget, 1)) {
                                mGoalState = goal;
                                return "INormal";
                            }
                            else {
                                mGoalState = "SChaseAttack";
                                SkillBase bs = this.GetState(mGoalState) as SkillBase;
                                bs.NextState = goal;
                                BattleUIManager.Instance.DashLine.Activate(this, gameTouch.TouchedUnit.transform.position,Color.red, CurTarget);
                            }

                            return "INormal";
                        }

                        goal = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemyClick);
                        if (!string.IsNullOrEmpty(goal)) {
                            mGoalPos = gameTouch.CurGroundTouchedPos;
                            mGoalState = goal;
                            return "INormal";
                        }

                        if (!IsInComboSkillState()) {
                            goal = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
                            if (!string.IsNullOrEmpty(goal)) {
                                mGoalPos = gameTouch.CurGroundTouchedPos;
                                mGoalState = goal;
                                return "INormal";
                            }
                        }

                        // If no skill is ready, tapping a different enemy than last time moves
                        // toward the touch point. The first tapped enemy is only remembered.
                        if (_lastClickedEnemy != null && _lastClickedEnemy != CurTarget) {
                            DoMove();
                        }
                        _lastClickedEnemy = CurTarget;
                    }

                }

                return "INormal";
            }

            return "IEnemyTouch";
        }

        /// <summary>
        /// Queues the PlayerDash skill when one is ready, aimed from the unit toward the current
        /// touch point, and returns whether a dash was queued.
        /// </summary>
        protected bool DoDash() {
            GameTouch gameTouch = BattleInputManager.CurTouch();
            string doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.PlayerDash);
            if (!string.IsNullOrEmpty(doSkill)) {
                SkillBase bs = this.GetState(doSkill) as SkillBase;
                bs.Dir = gameTouch.CurGroundTouchedPos - this.transform.position;
                mGoalState = doSkill;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Queues SMove to the touch point with a green dash line. It is ignored while in Skill5,
        /// so a dash in progress is not replaced by a move.
        /// </summary>
        protected void DoMove() {
            if (State.CurrentState == "Skill5")
                return;
            GameTouch gameTouch = BattleInputManager.CurTouch();

            BattleUIManager.Instance.DashLine.Activate(this, gameTouch.CurGroundTouchedPos, Color.green);
            GoalPos = gameTouch.CurGroundTouchedPos;
            mGoalState = "SMove";
        }

        /// <summary>
        /// Detects a long press that should start a Hold skill. The press must last longer than
        /// HOLD_TIME (0.2 s), or 0.28 s while a ShortAttack combo skill is current, and must move
        /// less than SWIPE_DELTA.
        /// </summary>
        protected bool CheckHoldSkill() {
            GameTouch gameTouch = BattleInputManager.CurTouch();

            float holdTime = HOLD_TIME;
            var sdata = this.Data.SkillMgr.GetSkillData(mStateProcess.CurrentState,true);
            if (sdata!=null && sdata.DataPref.TriggerType == ESkillTrigger.ShortAttack ) {
                holdTime = 0.28f;
            }

            if (gameTouch.TouchPhase == ETouchPhase.Touching && (gameTouch.PressedTime > (holdTime)) && (gameTouch.MovedPos.sqrMagnitude < (SWIPE_DELTA * SWIPE_DELTA))) {
                string doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.Hold);

                // A Hold skill is queued only when one is ready and SState.Interruptable returns
                // false for the current state name. IsAutoAction is set to false here, whereas the
                // auto pickers set it to true.
                if (!(string.IsNullOrEmpty(doSkill)) && (!SState.Interruptable(mStateProcess.CurrentState))) {
                    mGoalPos = gameTouch.CurGroundTouchedPos;
                    mGoalState = doSkill;
                    SkillBase bs = this.GetState(doSkill) as SkillBase;
                    bs.IsAutoAction = false;
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Handles a touch that began on the ground, with the same long-press and slash handling as
        /// IEnemyTouch.
        /// </summary>
        public string IGroundTouch(StateProcess owner) {
            GameTouch gameTouch = BattleInputManager.CurTouch();

            if (CheckHoldSkill()) {
                return "IHold";
            }

            if (gameTouch.TouchPhase == ETouchPhase.Ended) {
                if (gameTouch.Slashed) {
                    string goal = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundSlash);
                    if (!string.IsNullOrEmpty(goal)) {
                        mGoalPos = gameTouch.CurGroundTouchedPos;
                        mGoalState = goal;

                        SkillBase bs = this.GetState(goal) as SkillBase;
                        bs.StartPos = gameTouch.StartGroundTouchPos;
                        bs.EndPos = gameTouch.CurGroundTouchedPos;
                        bs.Targets = gameTouch.SlashedParty2Units;
                        return "INormal";
                    }

                    if (gameTouch.SlashedParty2Unit != null) {
                        goal = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemySlash);
                        if (!string.IsNullOrEmpty(goal)) {
                            this.CurTarget = gameTouch.SlashedParty2Unit;
                            mGoalState = goal;
                            return "INormal";
                        }
                    }
                }


                // A short, still tap (under 0.4 s and within SWIPE_DELTA) moves the unit. A double
                // click then also tries a dash; DoDash writes mGoalState after DoMove, so a
                // successful dash replaces the move request.
                if (gameTouch.MovedPos.sqrMagnitude < (SWIPE_DELTA * SWIPE_DELTA) && gameTouch.PressedTime < (0.4f)) {
                    DoMove();
                }

                if (gameTouch.IsDoubleClicked) {
                    if (DoDash()) {
                        BattleUIManager.Instance.DashLine.Activate(this, gameTouch.CurGroundTouchedPos, Color.yellow);
                        return "INormal";
                    }
                    else {
                        // Without a ready dash, the yellow line is still drawn, with a null target
                        // and the final flag set to true.
                        BattleUIManager.Instance.DashLine.Activate(this, gameTouch.CurGroundTouchedPos, Color.yellow,null,true);
                    }
                }

                return "INormal";
            }

            return "IGroundTouch";
        }

        /// <summary>
        /// Handles release after a drag that started on the player unit. The input state always
        /// returns to INormal on release.
        /// </summary>
        public string IPlayerDrag(StateProcess owner) {
            GameTouch gameTouch = BattleInputManager.CurTouch();
            if (gameTouch.TouchPhase == ETouchPhase.Ended) {

                // A ground drag longer than 8 units (squared 64) fires a GroundClick skill 8 units
                // from the visual along the drag direction. For example, a drag from (0,0,0) to
                // (20,0,0) aims 8 units along +x.
                if (gameTouch.MovedGroundPos.sqrMagnitude > 8 * 8) {

                    string goal = Data.SkillMgr.CheckDoSkill(ESkillTrigger.GroundClick);
                    if (!string.IsNullOrEmpty(goal)) {
                        var dv = gameTouch.CurGroundTouchedPos - gameTouch.StartGroundTouchPos;
                        GoalPos = this.Visual.transform.position + dv.normalized * 8;
                        mGoalState = goal;

                        return "INormal";
                    }
                }

                string doSkill = string.Empty;
                // Otherwise, a ready EnemySlash skill targets the enemy the drag crossed.
                if (gameTouch.SlashedParty2Unit != null) {
                    doSkill = Data.SkillMgr.CheckDoSkill(ESkillTrigger.EnemySlash);
                    if (!string.IsNullOrEmpty(doSkill)) {
                        this.CurTarget = gameTouch.SlashedParty2Unit;
                        mGoalState = doSkill;
                        return "INormal";
                    }
                }

                return "INormal";
            }

            return "IPlayerDrag";
        }

        /// <summary>
        /// True for SDead, SStunned, SFreezed, SHurtContinuous and SHurt. The behaviour tasks below
        /// fail or finish when this is true for the current state.
        /// </summary>
        public bool Interruptable(string state) {
            if (state == "SDead" || state == "SStunned" || state == "SFreezed" || state == "SHurtContinuous" || state == "SHurt") {
                return true;
            }
            return false;
        }


        /** Enemy being targeted. */
        protected UnitController _enemy;
        protected Vector3 _destination;
        /** Panda behaviour component of this entity. */
        private Panda.PandaBehaviour _pb;
        /// <summary>
        /// Seconds accumulated by Update since Init reset it.
        /// </summary>
        protected float _elapsedTime;
        /// <summary>
        /// Cleared when a hit switches the unit into SHurt, and by Update once the window started
        /// by ResetDamageCounter passes 2 seconds.
        /// </summary>
        public float TakedDamage;
        /// <summary>
        /// NoSkillTime and DisabledTime only grow outside Normal battle mode; Update decides when.
        /// </summary>
        public float NoSkillTime;
        public float DisabledTime;
        /// <summary>
        /// Set by Block to the unit whose hit was blocked.
        /// </summary>
        public UnitController CurAttacker;

        /// <summary>
        /// Result of the DoAutoP pickers. Update copies it into the goal and clears it, but only in
        /// Player mode.
        /// </summary>
        protected Vector3 _autoPos;
        protected string _autoState = string.Empty;
        /// <summary>
        /// HOLD_TIME serves three roles: the seconds threshold for a long press, the screen-speed
        /// limit for a tap in IPlayerTouch, and a factor in ReduceHp's explosion test.
        /// </summary>
        public const float HOLD_TIME = 0.2f;
        /// <summary>
        /// SWIPE_DELTA is compared against squared screen movement, so 140 stands for 19600.
        /// </summary>
        public const float SWIPE_DELTA = 140f;
        /// <summary>
        /// Enemy tapped last in IEnemyTouch, used to decide whether a tap on a different enemy
        /// should move the unit.
        /// </summary>
        protected UnitController _lastClickedEnemy;
        /// <summary>
        /// Input state machine built in Init. Update ticks it only in Player mode when no auto
        /// skill is queued.
        /// </summary>
        protected StateProcess mInputStateProcess = new StateProcess(false);
        /// <summary>
        /// Latch set by Wander when the unit is disrupted. Every later Wander fails at once until
        /// Init clears it.
        /// </summary>
        protected bool _attacked;
        /// <summary>
        /// When set, InDangerArea reports danger regardless of buffs or nearby states; Init clears
        /// it.
        /// </summary>
        public bool WarningFlag;
        /// <summary>
        /// One-shot latch for CheckDoSkillOnce, cleared only by Init.
        /// </summary>
        protected bool _specialSkillTriggered;
        /// <summary>
        /// _checkTime and _goalChanged are shared by every task that calls _AutoAvoidStuck and are
        /// reset whenever such a task starts.
        /// </summary>
        private float _checkTime;
        private bool _goalChanged;

        /// <summary>
        /// Looks up the PandaBehaviour component once and caches it; Update enables and disables it
        /// depending on the mode.
        /// </summary>
        public Panda.PandaBehaviour PB {
            get {
                if (_pb == null) {
                    _pb = this.GetComponent<Panda.PandaBehaviour>();
                }
                return _pb;
            }
        }

        public UnitController Enemy {
            get {
                return _enemy;
            }
            set {
                _enemy = value;
            }
        }

        /// <summary>
        /// Succeeds while the behaviour-tree enemy exists and is alive. _enemy is separate from
        /// CurTarget, and the tasks that act copy it across.
        /// </summary>
        [Panda.Task]
        bool HasEnemy() {
            return (_enemy != null && !_enemy.IsDead);
        }

        /// <summary>
        /// Tries a random re-pick (ChangeEnemy type 0). It succeeds if the resulting enemy, new or
        /// unchanged, is alive and not in None mode.
        /// </summary>
        [Panda.Task]
        bool AcquireEnemy(float dist) {
            ChangeEnemy(0);
            if (_enemy!=null && _enemy.mMode != EMode.None && !_enemy.IsDead) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as above, but with the given ChangeEnemy type.
        /// </summary>
        [Panda.Task]
        bool AcquireEnemy(float dist, int type) {
            ChangeEnemy(type);
            if (_enemy != null && _enemy.mMode != EMode.None && !_enemy.IsDead) {
                return true;
            }
            return false;
        }
       

        /// <summary>
        /// Prefers the first AI-controlled opponent (type 1). If _enemy is still null afterwards,
        /// it falls back to the nearest unit with the enemy tag within dist. It succeeds whenever
        /// _enemy ends up non-null.
        /// </summary>
        [Panda.Task]
        bool AcquireEnemy2(float dist) {
            ChangeEnemy(1);
            if (_enemy != null) {
                return true;
            }

            _enemy = GameTool.FindNearestUnitInRange(this, EnemyTag, dist);
            if (_enemy != null) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps running until interval seconds after it started, with the start time kept in the
        /// task's item. It then succeeds if ChangeEnemy switched to a different enemy and fails
        /// otherwise.
        /// </summary>
        [Panda.Task]
        void AutoChangeEnemy(float interval, int type) {
            Panda.Task t = Panda.Task.current;
            if (t.isStarting) {
                t.item = Time.time;
            }

            float elapsed = Time.time - (float)Panda.Task.current.item;
            if (elapsed > interval) {
                if (ChangeEnemy(type)) {
                    t.Succeed();
                }
                else {
                    t.Fail();
                }
            }
        }

        /// <summary>
        /// Picks the first opposing unit whose BuffBloodSphere reports IsConnected. If none does,
        /// it fails and leaves _enemy unchanged.
        /// </summary>
        [Panda.Task]
        bool ChangeEnemyWhoHasBuff(string buff) {
            List<UnitController> listUnits = (gameObject.tag == GameDef.Party1Tag) ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;
            for (int i = 0; i < listUnits.Count; i++) {
                if (listUnits[i].Data.BuffMgr.HasBuff("BuffBloodSphere")) {
                    var buff1 = listUnits[i].Data.BuffMgr.GetBuff("BuffBloodSphere");
                    BuffBloodSphere iBuff = buff1.Impl as BuffBloodSphere;
                    if (iBuff.IsConnected) {
                        _enemy = listUnits[i];
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Linear membership test against TANKE.
        /// </summary>
        public bool IsTank(string prefId) {
            for (int i = 0;i< TANKE.Length;i++) {
                if (TANKE[i] == prefId) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Changes _enemy and returns true only when it actually changed, with one exception: an
        /// empty opposing party returns true and leaves _enemy untouched. Type 0 picks at random,
        /// type 1 by control type and type 2 avoids tanks; any other type returns false.
        /// </summary>
        [Panda.Task]
        bool ChangeEnemy(int type) {
            if (type == 0) {
                List<UnitController> listUnits = (gameObject.tag == GameDef.Party1Tag) ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;
                if (listUnits.Count == 0)
                    return true;
                // Type 0 draws a random opponent. The pick is refused if it is the current enemy
                // or, on this first draw only, if it is in None mode.
                int index = UnityEngine.Random.Range(0, listUnits.Count);
                if (_enemy == listUnits[index]) {
                    return false;
                }

                if (listUnits[index].mMode == EMode.None) {
                    return false;
                }
                // 其他单位，无仇恨的优先
                if (listUnits.Count > 1) {

                    // If another unit of this party already has the drawn opponent as its
                    // CurTarget, one fresh random index is drawn. That new draw may land on the
                    // same or another targeted unit and is not checked for None mode.
                    List<UnitController> hostEnemyUnits = (gameObject.tag == GameDef.Party1Tag) ? GameManager.BattleMgr.Party1 : GameManager.BattleMgr.Party2;
                    for (int i = 0; i < hostEnemyUnits.Count; i++) {
                        if (hostEnemyUnits[i] == this) {
                            continue;
                        }
                        if (hostEnemyUnits[i].CurTarget == listUnits[index]) {
                            index = UnityEngine.Random.Range(0, listUnits.Count);
                            break;
                        }
                    }
                }

                if (_enemy == listUnits[index]) {
                    return false;
                }

                _enemy = listUnits[index];
                return true;
            }
            // 按优先级选择target
            else if (type == 1) {
                List<UnitController> listUnits = (gameObject.tag == GameDef.Party1Tag) ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;
                if (listUnits.Count == 0)
                    return true;
                // Type 1 takes the first opponent with ControlType AI, or the first in the list if
                // none is. The pick is refused when it is unchanged or in None mode.
                UnitController target = listUnits[0];
                for (int i = 0; i < listUnits.Count; i++) {
                    if (listUnits[i].ControlType == UnitController.EType.AI) {
                        target = listUnits[i];
                        break;
                    }
                }
                if (target == _enemy) {
                    return false;
                }

                if (target.mMode == EMode.None) {
                    return false;
                }

                _enemy = target;
                return true;
            }
            else if (type == 2) { //仇恨
                List<UnitController> listUnits = (gameObject.tag == GameDef.Party1Tag) ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;
                if (listUnits.Count == 0)
                    return true;

                UnitController temp = null;
                // Type 2 keeps overwriting temp, so it ends on the last living opponent whose
                // PrefId is not in TANKE. For example, [a tank, unit A, unit B] gives unit B.
                for (int i = 0;i < listUnits.Count;i++) {
                    if (IsTank(listUnits[i].Data.PrefId) || listUnits[i].IsDead) {
                        continue;
                    }
                    temp = listUnits[i];
                }

                // With no such opponent, a random one is used, which may be dead or a tank.
                if (temp == null) {
                    int index = UnityEngine.Random.Range(0, listUnits.Count);
                    temp = listUnits[index];
                }

                if (temp == _enemy) {
                    return false;
                }
                _enemy = temp;
                return true;
            }

            return false;
        }

        [Panda.Task]
        bool EnemyInAttackRange(float p) {
            if (GameTool.CheckEnemyInAttackRadius(this, _enemy, p))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Distance between the visuals is compared squared, and the enemy's RVO radius only widens
        /// the upper bound. For example, min 5, max 10 and radius 2 succeed for distances from 5 to
        /// 12.
        /// </summary>
        [Panda.Task]
        bool EnemyInRange(float min, float max) {
            max += _enemy.RVO.radius;
            float dist = (_enemy.VisualPos - this.VisualPos).sqrMagnitude;
            return (dist >= min * min && dist <= max * max);
        }

        /// <summary>
        /// Uses controller positions, not visuals, and succeeds at min or beyond.
        /// </summary>
        [Panda.Task]
        bool EnemyOutRange(float min) {
            float dist = (_enemy.transform.position - this.transform.position).sqrMagnitude;
            return (dist >= min * min);
        }

        [Panda.Task]
        bool HasBuff(string buff) {
            return Data.BuffMgr.HasBuff(buff);
        }

        /// <summary>
        /// DANGER_BUFF and DANGER_STATE are the lists InDangerArea checks.
        /// </summary>
        public string[] DANGER_BUFF = new string[] { "BuffBleeding", "BuffFreezeSphere" };
        public string[] DANGER_UNIT = new string[] { "E14", "E20", "E34", "E31", "E32","P21" };
        public string[] DANGER_STATE = new string[] { "Skill43", "Skill66", "Skill53" };

        /// <summary>
        /// True when the unit carries a listed buff, when WarningFlag is set, or when an opponent
        /// within 15 units (controller positions, squared 225) is in a listed state.
        /// </summary>
        [Panda.Task]
        bool InDangerArea() {
            for (int i = 0; i < DANGER_BUFF.Length; i++) {
                if (HasBuff(DANGER_BUFF[i])) {
                    return true;
                }
            }

            if (WarningFlag) {
                return true;
            }

            List<UnitController> hostEnemyUnits = (gameObject.tag == GameDef.Party1Tag) ? GameManager.BattleMgr.Party2 : GameManager.BattleMgr.Party1;
            for (int i = 0; i < hostEnemyUnits.Count; i++) {
                if ((hostEnemyUnits[i].transform.position - this.transform.position).sqrMagnitude < 15 * 15) {
                    for (int j = 0; j < DANGER_STATE.Length; j++) {
                        if (DANGER_STATE[j] == hostEnemyUnits[i].mStateProcess.CurrentState) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps a slot index to that skill's PrefId in SkillList; an index past the end of the list
        /// throws.
        /// </summary>
        [Panda.Task]
        bool CheckSkill(int index) {
            string name = this.Data.SkillMgr.SkillList[index].PrefId;
            return CheckSkill(name);
        }

        /// <summary>
        /// Succeeds when that slot's gauge is below count, for example gauge 1 with count 2.
        /// </summary>
        [Panda.Task]
        bool SkillLessThan(int index, int count) {
            SkillData skillData = this.Data.SkillMgr.SkillList[index];
            return skillData.CurGauge<count;
        }

        [Panda.Task]
        void CheckDoSkill(int index) {
            string name = this.Data.SkillMgr.SkillList[index].PrefId;
            CheckDoSkill(name);
        }

        /// <summary>
        /// Like CheckDoSkill, but fires at most once per Init. The latch is set on the first real
        /// attempt, before the state change, so even a refused change uses it up.
        /// </summary>
        [Panda.Task]
        void CheckDoSkillOnce(string skill) {
            Panda.Task t = Panda.Task.current;
            if (t.isStarting) {
                if (!this.CheckSkill(skill)) {
                    t.Fail();
                    return;
                }
                if (_specialSkillTriggered) {
                    t.Fail();
                    return;
                }
                _specialSkillTriggered = true;
                if (this.State.CurrentState == skill) {

                    t.Succeed();
                    return;
                }
                this.GoalPos = _enemy.transform.position;
                CurTarget = _enemy;
                if (!this.ChangeStateImmediately(skill)) {
                    t.Fail();
                    return;
                }
            }

            // After the first tick, the task keeps running while the skill state lasts and
            // succeeds once the unit has left it.
            if (!t.isStarting && this.State.CurrentState != skill) {
                t.Succeed();
                return;
            }
        }

        /// <summary>
        /// On its first tick it fails if the skill is unavailable, succeeds at once if the unit is
        /// already in it, and otherwise aims at _enemy and switches immediately, failing if the
        /// switch is refused. Later ticks run until the skill state ends.
        /// </summary>
        [Panda.Task]
        void CheckDoSkill(string skill) {
            Panda.Task t = Panda.Task.current;
            if (t.isStarting) {
                if (!this.CheckSkill(skill)) {
                    t.Fail();
                    return;
                }

                if (this.State.CurrentState == skill) {

                    t.Succeed();
                    return;
                }
                this.GoalPos = _enemy.transform.position;
                CurTarget = _enemy;
                if (!this.ChangeStateImmediately(skill)) {
                    t.Fail();
                    return;
                }
            }

            if (!t.isStarting && this.State.CurrentState != skill) {
                t.Succeed();
                return;
            }
        }
        /// <summary>
        /// Being in the skill's state counts as available, so tasks that check again while the
        /// skill runs keep passing.
        /// </summary>
        [Panda.Task]
        bool CheckSkill(string skill) {
            
            if (this.State.CurrentState == skill) {
                return true;
            }

            return Data.SkillMgr.CheckSkill(skill);
        }

        [Panda.Task]
        void DoSkill(int index) {
            string name = this.Data.SkillMgr.SkillList[index].PrefId;
            DoSkill(name);
        }

        /// <summary>
        /// Switches without any availability check. GoalPos and CurTarget follow _enemy on every
        /// tick, and while the unit is still in the state, each tick's ChangeStateImmediately with
        /// the same name takes the SStateReset path.
        /// </summary>
        [Panda.Task]
        void DoSkill(string name) {
            this.GoalPos = _enemy.transform.position;
            CurTarget = _enemy;
            Panda.Task t = Panda.Task.current;
            if (!t.isStarting && this.State.CurrentState != name) {
                t.Succeed();
                return;
            }
            this.ChangeStateImmediately(name);
        }

        /// <summary>
        /// Compares PHPOri, not PHP, with p.
        /// </summary>
        [Panda.Task]
        bool CheckHPUnder(float p) {
            if (this.Data.PHPOri < p) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the first ally within dist (matched by this unit's tag) whose PHP is at or below
        /// php, stores it as mTeamTarget, and then starts the skill the same way CheckDoSkill does.
        /// It fails if no such ally exists.
        /// </summary>
        [Panda.Task]
        void CheckDoHealingSkill(int index, float dist, float php) {
            string skill = this.Data.SkillMgr.SkillList[index].PrefId;
            Panda.Task t = Panda.Task.current;
            if (t.isStarting) {
                if (!this.CheckSkill(skill)) {
                    t.Fail();
                    return;
                }

                List<UnitController> listUnits = GameTool.GetPartiesInRadius(gameObject.tag, this.transform.position, dist);
                bool found = false;
                for (int i = 0; i < listUnits.Count; i++) {
                    if (listUnits[i].Data.PHP <= php) {
                        this.mTeamTarget = listUnits[i];
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    t.Fail();
                    return;
                }


                if (this.State.CurrentState == skill) {
                     t.Succeed();
                     return;
                }
                if (!this.ChangeStateImmediately(skill)) {
                    t.Fail();
                    return;
                }
            }
            if (!t.isStarting && this.State.CurrentState != skill) {
                t.Succeed();
                return;
            }
        }

        [Panda.Task]
        void CheckDoSummonSkill(int index, float dist) {
            string skill = this.Data.SkillMgr.SkillList[index].PrefId;
            Panda.Task t = Panda.Task.current;
            if (t.isStarting) {
                if (!this.CheckSkill(skill)) {
                    t.Fail();
                    return;
                }

                // FindUnitNearbyPos writes a position near _enemy straight into mGoalPos, starting
                // from a random whole-degree angle from 0 to 359. The task fails if no position is
                // found.
                bool found = GameTool.FindUnitNearbyPos(_enemy, out this.mGoalPos, UnityEngine.Random.Range(0, 360), 15f, dist);
                if (!found) {
                    t.Fail();
                    return;
                }

                if (this.State.CurrentState == skill) {
                    t.Succeed();
                    return;
                }
                if (!this.ChangeStateImmediately(skill)) {
                    t.Fail();
                    return;
                }
            }
            if (!t.isStarting && this.State.CurrentState != skill) {
                t.Succeed();
                return;
            }
        }

        /// <summary>
        /// Same slash setup as DoGroundSlash, but aimed at _enemy and applied at once through
        /// ChangeStateImmediately instead of a queued goal. Radius is half the slash length.
        /// </summary>
        [Panda.Task]
        void CheckDoGroundSlashSkill(int index, float radius) {
            string skill = this.Data.SkillMgr.SkillList[index].PrefId;
            Panda.Task t = Panda.Task.current;
            if (t.isStarting) {
                if (!this.CheckSkill(skill)) {
                    t.Fail();
                    return;
                }

                this.GoalPos = _enemy.transform.position;
                CurTarget = _enemy;

                Vector3 vec = this.CurTarget.transform.position - this.transform.position;
                Vector3 tangent = Vector3.Cross(Vector3.up, vec);
                if (GameTool.CheckProbability(0.5f)) {
                    tangent = -tangent;
                }

                SkillBase bs = this.GetState(skill) as SkillBase;

                bs.StartPos = _enemy.transform.position + tangent.normalized * radius;
                bs.EndPos = _enemy.transform.position - tangent.normalized * radius;

                Vector3 start = bs.StartPos + Vector3.up * 4f;
                Vector3 end = bs.EndPos + Vector3.up * 4f;
                Vector3 dir = end - start;
                List<UnitController> list = new List<UnitController>();
                RaycastHit[] raycastHit;
                Ray ray = new Ray(start, dir);
                raycastHit = Physics.RaycastAll(ray, dir.magnitude, 1 << GameDef.UnitLayer, QueryTriggerInteraction.Ignore);
                if (raycastHit != null && raycastHit.Length > 0) {
                    for (int i = 0; i < raycastHit.Length; i++) {
                        var visual = raycastHit[i].collider.gameObject.GetComponent<UnitVisual>();
                        if (visual.tag == this.gameObject.tag) {
                            continue;
                        }
                        list.Add(visual.Controller);
                    }
                }
                bs.Targets = list;
                
                if (!this.ChangeStateImmediately(skill)) {
                    t.Fail();
                    return;
                }
            }

            if (!t.isStarting && this.State.CurrentState != skill) {
                t.Succeed();
                return;
            }
        }
        /// <summary>
        /// Keeps requesting SIdle and turning toward _enemy until duration seconds have passed
        /// since the task started. It fails immediately whenever the unit is dead, stunned, frozen
        /// or hurt.
        /// </summary>
        [Panda.Task]
        public void WaitInIdle(float duration) {
            Panda.Task t = Panda.Task.current;

            if (this.Interruptable(State.CurrentState)) {
                t.Fail();
                return;
            }

            mGoalState = "SIdle";

            if (t.isStarting) {
                t.item = Time.time;
            }

            float elapsed = Time.time - (float)Panda.Task.current.item;
            // The turn is a per-frame Lerp at Visual.RotationSpeed toward the flattened direction,
            // so it eases in instead of snapping.
            if (_enemy != null && !this.Interruptable(State.CurrentState)) {
                Vector3 direction = _enemy.Visual.transform.position - this.transform.position;
                direction.y = 0;
                Quaternion orientation = Quaternion.LookRotation(direction, Vector3.up);
                this.transform.rotation = Quaternion.Lerp(this.transform.rotation, orientation, Time.deltaTime * Visual.RotationSpeed);
            }

            // The remaining time is formatted into debugInfo only while the tree is being
            // inspected.
            if (Panda.Task.isInspected) {
                float remainTime = Mathf.Clamp(duration - elapsed, 0f, float.PositiveInfinity);
                t.debugInfo = string.Format("t-{0:0.000}", remainTime);
            }

            if (elapsed >= duration) {
                t.debugInfo = "t-0.000";
                t.Succeed();
                return;
            }
        }

        /// <summary>
        /// Walks to a random point 15 to 30 units away in any direction and succeeds within 4 units
        /// (squared 16). Being disrupted fails the task and sets _attacked.
        /// </summary>
        [Panda.Task]
        public void Wander() {
            Panda.Task t = Panda.Task.current;
            if (Interruptable(State.CurrentState)) {
                t.Fail();
                this._attacked = true;
                return;
            }

            // Once _attacked is set, Wander fails at once on every later run until Init clears it.
            if (_attacked) {
                t.Fail();
                return;
            }

            if (t.isStarting) {
                // Up to 101 random candidates are drawn until one is in bounds, and the last one
                // is clamped either way. The first tick only stores the goal and returns.
                Vector3 vec = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360f), 0) * Visual.transform.forward;
                Vector3 goal = VisualPos + vec.normalized * UnityEngine.Random.Range(15f, 30f);
                int count = 0;
                while (GameManager.BattleMgr.IsOutBound(goal) && count < 100) {
                    vec = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360f), 0) * Visual.transform.forward;
                    goal = VisualPos + vec.normalized * UnityEngine.Random.Range(15f, 30f);
                    count++;
                }
                t.item = GameManager.BattleMgr.ClampInBounds(this.Visual.transform.position, goal);
                return;
            }

            // Each later tick passes the goal through _AutoAvoidStuck, which may swap in a detour
            // that then becomes the stored goal.
            t.item = _AutoAvoidStuck((Vector3)t.item, t);

            Vector3 _newGoal = (Vector3)t.item;
            float dist = (this.transform.position - _newGoal).sqrMagnitude;
            if (dist < 16) {
                t.Succeed();
                return;
            }
            GoalPos = _newGoal;
            mGoalState = "SMove";
        }

        /// <summary>
        /// Same as Wander, except that disruption only fails this run and does not set _attacked.
        /// </summary>
        [Panda.Task]
        public void WanderNoAttack() {
            Panda.Task t = Panda.Task.current;
            if (Interruptable(State.CurrentState)) {
                t.Fail();
                return;
            }


            if (t.isStarting) {
                Vector3 vec = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360f), 0) * Visual.transform.forward;
                Vector3 goal = VisualPos + vec.normalized * UnityEngine.Random.Range(15f, 30f);
                int count = 0;
                while (GameManager.BattleMgr.IsOutBound(goal) && count < 100) {
                    vec = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360f), 0) * Visual.transform.forward;
                    goal = VisualPos + vec.normalized * UnityEngine.Random.Range(15f, 30f);
                    count++;
                }
                t.item = GameManager.BattleMgr.ClampInBounds(this.Visual.transform.position, goal);
                return;
            }

            t.item = _AutoAvoidStuck((Vector3)t.item, t);

            Vector3 _newGoal = (Vector3)t.item;
            float dist = (this.transform.position - _newGoal).sqrMagnitude;
            if (dist < 16) {
                t.Succeed();
                return;
            }
            GoalPos = _newGoal;
            mGoalState = "SMove";
        }
        /// <summary>
        /// Uses Skill5 to dash 30 units away from _enemy. The away vector is rotated by a random
        /// angle from -45 to 45 degrees.
        /// </summary>
        [Panda.Task]
        private void DashAwayFromEnemy() {
            Panda.Task t = Panda.Task.current;
            if (t.isStarting) {
                if (!Data.SkillMgr.CheckSkill("Skill5")) {
                    t.Fail();
                    return;
                }

                if (this.State.CurrentState == "Skill5") {
                    t.Succeed();
                    return;
                }

                Vector3 vec = this.transform.position - this._enemy.Visual.transform.position;
                // If the unit stands exactly on the enemy, a random horizontal direction is used
                // instead.
                if (vec == Vector3.zero) {
                    vec = new Vector3(UnityEngine.Random.Range(-1f, 1f),0f, UnityEngine.Random.Range(-1f, 1f));
                }

                Vector3 vec2 = vec;
                float randomAngle = UnityEngine.Random.Range(-45f, 45f);
                Quaternion q = Quaternion.AngleAxis(randomAngle, Vector3.up);
                vec2 = q * vec;

                Vector3 goal = this.transform.position + vec2.normalized * 30f;
                float addAngle = 0f;
                // While the goal is out of bounds it is rotated 10 more degrees at a time. After
                // 37 steps the loop gives up and keeps the last goal.
                while (GameManager.BattleMgr.IsOutBound(goal)) {
                    if (addAngle > 360) {
                        break;
                    }
                    addAngle += 10;
                    q = Quaternion.AngleAxis(randomAngle+addAngle, Vector3.up);
                    vec2 = q * vec;
                    goal = this.transform.position + vec2.normalized * 30f;
                }

                GoalPos = goal;
                SkillBase bs = this.GetState("Skill5") as SkillBase;
                // Dir receives the rotated, unnormalised vector, and the skill is queued through
                // mGoalState. The task then runs until the unit leaves Skill5.
                bs.Dir = vec2;
                mGoalState = "Skill5";
            }


            if (!t.isStarting && this.State.CurrentState != "Skill5") {
                t.Succeed();
                return;
            }
        }

        /// <summary>
        /// 确保不会檬骑的情况下重新获取一个目标点坐标
        /// </summary>
        /// <returns>The avoid stuck.</returns>
        /// <param name="goal">Goal.</param>
        /// <param name="task">Task.</param>
        /// <param name="dist">Distance.</param>
        Vector3 _AutoAvoidStuck(Vector3 goal, Panda.Task task, float dist = 10) {
            // Passes the goal through, clamped inside bounds relative to the visual, unless the
            // unit looks stuck. Every 2 seconds it compares DesiredSpeed with the RVO's actual
            // speed, and a gap over 60% of DesiredSpeed counts as stuck. For example, DesiredSpeed
            // 10 and an actual speed of 3 give a gap of 7 > 6, so a detour is returned and
            // _goalChanged is set.
            if (task.isStarting) {
                _checkTime = 0;
                _goalChanged = false;
            }
            
            // 检查檬住了没有，否则重新移动
            _checkTime += Time.deltaTime;
            if (_checkTime > 2f) {
                float gap = Mathf.Abs(this.DesiredSpeed - this.RVO.velocity.magnitude);
                // _goalChanged is cleared at every 2-second check. The chase tasks therefore go
                // back to tracking the enemy two seconds after a detour.
                _goalChanged = false;
                _checkTime = 0;
                if (gap > this.DesiredSpeed * 0.6f) {
                    _goalChanged = true;
                    Vector3 vec = goal - this.transform.position;
                    // Detour candidates, in order: dist units at 90 degrees to the goal direction,
                    // then RVO radius + 5 on that side, then the same two on the other side. The
                    // first candidate in bounds is returned unclamped.
                    Vector3 goal2l = transform.position + Quaternion.AngleAxis(90f, Vector3.up) * vec.normalized * dist;

                    if (GameManager.BattleMgr.IsOutBound(goal2l)) {
                        goal2l = transform.position + Quaternion.AngleAxis(90f, Vector3.up) * vec.normalized * (this.RVO.radius + 5);
                    }
                    if (GameManager.BattleMgr.IsOutBound(goal2l)) {
                        goal2l = transform.position + Quaternion.AngleAxis(-90f, Vector3.up) * vec.normalized * dist;
                    }
                    if (GameManager.BattleMgr.IsOutBound(goal2l)) {
                        goal2l = transform.position + Quaternion.AngleAxis(-90f, Vector3.up) * vec.normalized * (this.RVO.radius + 5);
                    }
                    if (!GameManager.BattleMgr.IsOutBound(goal2l)) {
                        return goal2l;
                    }
                    // If all four sides are out, the goal direction is turned 150 to 200 degrees,
                    // roughly backwards, and the point dist units along it is clamped and
                    // returned. The red ray marks it in the scene view for 5 seconds.
                    vec = Quaternion.AngleAxis(UnityEngine.Random.Range(150f, 200f), Vector3.up) * vec;
                    Vector3 newGoal = this.transform.position + vec.normalized * dist;
                    newGoal = GameManager.BattleMgr.ClampInBounds(this.transform.position, newGoal);
                    Debug.DrawRay(newGoal, Vector3.up*99,UnityEngine.Color.red,5f);
                    _checkTime = 0f;
                    return newGoal;
                }                
            }

            goal = GameManager.BattleMgr.ClampInBounds(VisualPos, goal);
            return goal;
        }

        /// <summary>
        /// Flees from _enemy to a point 10 to range units away, within 30 degrees of directly away.
        /// Bounds are retried in 10-degree steps as in DashAwayFromEnemy, but a new random distance
        /// is drawn at each step.
        /// </summary>
        [Panda.Task]
        void RunAwayFromEnemy(float range) {
            Panda.Task t = Panda.Task.current;
            // Unlike the other movement tasks, being disrupted after the first tick counts as
            // success here.
            if (!t.isStarting) {
                if (this.Interruptable(State.CurrentState)) {
                    t.Succeed();
                    return;
                }
            }

            if (t.isStarting) {
                Vector3 vec = this.transform.position - this._enemy.Visual.transform.position;
                if (vec == Vector3.zero) {
                    vec = new Vector3(UnityEngine.Random.Range(-1, 1f), 0f, UnityEngine.Random.Range(-1, 1f));
                }

                Vector3 vec2 = vec;
                float randomAngle = UnityEngine.Random.Range(-30f, 30f);
                Quaternion q = Quaternion.AngleAxis(randomAngle, Vector3.up);
                vec2 = q * vec;

                Vector3 goal = this.transform.position + vec2.normalized * UnityEngine.Random.Range(10f, range);
                float addAngle = 0f;
                while (GameManager.BattleMgr.IsOutBound(goal)) {
                    if (addAngle > 360) {
                        break;
                    }
                    addAngle += 10;
                    q = Quaternion.AngleAxis(randomAngle+addAngle, Vector3.up);
                    vec2 = q * vec;
                    goal = this.transform.position + vec2.normalized * UnityEngine.Random.Range(10f, range);
                }
                goal = GameManager.BattleMgr.ClampInBounds(VisualPos, goal);
                
                t.item = goal;
            }

            t.item = _AutoAvoidStuck((Vector3)t.item, t);

            Vector3 _newGoal = (Vector3)t.item;
            float dist = (this.transform.position - _newGoal).sqrMagnitude;
            // Arrival within 6 units (squared 36) requests SIdle and succeeds.
            if (dist < 36) {
                this.mGoalState = "SIdle";
                t.Succeed();
                return;
            }

            GoalPos = _newGoal;
            mGoalState = "SMove";
        }

        /// <summary>
        /// Task form of RunAround around _enemy. The goal is fixed on the first tick, and later
        /// ticks move toward it until the visual is within 6 units. It fails whenever the unit is
        /// disrupted.
        /// </summary>
        [Panda.Task]
        void RunAroundEnemy(float range) {
            Panda.Task t = Panda.Task.current;
            if (this.Interruptable(State.CurrentState)) {
                t.Fail();
                return;
            }

            if (t.isStarting) {
                Vector3 vec = VisualPos - this._enemy.Visual.transform.position;
                Vector3 tangent = Vector3.Cross(Vector3.up, vec);
                if (GameTool.CheckProbability(0.5f)) {
                    tangent = -tangent;
                }

                Vector3 goal = this._enemy.Visual.transform.position + tangent.normalized * range;
                if (GameManager.BattleMgr.IsOutBound(goal)) {
                    goal = this._enemy.Visual.transform.position - tangent.normalized * range;
                    if (GameManager.BattleMgr.IsOutBound(goal)) {
                        Debug.LogWarning("RunAroundEnemy in corner:" + this.gameObject.name);
                    }
                }
                goal = GameManager.BattleMgr.ClampInBounds(VisualPos, goal);

                t.item = goal;
                return;
            }

            t.item = _AutoAvoidStuck((Vector3)t.item, t);

            Vector3 _newGoal = (Vector3)t.item;
            float dist = (this.VisualPos - _newGoal).sqrMagnitude;
            if (dist < 36) {
                t.Succeed();
                return;
            }
            GoalPos = _newGoal;
            mGoalState = "SMove";
        }

        /// <summary>
        /// Stops moving and eases toward _enemy on each tick. It succeeds immediately when there is
        /// no living enemy and fails when the unit is disrupted.
        /// </summary>
        [Panda.Task]
        void LookAtEnemy() {
            Panda.Task t = Panda.Task.current;
            if (_enemy == null || _enemy.IsDead) {
                t.Succeed();
                return;
            }

            if (this.Interruptable(State.CurrentState)) {
                t.Fail();
                return;
            }

            StopMoving();
            Vector3 direction = _enemy.Visual.transform.position - this.transform.position;
            direction.y = 0;
            Quaternion orientation = Quaternion.LookRotation(direction, Vector3.up);
            this.transform.rotation = Quaternion.Lerp(this.transform.rotation, orientation, Time.deltaTime * Visual.RotationSpeed);
            // Done when the two yaw angles differ by under 3 degrees. The Euler angles are
            // subtracted directly.
            float dx = orientation.eulerAngles.y - this.transform.rotation.eulerAngles.y;
            if (Mathf.Abs(dx) < 3) {
                t.Succeed();
            }
        }
        /// <summary>
        /// Chase destination shared by ChaseEnemy, ChaseEnemyNoInterrupt and KeepInDist.
        /// </summary>
        Vector3 _chaseDest;

        /// <summary>
        /// Chases _enemy until it is within attack radius plus poffset (success) or duration
        /// seconds pass (failure). Unlike ChaseEnemy, being disrupted does not end it.
        /// </summary>
        [Panda.Task]
        void ChaseEnemyNoInterrupt(float poffset, float duration) {
            Panda.Task t = Panda.Task.current;
            if (t.isStarting) {
                _goalChanged = false;
                t.item = Time.time;
            }

            // The destination tracks the enemy's visual on every tick. After a stuck detour sets
            // _goalChanged, the detour is followed until the next 2-second check clears the flag.
            if (!_goalChanged) {
                Vector3 vec = this.transform.position - _enemy.Visual.transform.position;
                _chaseDest = _enemy.Visual.transform.position;
            }

            float elapsed = Time.time - (float)Panda.Task.current.item;
            if (elapsed > duration) {
                t.Fail();
                return;
            }

            if (GameTool.CheckEnemyInAttackRadius(this, _enemy, poffset)) {
                t.Succeed();
                return;
            }

            _chaseDest = _AutoAvoidStuck(_chaseDest, t, 20);

            // Once the destination is within one RVO radius of the unit, it is reset to the
            // enemy's visual, so the chase keeps heading for the enemy.
            if ((_chaseDest - transform.position).sqrMagnitude < this.RVO.radius * this.RVO.radius) {
                _chaseDest = _enemy.Visual.transform.position;
            }

            GoalPos = _chaseDest;
            mGoalState = "SMove";
        }

        /// <summary>
        /// Same chase as ChaseEnemyNoInterrupt, but it fails if the unit is disrupted after the
        /// first tick.
        /// </summary>
        [Panda.Task]
        void ChaseEnemy(float poffset, float duration) {
            Panda.Task t = Panda.Task.current;
            if (!t.isStarting) {
                if (this.Interruptable(State.CurrentState)) {
                    t.Fail();
                    return;
                }
            }

            if (t.isStarting) {
                _goalChanged = false;
                t.item = Time.time;
            }

            if (!_goalChanged) {
                Vector3 vec = this.transform.position - _enemy.Visual.transform.position;
                _chaseDest = _enemy.Visual.transform.position;
            }

            float elapsed = Time.time - (float)Panda.Task.current.item;
            if (elapsed > duration) {
                t.Fail();
                return;
            }

            if (GameTool.CheckEnemyInAttackRadius(this, _enemy, poffset)) {
                t.Succeed();
                return;
            }

            _chaseDest = _AutoAvoidStuck(_chaseDest, t, 20);

            if ((_chaseDest - transform.position).sqrMagnitude < this.RVO.radius * this.RVO.radius) {
                _chaseDest = _enemy.Visual.transform.position;
            }

            GoalPos = _chaseDest;
            mGoalState = "SMove";
        }


        /// <summary>
        /// Same chase loop, but success means the enemy is within dist according to
        /// CheckEnemyInRadius. Disruption fails it even on the first tick.
        /// </summary>
        [Panda.Task]
        void KeepInDist(float dist, float duration) {
            Panda.Task t = Panda.Task.current;
            if (this.Interruptable(State.CurrentState)) {
                t.Fail();
                return;
            }

            if (t.isStarting) {
                _goalChanged = false;
                t.item = Time.time;
            }

            if (!_goalChanged) {
                Vector3 vec = this.transform.position - _enemy.Visual.transform.position;
                _chaseDest = _enemy.Visual.transform.position;
            }

            float elapsed = Time.time - (float)Panda.Task.current.item;
            if (elapsed > duration) {
                t.Fail();
                return;
            }

            if (GameTool.CheckEnemyInRadius(this,_enemy,dist)) {
                t.Succeed();
                return;
            }

            _chaseDest = _AutoAvoidStuck(_chaseDest, t, 20);

            if ((_chaseDest - transform.position).sqrMagnitude < this.RVO.radius * this.RVO.radius) {
                _chaseDest = _enemy.Visual.transform.position;
            }

            GoalPos = _chaseDest;
            mGoalState = "SMove";
        }


        /// <summary>
        /// Moves to a free spot at attack range around _enemy found by FindEnemyNearbyPos, trying
        /// the far side first (start 180, steps of 45). It fails when no spot is free, when the
        /// unit is disrupted, or as soon as a stuck detour is chosen.
        /// </summary>
        [Panda.Task]
        void MoveToEnemyNearBy() {
            Panda.Task t = Panda.Task.current;
            if (Interruptable(State.CurrentState)) {
                t.Fail();
                return;
            }

            if (t.isStarting) {
                Vector3 goal = Vector3.zero;
                if (!FindEnemyNearbyPos(out goal, 180, 45)) {
                    t.Fail();
                    return;
                }
                t.item = goal;
            }

            t.item = _AutoAvoidStuck((Vector3)t.item, t);

            if (_goalChanged) {
                t.Fail();
                return;
            }

            Vector3 newGoal = (Vector3)t.item;
            float dist = (this.transform.position - newGoal).sqrMagnitude;
            // Arrival within 3 units (squared 9) succeeds and requests SIdle.
            if (dist < 9) {
                t.Succeed();
                mGoalState = "SIdle";
                return;
            }
            GoalPos = newGoal;
            mGoalState = "SMove";
        }

        /// <summary>
        /// Candidates lie on a circle around the enemy, starting from this unit's direction rotated
        /// by startAngle and stepping by deltaAngle. A candidate is rejected if any unit in
        /// BattleMgr.AllUnits stands within its own RVO radius + 1 of it. On failure, ret is the
        /// enemy's position.
        /// </summary>
        private bool FindEnemyNearbyPos(out Vector3 ret, float startAngle = 0, float deltaAngle = 30) {
            Vector3 dist = this.transform.position - _enemy.transform.position;
            // For example, an enemy RVO radius of 2 with AtkRadius 10 gives a circle of radius 11.
            float radius = _enemy.RVO.radius + Visual.AtkRadius - 1;
            List<UnitController> list = GameManager.BattleMgr.AllUnits;
            float angle = startAngle;
            Vector3 pos = _enemy.transform.position + Quaternion.AngleAxis(angle, Vector3.up) * dist.normalized * radius;
            // The loop runs while the offset is under 370 degrees, so with steps of 45 it tries
            // offsets from 0 to 360, nine positions in all.
            while (angle - startAngle < 370) {
                bool posOk = true;
                for (int i = 0; i < list.Count; i++) {
                    UnitController unit = list[i];
                    float r = unit.RVO.radius + 1;
                    if ((unit.transform.position - pos).sqrMagnitude <= r * r) {
                        angle += deltaAngle;
                        pos = _enemy.transform.position + Quaternion.AngleAxis(angle, Vector3.up) * dist.normalized * radius;
                        posOk = false;
                        break;
                    }
                }
                if (posOk) {
                    ret = pos;
                    return true;
                }
            }
            ret = _enemy.transform.position;
            return false;
        }

        /// <summary>
        /// 控制类型
        /// </summary>
        public void SetMode(EMode mode) {
            this.mMode = mode;
        }

        public void SetType(EType type) {
            this.mType = type;
        }

        /// <summary>
        /// Prepares the unit for battle, and Update depends on it having run. It resets counters,
        /// initialises Data, takes a pooled visual keyed by prefab id, and rebuilds both state
        /// machines. Every action state name is registered with StateDeliver and needs a matching
        /// SState object, because GetState returns null for unknown names.
        /// </summary>
        public void Init() {

            RVO.enabled = true;

            WarningFlag = false;
            // Data is initialised before the visual is fetched, because the pool key and
            // Visual.Init use its PrefId and SoulId.
            Data.Init(this);
            Data.ResetStatus();
            EnableRotation = true;
            TakedDamage = 0;
            _damageElapsedTime = 0;
            NoSkillTime = 0;
            DisabledTime = 0;

            Visual = ResourceCache.Pool.GetObject(Data.PrefId + "|" + Data.PrefId, true).GetComponent<UnitVisual>();
            Visual.gameObject.SetActive(true);
            Visual.Init(this, Data,Data.SoulId);
            _specialSkillTriggered = false;

            mStateProcess.Clear();

            mStateProcess.RegisterState("SIdle", new StateProcess.StateFunction(this.StateDeliver));
            mStateProcess.RegisterState("SMove", new StateProcess.StateFunction(this.StateDeliver));
            mStateProcess.RegisterState("SHurt", new StateProcess.StateFunction(this.StateDeliver));
            mStateProcess.RegisterState("SHurtContinuous", new StateProcess.StateFunction(this.StateDeliver));
            mStateProcess.RegisterState("SFreezed", new StateProcess.StateFunction(this.StateDeliver));
            mStateProcess.RegisterState("SAutoBlock", new StateProcess.StateFunction(this.StateDeliver));
            mStateProcess.RegisterState("SStunned", new StateProcess.StateFunction(this.StateDeliver));
            mStateProcess.RegisterState("SSpawn", new StateProcess.StateFunction(this.StateDeliver));
            mStateProcess.RegisterState("SDead", new StateProcess.StateFunction(this.StateDeliver));

            mStateProcess.RegisterState("SChaseAttack", new StateProcess.StateFunction(this.StateDeliver));

            // The reset to SIdle happens before any SState object exists; the objects are added to
            // mStates below.
            mStateProcess.Reset("SIdle");

            // Skill1 to Skill81 are registered by generated name, so each of them needs a class
            // added to mStates below under the same StateName.
            for (int i = 1; i <= 81; i++) {
                mStateProcess.RegisterState("Skill" + i, new StateProcess.StateFunction(this.StateDeliver));
            }

            mStates.Add(new SIdle(this, mStateProcess));
            mStates.Add(new SMove(this, mStateProcess));
            mStates.Add(new SHurt(this, mStateProcess));
            mStates.Add(new SHurtContinuous(this, mStateProcess));
            mStates.Add(new SDead(this, mStateProcess));

            mStates.Add(new SChaseAttack(this, mStateProcess));
            mStates.Add(new SFreezed(this, mStateProcess));
            mStates.Add(new SAutoBlock(this, mStateProcess));
            mStates.Add(new SStunned(this, mStateProcess));
            mStates.Add(new SSpawn(this, mStateProcess));

            mStates.Add(new Skill1(this, mStateProcess));
            mStates.Add(new Skill2(this, mStateProcess));
            mStates.Add(new Skill3(this, mStateProcess));
            mStates.Add(new Skill4(this, mStateProcess));
            mStates.Add(new Skill5(this, mStateProcess));
            mStates.Add(new Skill6(this, mStateProcess));
            mStates.Add(new Skill7(this, mStateProcess));
            mStates.Add(new Skill8(this, mStateProcess));
            mStates.Add(new Skill9(this, mStateProcess));
            mStates.Add(new Skill10(this, mStateProcess));

            mStates.Add(new Skill11(this, mStateProcess));
            mStates.Add(new Skill12(this, mStateProcess));
            mStates.Add(new Skill13(this, mStateProcess));
            mStates.Add(new Skill14(this, mStateProcess));
            mStates.Add(new Skill15(this, mStateProcess));
            mStates.Add(new Skill16(this, mStateProcess));
            mStates.Add(new Skill17(this, mStateProcess));
            mStates.Add(new Skill18(this, mStateProcess));
            mStates.Add(new Skill19(this, mStateProcess));
            mStates.Add(new Skill20(this, mStateProcess));

            mStates.Add(new Skill21(this, mStateProcess));
            mStates.Add(new Skill22(this, mStateProcess));
            mStates.Add(new Skill23(this, mStateProcess));
            mStates.Add(new Skill24(this, mStateProcess));
            mStates.Add(new Skill25(this, mStateProcess));
            mStates.Add(new Skill26(this, mStateProcess));
            mStates.Add(new Skill27(this, mStateProcess));
            mStates.Add(new Skill28(this, mStateProcess));
            mStates.Add(new Skill29(this, mStateProcess));
            mStates.Add(new Skill30(this, mStateProcess));

            mStates.Add(new Skill31(this, mStateProcess));
            mStates.Add(new Skill32(this, mStateProcess));
            mStates.Add(new Skill33(this, mStateProcess));
            mStates.Add(new Skill34(this, mStateProcess));
            mStates.Add(new Skill35(this, mStateProcess));
            mStates.Add(new Skill36(this, mStateProcess));
            mStates.Add(new Skill37(this, mStateProcess));
            mStates.Add(new Skill38(this, mStateProcess));
            mStates.Add(new Skill39(this, mStateProcess));
            mStates.Add(new Skill40(this, mStateProcess));


            mStates.Add(new Skill41(this, mStateProcess));
            mStates.Add(new Skill42(this, mStateProcess));
            mStates.Add(new Skill43(this, mStateProcess));
            mStates.Add(new Skill44(this, mStateProcess));
            mStates.Add(new Skill45(this, mStateProcess));
            mStates.Add(new Skill46(this, mStateProcess));
            mStates.Add(new Skill47(this, mStateProcess));
            mStates.Add(new Skill48(this, mStateProcess));
            mStates.Add(new Skill49(this, mStateProcess));
            mStates.Add(new Skill50(this, mStateProcess));

            mStates.Add(new Skill51(this, mStateProcess));
            mStates.Add(new Skill52(this, mStateProcess));
            mStates.Add(new Skill53(this, mStateProcess));
            mStates.Add(new Skill54(this, mStateProcess));
            mStates.Add(new Skill55(this, mStateProcess));
            mStates.Add(new Skill56(this, mStateProcess));
            mStates.Add(new Skill57(this, mStateProcess));
            mStates.Add(new Skill58(this, mStateProcess));
            mStates.Add(new Skill59(this, mStateProcess));
            mStates.Add(new Skill60(this, mStateProcess));

            mStates.Add(new Skill61(this, mStateProcess));
            mStates.Add(new Skill62(this, mStateProcess));
            mStates.Add(new Skill63(this, mStateProcess));
            mStates.Add(new Skill64(this, mStateProcess));
            mStates.Add(new Skill65(this, mStateProcess));
            mStates.Add(new Skill66(this, mStateProcess));
            mStates.Add(new Skill67(this, mStateProcess));
            mStates.Add(new Skill68(this, mStateProcess));
            mStates.Add(new Skill69(this, mStateProcess));
            mStates.Add(new Skill70(this, mStateProcess));

            mStates.Add(new Skill71(this, mStateProcess));
            mStates.Add(new Skill72(this, mStateProcess));
            mStates.Add(new Skill73(this, mStateProcess));
            mStates.Add(new Skill74(this, mStateProcess));
            mStates.Add(new Skill75(this, mStateProcess));
            mStates.Add(new Skill76(this, mStateProcess));
            mStates.Add(new Skill77(this, mStateProcess));
            mStates.Add(new Skill78(this, mStateProcess));
            mStates.Add(new Skill79(this, mStateProcess));
            mStates.Add(new Skill80(this, mStateProcess));
            mStates.Add(new Skill81(this, mStateProcess));

            // Input states map to the handler methods above; each one returns the name of the next
            // input state.
            mInputStateProcess.RegisterState("INormal", new StateProcess.StateFunction(this.INormal));
            mInputStateProcess.RegisterState("IPlayerTouch", new StateProcess.StateFunction(this.IPlayerTouch));
            mInputStateProcess.RegisterState("IPlayerDrag", new StateProcess.StateFunction(this.IPlayerDrag));
            mInputStateProcess.RegisterState("IEnemyTouch", new StateProcess.StateFunction(this.IEnemyTouch));
            mInputStateProcess.RegisterState("IGroundTouch", new StateProcess.StateFunction(this.IGroundTouch));
            mInputStateProcess.RegisterState("IHold", new StateProcess.StateFunction(this.IHold));

            mInputStateProcess.Reset("INormal");
            _elapsedTime = 0f;
            _attacked = false;
        }

        /// <summary>
        /// Per-frame driver. It selects the controller by mode, ticks data and the action state
        /// machine, accumulates the battle statistics, and then moves and rotates the unit from the
        /// RVO's movement delta.
        /// </summary>
        public void Update() {

            // Nothing runs until the battle manager exists and reports BattleInited.
            if (GameManager.BattleMgr == null || GameManager.BattleMgr.BattleInited == false) {
                return;
            }

            // Player mode switches the behaviour tree off once, requesting SIdle at that moment.
            // It then either applies a skill queued by an auto picker or runs the input state
            // machine, unless the pointer is over UI or the tutorial blocks control.
            if (this.mMode == EMode.Player) {
                if (this.PB.enabled == true) {
                    this.PB.enabled = false;
                    this.mGoalState = "SIdle";
                }

                if (!string.IsNullOrEmpty(this._autoState)) {
                    this.mGoalState = _autoState;
                    this.mGoalPos = this._autoPos;
                    _autoState = string.Empty;
                }
                else {
                    if (!BattleInputManager.IsPointerOverUI) {
                        if (!GameManager.BattleMgr.InTutorial || TutorialUIManager.Instance.CanUseControl) {
                            mInputStateProcess.Update();
                            GameTouch gameTouch = BattleInputManager.CurTouch();
                        }
                    }
                }
            }
            else if (mMode == EMode.Auto) {
                // Auto mode keeps the behaviour tree enabled exactly when Data.AIPaused is false.
                if (this.PB.enabled == true && Data.AIPaused == true) {
                    this.PB.enabled = false;
                }
                if (this.PB.enabled == false && Data.AIPaused == false) {
                    this.PB.enabled = true;
                }
            }
            else {
                // None mode disables the tree and requests SIdle once.
                if (this.PB.enabled == true) {
                    this.PB.enabled = false;
                    this.mGoalState = "SIdle";
                }
            }

            _elapsedTime += Time.deltaTime;
            Data.Update();
            mStateProcess.Update();

            // Outside Normal battle mode, NoSkillTime grows while every skill other than
            // PlayerDash and SelfClick has an empty gauge; a single ShortAttack with gauge 1 stops
            // it. DisabledTime grows while the unit is frozen, stunned or in continuous hurt.
            if (GameManager.BattleMgr.BattleMode != EBattleMode.Normal) {
                bool flag = true;
                for (int i = 0; i < Data.SkillMgr.SkillList.Count; i++) {
                    var skill = Data.SkillMgr.SkillList[i];
                    if (skill.DataPref.TriggerType != ESkillTrigger.PlayerDash && skill.DataPref.TriggerType != ESkillTrigger.SelfClick) {
                        if (skill.CurGauge > 0) {
                            flag = false;
                            break;
                        }
                    }
                }

                if (flag) {
                    NoSkillTime += Time.deltaTime;
                }

                if (mStateProcess.CurrentState == "SFreezed" || mStateProcess.CurrentState == "SStunned" || mStateProcess.CurrentState == "SHurtContinuous") {
                    DisabledTime += Time.deltaTime;
                }
            }

            // TakedDamage is cleared on every frame once more than 2 seconds have passed since
            // ResetDamageCounter.
            _damageElapsedTime += Time.deltaTime;
            if (_damageElapsedTime > 2) {
                TakedDamage = 0;

            }

            // Only these four states leave the RVO unlocked; every other state holds the unit in
            // place.
            SetMoveRVO(mStateProcess.CurrentState == "SMove" || mStateProcess.CurrentState == "SChaseAttack" || mStateProcess.CurrentState == "Skill53" || mStateProcess.CurrentState == "Skill66");

            // Knockback runs after the lock, so it can unlock the RVO for its duration.
            UpdateImpactMove();

            Vector3 pos = transform.position;

            // The RVO's movement delta for this frame is applied to the transform here.
            Vector3 moveDelta = RVO.CalculateMovementDelta(Time.deltaTime);
            pos += moveDelta;

            // The unit turns toward its movement only when rotation is enabled and the speed
            // exceeds 0.01 units per second, so a unit standing still keeps its facing.
            if (EnableRotation && Time.deltaTime > 0 && (moveDelta.magnitude / Time.deltaTime) > 0.01f) {
                Quaternion rotation = transform.rotation;
                Quaternion toRotation = Quaternion.LookRotation(moveDelta);
                float factor = Visual.RotationSpeed;
                transform.rotation = Quaternion.Slerp(rotation, toRotation, Time.deltaTime * factor);
            }
            // Height is forced to 0, keeping the unit on the ground plane.
            pos.y = 0;
            transform.position = pos;


            // Any coordinate beyond 99999 is treated as corrupt: an error is logged and the unit
            // is moved back to Team1Slots.
            if (Mathf.Abs(transform.position.x) > 99999f || Mathf.Abs(transform.position.z) > 99999f || Mathf.Abs(transform.position.y) > 99999f) {
                // 检测到错误的位移，此处容错处理
                Debug.LogError("SERIOUS BUG IN UNIT POSITION, PLEASE CHECK");
                transform.position = GameManager.BattleMgr.Team1Slots.position;
            }
        }


        /// <summary>
        /// Applies the pending mGoalState after Update has run, with the same checks and call order
        /// as ChangeStateImmediately. A refused request stays pending and is retried next frame.
        /// </summary>
        private void LateUpdate() {
            if (GameManager.BattleMgr == null || GameManager.BattleMgr.BattleInited == false) {
                return;
            }

            if (!string.IsNullOrEmpty(mGoalState)) {
                if (!mGoalState.Equals(this.mStateProcess.CurrentState)) {
                    SState currentState = this.GetState(mStateProcess.CurrentState);

                    bool interruptable = currentState.SCanBeInterrupt(mGoalState);
                    if (interruptable == true) {
                        SState newState = this.GetState(mGoalState);
                        if (newState.SCanEnter(mStateProcess.CurrentState)) {
                            // call the old one
                            currentState.ApplyParam(false);
                            currentState.SSInterruptedExit(mGoalState);

                            // enter the new one
                            newState.ApplyParam(true);
                            newState.SStateEnter(mStateProcess.CurrentState);
                            this.mStateProcess.Reset(mGoalState);
                            mGoalState = string.Empty;
                        }
                    }
                }
                else {
                    // A request for the current state calls SStateReset, and the request is
                    // cleared only when that returns true.
                    SState currentState = this.GetState(mStateProcess.CurrentState);
                    if (currentState.SStateReset()) {
                        mGoalState = string.Empty;
                    }
                }
            }
        }


        /// <summary>
        /// Debug overlay shown only in debug builds with ShowUnitState on. It draws the action
        /// state, input state and CurHp under the unit's screen position.
        /// </summary>
        private void OnGUI() {
            if (GameManager.BattleMgr == null || GameManager.BattleMgr.BattleInited == false) {
                return;
            }
            if (!GameManager.BattleMgr.ShowUnitState)
                return;
            if (!UnityEngine.Debug.isDebugBuild)
                return;
            Vector3 textPos = Camera.main.WorldToScreenPoint(this.transform.position);
            // Screen space has y pointing up while GUI rectangles have y pointing down, so the
            // value is flipped.
            textPos.y = Screen.height - textPos.y;

            AnimatorStateInfo info = Visual.Animator.GetCurrentAnimatorStateInfo(0);
            string content = mStateProcess.CurrentState + " | " + mInputStateProcess.CurrentState + "|" + Data.CurHp;
            GUI.Label(new Rect(textPos.x - 100, textPos.y, 200, 20), content);
        }
    }
}
