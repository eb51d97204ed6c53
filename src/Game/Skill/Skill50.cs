/*
 * Defines the skill states Skill50 to Skill59. Each is a SkillBase subclass that a StateProcess
 * drives through SStateEnter, repeated SStateUpdate calls and, when a cast is cut short,
 * SSInterruptedExit. Most SStateUpdate methods compare owner.CurStateElapsedTime against per-skill
 * trigger and exit times, some of them scaled by FixedAnimTime. They run one-off work such as
 * damage, summons, heals or buffs under owner.Flag checks, then return either their own state name
 * to stay or "SIdle" to leave. Every skill calls SkillMgr.ConsumeSkill at some point in the cast,
 * and effects that must be stopped later are kept in fields. Skill50 and Skill57 also limit entry
 * by a head count of summoned units, while Skill58 and Skill59 follow Animator state rather than
 * fixed times.
 */
namespace Game
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using SceneObjects;
    using PP;

    public class Skill50 : SkillBase
    {
        public Skill50(UnitController controller, StateProcess owner) : base(owner, controller, "Skill50") { }

        /// <summary>
        /// Picks the caster's own party list by comparing its tag with Party1Tag; any other tag
        /// selects Party2. It counts the members whose name exactly matches an entry in SNAKES and
        /// allows the cast while that count is below Param1 truncated to int. With Param1 = 3 and
        /// two matching units alive, 2 &lt; 3 lets it enter, and a third unit blocks it. A Param1
        /// below 1 truncates to 0 and blocks it in every case.
        /// </summary>
        public override bool SCanEnter(string prevState)
        {
            var target = mC.gameObject.tag == GameDef.Party1Tag ? GameManager.BattleMgr.Party1 : GameManager.BattleMgr.Party2;
            var snakesCount = 0;
            for (int i = 0; i < target.Count; i++)
            {
                for (int j = 0; j < SNAKES.Length; j++)
                {
                    if (SNAKES[j] == target[i].name)
                    {
                        snakesCount++;
                    }
                }
            }
            return snakesCount < (int)Data.Param1;
        }

        /// <summary>
        /// Stops the summoning circle started in SStateEnter; a cast that reached the pre-summon
        /// block has already stopped it there.
        /// </summary>
        public override void SSInterruptedExit(string goalState)
        {
            _warmEffect.StopEmit();
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SStateEnter(string prevState)
        {
            // Faces GoalPos first, since the arrival effect and the summoned unit are both placed
            // at GoalPos in SStateUpdate.
            mC.LookAtPos(mC.GoalPos);
            mC.Visual.Animator.Play(ANIM, 0, 0.0f);
            // The circle is spawned at the weapon slot and kept in _warmEffect because
            // SStateUpdate moves it with the slot every frame and both the pre-summon block and
            // the interrupt path stop it.
            _warmEffect = GameTool.ReleaseEffectAt("eft_summon_red|Skill50", mC.Visual.WeaponSlot.transform.position);
            _isWarmingup = true;
        }

        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo curStateInfo = mC.Visual.CurStateInfo;

            _warmEffect.transform.position = mC.Visual.WeaponSlot.transform.position;
            // Runs 0.1 s before the summon time under its own flag slot 2, separate from the
            // summon's slot 0. It stops the circle, plays a flash at the weapon, and plays an
            // arrival effect 5 units above GoalPos. With FixedAnimTime of 1 this happens after 0.6
            // s and the summon after 0.7 s.
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime - 0.1f && owner.Flag(2))
            {
                _warmEffect.StopEmit();
                GameTool.ReleaseEffectAt("eft_disappear_flash2|Skill50", mC.Visual.WeaponSlot.transform.position);
                GameTool.ReleaseEffectAt("eft_appear_red|Skill50", mC.GoalPos + Vector3.up * 5.0f);
            }
            // Summons one unit at GoalPos with a name drawn at random from SNAKES; Random.Range
            // with int bounds excludes the upper bound, so every index is valid. The unit gets the
            // caster's level, Reborn value and tag, the tag being the value SCanEnter uses to pick
            // a party. The skill is spent only here, so an interrupt before this point leaves it
            // unspent.
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;
                var go = GameManager.BattleMgr.AddUnitToPos(SNAKES[UnityEngine.Random.Range(0, SNAKES.Length)] + "|Skill50", mC.Data.Level, mC.gameObject.tag, mC.GoalPos, mC.Data.Reborn);
                go.Data.UseFixData = true;
                go.Data.FixData.FixData.DamageCut = -0.8f;
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            } 
            // Leaving needs flag slot 1 as well as the scaled exit time, unlike most skills here,
            // which leave on time alone.
            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
            {
                return "SIdle";
            }
            return mStateName;
        }

        public const string ANIM = "Base Layer.Attacks.Skill2";
        public const float TRIGGER_TIME = 0.7f;
        public const float EXIT_TIME = 1.0f;
        /// <summary>
        /// Unit names that can be summoned and also the names SCanEnter counts; with one entry, the
        /// random pick always returns it.
        /// </summary>
        public static string[] SNAKES = new string[] { "unit_e6_snake"}; 
        protected PhantomParticle mEffect;
        protected MissileController mMissile;
        protected bool _isWarmingup = false;
        protected PhantomParticle _warmEffect;                              // 召唤魔法阵
    }

    public class Skill51 : SkillBase
    {
        /// <summary>
        /// Radius passed to GetEnemiesInRadius around VisualPos; it is a public field rather than a
        /// const, so it can differ per instance.
        /// </summary>
        public float RANGE = 20.0f;                                         // 怪物攻击范围
        public const string ANIM_ATTACK = "Base Layer.Attacks.Skill1";      // 动画状态
        public const float TRIGGER_TIME = 0.2f;                             // 动画开始点
        public const float EXIT_TIME = 1.5f;                                // 动画结束点
        protected PhantomParticle _effect = null;



        public Skill51(UnitController controller, StateProcess owner) : base(owner, controller, "Skill51") 
        {
            _useAgi = true;
        }

        /// <summary>
        /// Plays the attack from its start, places the cyclone at the caster's position and spends
        /// the skill at once, so even an interrupted cast counts as used.
        /// </summary>
        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0);
            _effect = GameTool.ReleaseEffectAt("eft_poison_cyclone2|Skill51", mC.transform.position);
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            _effect.StopSmoothly(0.1f);
        }

        /// <summary>
        /// TRIGGER_TIME and EXIT_TIME are compared unscaled here, so the hit lands 0.2 s into the
        /// state and the exit comes at 1.5 s, whatever FixedAnimTime is.
        /// </summary>
        public override string SStateUpdate(StateProcess owner)
        {
            // One hit pass under flag slot 0: every enemy within RANGE is hurt and given
            // BuffPoison2 at the skill's level.
            if (owner.CurStateElapsedTime > TRIGGER_TIME && owner.Flag(0))
            {
                var list = GameTool.GetEnemiesInRadius(mC, mC.VisualPos, RANGE);
                for (int i = 0; i < list.Count; i++)
                {
                    var diff = list[i].transform.position - mC.VisualPos;
                    // A target closer than 1 unit (squared length below 1) would give a near-zero
                    // vector with no usable direction, so the caster's forward is used as the
                    // knockback direction instead.
                    if (diff.sqrMagnitude < 1) diff = mC.transform.forward;
                    list[i].Hurt(mC, Damage(list[i]), diff.normalized, "eft_green_explode2|Skill51", SceneObjects.EHitDir.Forward, 10.0f, TRIGGER_TIME);
                    list[i].Data.BuffMgr.AddBuff("BuffPoison2", Data.Level, mC);
                }
            }
            if (owner.CurStateElapsedTime > EXIT_TIME)
            {
                return "SIdle";
            }
            return mStateName;
        }
    }

    public class Skill52 : SkillBase
    {
        public const string ANIM_ATTACK = "Base Layer.Attacks.Skill1";              // 动画状态
        public const float TRIGGER_TIME = 0.4f;                                     // 动画开始点
        public const float EXIT_TIME = 1.0f;                                        // 动画结束点
        protected PhantomParticle _effect = null;                                   // 特效
        protected float _spreadSpeed = 75;                                          // 扩散速度
        /// <summary>
        /// Cleared at the trigger and filled as the wave passes, so each enemy is hurt and frozen
        /// at most once per cast even though the area query repeats every frame.
        /// </summary>
        protected List<UnitController> _hurtedUnits = new List<UnitController>();   // 受伤单位



        public Skill52(UnitController controller, StateProcess owner) : base(owner, controller, "Skill52") 
        {
            _useAgi = true;
        }

        /// <summary>
        /// The ground effect and damage are not started here; they wait for the trigger in
        /// SStateUpdate.
        /// </summary>
        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0);
            mC.LookAtPos(mC.GoalPos);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            if (_owner.CurBool[0]) _effect.StopSmoothly(0.1f);     // this cast's effect comes at its trigger
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // At the scaled trigger, the skill is spent, the ice effect is placed 8 units in front
            // of the caster with the visual's rotation, the camera shakes, and the hit list is
            // emptied for this cast.
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
                _effect = GameTool.ReleaseEffectAt("eft_ice_ground_fire|Skill52", mC.transform.position + mC.transform.forward * 8, mC.Visual.transform.rotation);
                EZCameraShake.CameraShaker.Instance.StartShake(2, 16, 1.0f, 0.5f, 0.6f);
                _hurtedUnits.Clear();
            }
            if (owner.CurBool[0])
            {
                // Wave reach grows linearly from the trigger: dis = 75 × (elapsed − trigger). With
                // FixedAnimTime of 1, 0.2 s after the 0.4 s trigger gives 15, and at the 1.0 s
                // exit it reaches 45.
                var dis = _spreadSpeed * (owner.CurStateElapsedTime - TRIGGER_TIME / FixedAnimTime);
                // The rectangle query is repeated each frame with the growing length, so units
                // already inside are found again; _hurtedUnits filters them out.
                var units = GameTool.GetEnemiesInRect(mC, 10, dis);
                for (int i = 0; i < units.Count; i++)
                {
                    if (!_hurtedUnits.Contains(units[i]))
                    {
                        _hurtedUnits.Add(units[i]);
                        var diff = units[i].transform.position - mC.VisualPos;
                        // Same near-zero guard as Skill51: within 1 unit, the caster's forward
                        // becomes the hit direction.
                        if (diff.sqrMagnitude < 1) diff = mC.transform.forward;
                        units[i].Hurt(mC, Damage(units[i]), diff.normalized, "eft_missile_snow_explode|Skill52", SceneObjects.EHitDir.Forward, 50.0f, 0.2f);
                        units[i].Data.BuffMgr.AddBuff("BuffFreeze", Data.Level, mC);
                    }
                }
            }
            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
            {
                return "SIdle";
            }
            return mStateName;
        }


    }

    public class Skill53 : SkillBase
    {
        
        public const string ANIM = "Base Layer.Attacks.SpinAttackLoop";             // 动画状态
        public float TRIGGER_TIME = 0f;                                             // 动画开始点
        public float EXIT_TIME = 5.0f;                                              // 动画结束点
        public float SPEED = 28;                                                    // 移动速度
        protected PhantomParticle _effect = null;                                   // 特效
        /// <summary>
        /// Time since the last damage tick, advanced by Time.deltaTime in SStateUpdate.
        /// </summary>
        protected float _checkTime = 0;



        public Skill53(UnitController controller, StateProcess owner) : base(owner, controller, "Skill53") 
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.Animator.Play(ANIM, 0, 0);
            mC.Visual.Animator.SetBool("SpinAttack", true);
            mC.LookAtPos(mC.GoalPos);
            // Starting the tick timer at 0.6, above the 0.5 threshold, makes the first update deal
            // damage at once instead of after half a second.
            _checkTime = 0.6f;
            _effect = GameTool.ReleaseEffectAt("eft_circle_slash_loop|Skill53", mC.Visual.CenterSlot.position);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        /// <summary>
        /// Clears the SpinAttack bool and fades the effect over 0.5 s, the same cleanup the timed
        /// exit does.
        /// </summary>
        public override void SSInterruptedExit(string goalState)
        {
            mC.Visual.Animator.SetBool("SpinAttack", false);
            _effect.StopSmoothly(0.5f);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // With TRIGGER_TIME at 0, this spends the skill on the first update whose elapsed time
            // is above zero.
            if (owner.CurStateElapsedTime > TRIGGER_TIME && owner.Flag(0))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }
            // The loop effect follows CenterSlot each frame, since the caster keeps moving during
            // the spin.
            _effect.transform.position = mC.Visual.CenterSlot.position;
            _checkTime += Time.deltaTime;
            // Damage ticks whenever more than 0.5 s has built up. The timer resets to 0, dropping
            // any leftover time, so ticks come slightly more than 0.5 s apart. Over the 5 s spin
            // that gives up to about ten hits on an enemy that stays within radius 12.
            if (_checkTime > 0.5f)
            {
                var list = GameTool.GetEnemiesInRadius(mC, 12);
                _checkTime = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    var target = list[i];
                    var direction = target.Visual.transform.position - mC.Visual.transform.position;
                    target.Hurt(mC, Damage(target), direction, "eft_hit_blood|Battle", EHitDir.Left, 30.0f, 0.2f);
                }
            }
            // Each frame the move target is reset to the current target's VisualPos, with speed
            // scaled by the visual's AnimSpeed, so the spin chases a moving target.
            mC.SetMoveTarget(mC.CurTarget.VisualPos, SPEED * mC.Visual.AnimSpeed);

            if (owner.CurStateElapsedTime > EXIT_TIME)
            {
                mC.Visual.Animator.SetBool("SpinAttack", false);
                _effect.StopSmoothly(0.5f);
                return "SIdle";
            }
            return mStateName;
        }
    }

    public class Skill54 : SkillBase
    {
        public float RANGE = 15.0f;                                             // 怪物攻击范围
        public const string ANIM_ATTACK = "Base Layer.Attacks.Skill2";          // 动画状态
        public const float TRIGGER_TIME = 0.4f;                                 // 动画开始点
        public const float EXIT_TIME = 1.0f;                                    // 动画结束点
        protected PhantomParticle _effect = null;                               // 特效


        public Skill54(UnitController controller, StateProcess owner) : base(owner, controller, "Skill54") 
        {
            _useAgi = true;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0);
            // DoShine is given 1/FixedAnimTime, the same scale applied to the trigger and exit
            // times below.
            mC.Visual.DoShine(1 / FixedAnimTime);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // At the scaled trigger, the skill is spent, an ice burst plays at the caster, and
            // every enemy within RANGE of VisualPos gets Freeze with its computed damage and
            // Param1.
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);

                GameTool.ReleaseEffectAt("eft_ice_explode2|Skill54", mC.transform.position);
                var list = GameTool.GetEnemiesInRadius(mC, mC.VisualPos, RANGE);
                for (int i = 0; i < list.Count; i++)
                {
                    var diff = list[i].transform.position - mC.VisualPos;
                    if (diff.sqrMagnitude < 1) diff = mC.transform.forward;
                    list[i].Freeze(Damage(list[i]), mC, Data.Param1);
                }
            }
            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime)
            {
                return "SIdle";
            }
            return mStateName;
        }
    }

    public class Skill55 : SkillBase
    {
        public const string ANIM_ATTACK = "Base Layer.Attacks.Skill2";       // 动画状态
        public const float TRIGGER_TIME = 0f;                               // 动画开始点
        public const float EXIT_TIME = 5.0f;                                // 动画结束点
        protected PhantomParticle _effect = null;                           // 特效
        protected float _checkTime;                                         // 恢复检测时间



        public Skill55(UnitController controller, StateProcess owner) : base(owner, controller, "Skill55") 
        {
            _useAgi = false;
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            DoExit();
        }

        /// <summary>
        /// Cleanup shared by the timed exit and an interrupt: it clears Recover, stops the effect
        /// emitting and fades its sound over 0.3 s.
        /// </summary>
        private void DoExit()
        {
            mC.Visual.Animator.SetBool("Recover", false);
            _effect.StopEmit();
            SoundManager.StopEffectSound(_effect, 0.3f);
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            _effect = GameTool.ReleaseEffectAt("eft_ice_recover|Skill55", mC.Visual.CenterSlot.position - Vector3.up * 3f);
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0);
            mC.Visual.DoShineLoop(1.0f, 5.0f, 0.2f);
            mC.Visual.Animator.SetBool("Recover", true);
            _checkTime = 0;

            // Heals Param1 × MaxHP at once, truncated to int: with Param1 0.05 and MaxHP 1000 that
            // is 50, and a product below 1 heals 0. The skill is spent on entry, so an interrupted
            // heal still counts as used.
            float v = Data.Param1 * mC.Data.MaxHP;
            mC.AddHP(mC, "Skill55", (int)v);
            mC.Data.SkillMgr.ConsumeSkill(mStateName);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // A tick needs more than 1 s to build up and then resets to 0. After the heal on
            // entry, about four more follow before the 5 s exit, each the same Param1 × MaxHP
            // amount.
            _checkTime += Time.deltaTime;
            if (_checkTime > 1.0f)
            {
                _checkTime = 0;

                float v = Data.Param1 * mC.Data.MaxHP;
                mC.AddHP(mC, "Skill55", (int)v);
            }

            
            if (owner.CurStateElapsedTime > EXIT_TIME)
            {
                DoExit();
                return "SIdle";
            }
            return mStateName;
        }
    }

    public class Skill56 : SkillBase
    {
        public const string ANIM_ATTACK = "Base Layer.Attacks.Skill1";           // 动画状态
        public const float TRIGGER_TIME = 0.7f;                                	// 动画开始点
        public const float EXIT_TIME = 1.5f;                                	// 动画结束点
        protected PhantomParticle _effectL = null;                              // 左手技能特效
        protected PhantomParticle _effectR = null;                              // 右手技能特效



        public Skill56(UnitController controller, StateProcess owner) : base(owner, controller, "Skill56") 
        {
            _useAgi = false;
        }

        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            mC.Visual.Animator.Play(ANIM_ATTACK, 0, 0);
            // Faces CurTarget's position once on entry; SStateUpdate does not turn the caster
            // again.
            mC.LookAtPos(mC.CurTarget.transform.position);
            _effectL = GameTool.ReleaseEffectAt("eft_clap_warmup|Skill56", mC.Visual.WeaponLeft.transform.position);
            _effectR = GameTool.ReleaseEffectAt("eft_clap_warmup|Skill56", mC.Visual.WeaponRight.transform.position);
        }

        public override bool SCanBeInterrupt(string goalState)
        {
            return SState.Interruptable(goalState);
        }

        public override void SSInterruptedExit(string goalState)
        {
            _effectL.StopEmit();
            _effectR.StopEmit();
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // Both warm-up effects are moved to the current hand positions every frame while the
            // state runs.
            _effectL.transform.position = mC.Visual.WeaponLeft.transform.position;
            _effectR.transform.position = mC.Visual.WeaponRight.transform.position;
            // Uses the unscaled 0.7 s trigger. The camera shake gets EXIT_TIME as its first
            // argument, and the explosion plays 8 units in front of CenterSlot. Each enemy found
            // by GetEnemiesInRect(mC, 10, 11) is stunned with Param1, its damage and an upward hit
            // direction.
            if (owner.CurStateElapsedTime > TRIGGER_TIME && owner.Flag(0))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
                EZCameraShake.CameraShaker.Instance.StartShake(EXIT_TIME, 16, 0, 2.0f, 1.0f);
                // 对敌方造成伤害及晕眩
                var targets = GameTool.GetEnemiesInRect(mC, 10, 11);
                GameTool.ReleaseEffectAt("eft_clap_explode|Skill56", mC.Visual.CenterSlot.position + mC.Visual.transform.forward * 8, mC.Visual.transform.rotation);
                for (int i = 0; i < targets.Count; i++)
                {
                    targets[i].Stun(mC, Data.Param1, Damage(targets[i]), Vector3.up, "eft_hit_blood|Battle", EHitDir.Left, -1, 0.4f);
                }
            }
            if (owner.CurStateElapsedTime > EXIT_TIME)
            {
                return "SIdle";
            }
            return mStateName;
        }
    }

    public class Skill57 : SkillBase
    {
        public const string ANIM = "Base Layer.Attacks.Skill3";                  //动画状态
        public const float TRIGGER_TIME = 0.7f;                                  //动画开始点
        public const float EXIT_TIME = 1.4f;                                     //动画结束点
        /// <summary>
        /// Names that can be summoned and that SCanEnter counts; one is picked at random per cast,
        /// and a unit of either name counts toward the Param1 limit.
        /// </summary>
        public static string[] SNAKES = new string[] { "unit_e21_bunny", "unit_e22_bunny-rage" }; 
        protected PhantomParticle mEffect;
        protected MissileController mMissile;
        protected bool _isWarmingup = false;
        protected PhantomParticle _warmEffect;       

        public Skill57(UnitController controller, StateProcess owner) : base(owner, controller, "Skill57") 
        {
            
        }

        /// <summary>
        /// Same party count as Skill50: casting is allowed while the number of party members named
        /// in SNAKES is below (int)Param1.
        /// </summary>
        public override bool SCanEnter(string prevState)
        {
            var target = mC.gameObject.tag == GameDef.Party1Tag ? GameManager.BattleMgr.Party1 : GameManager.BattleMgr.Party2;
            var snakesCount = 0;
            for (int i = 0; i < target.Count; i++)
            {
                for (int j = 0; j < SNAKES.Length; j++)
                {
                    if (SNAKES[j] == target[i].name)
                    {
                        snakesCount++;
                    }
                }
            }
            return snakesCount < (int)Data.Param1;
        }

        public override void SSInterruptedExit(string goalState)
        {
            DoExit();
        }

        private void DoExit()
        {
            _warmEffect.StopEmit();
        }

        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);
            mC.Visual.Animator.Play(ANIM, 0, 0.0f);
            // The circle is placed 8 units ahead of CenterSlot along the visual's facing. The
            // flash, arrival effect and spawn below use the same point, and unlike Skill50 the
            // circle is not moved afterwards.
            _warmEffect = GameTool.ReleaseEffectAt("eft_summon_red|Skill57", mC.Visual.CenterSlot.position + mC.Visual.transform.forward * 8);
            _isWarmingup = true;
        }

        public override string SStateUpdate(StateProcess owner)
        {
            AnimatorStateInfo curStateInfo = mC.Visual.CurStateInfo;

            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime - 0.1f && owner.Flag(2))
            {
                _warmEffect.StopEmit();
                GameTool.ReleaseEffectAt("eft_disappear_flash2|Skill57", mC.Visual.CenterSlot.position + mC.Visual.transform.forward * 8);
                GameTool.ReleaseEffectAt("eft_appear_red|Skill57", mC.Visual.CenterSlot.position + mC.Visual.transform.forward * 8);
            }
            if (owner.CurStateElapsedTime > TRIGGER_TIME / FixedAnimTime && owner.Flag(0))
            {
                _isWarmingup = false;
                // Summon level is 80% of the caster's, truncated: level 7 gives (int)5.6 = 5, and
                // level 1 gives 0.
                var go = GameManager.BattleMgr.AddUnitToPos(SNAKES[UnityEngine.Random.Range(0, SNAKES.Length)] + "|Skill57", (int)(mC.Data.Level * 0.8f), mC.gameObject.tag, mC.Visual.CenterSlot.position + mC.Visual.transform.forward * 8, mC.Data.Reborn);
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }
            // The exit again needs flag slot 1 as well as the scaled exit time.
            if (owner.CurStateElapsedTime > EXIT_TIME / FixedAnimTime && owner.Flag(1))
            {
                return "SIdle";
            }
            return mStateName;
        }

    }

    public class Skill58 : SkillBase
    {
        public const string ANIM_ATTACK1 = "Base Layer.Attacks.Attack1";                //动画状态
        public const string ANIM_ATTACK2 = "Base Layer.Attacks.Attack2";                //动画状态
        public const string ANIM_ATTACK3 = "Base Layer.Attacks.Attack3";                //动画状态
        public const string ANIM_IDLE = "Base Layer.Idle";                              //动画状态
        public const string ANIM_TRANS = "Base Layer.Attacks.Attack3 -> Base Layer.Attacks.Attack1";   //动画过渡点

        public Skill58(UnitController controller, StateProcess owner) : base(owner, controller, "Skill58")
        {
            _useAgi = true;
        }

        /// <summary>
        /// Starts the combo at step 1. If the Attack parameter is already 1 or the caster comes
        /// from SMove, only the trigger is set; otherwise Attack1 is also forced to play.
        /// </summary>
        public override void SStateEnter(string prevState)
        {
            mC.Visual.TriggerRun(false);
            mC.Visual.ShowWeapon(true);

            if (mC.Visual.Animator.GetInteger("Attack") == 1 || prevState == "SMove")
            {
                mC.Visual.TriggerAttack(1);
            }
            else
            {
                mC.Visual.Animator.Play(ANIM_ATTACK1);
                mC.Visual.TriggerAttack(1);
            }
            mC.LookAtPos(mC.CurTarget.transform.position); //针对攻速调整
        }

        /// <summary>
        /// Chains to the next combo step when CheckSkill(…, 0) allows another use. The current clip
        /// sets the next trigger in the order 1→2→3→1, and that step's flag slot is cleared so its
        /// ConsumeSkill call in SStateUpdate can run again. It returns true in every case.
        /// </summary>
        public override bool SStateReset()
        {
            if (!mC.Data.SkillMgr.CheckSkill(this.mStateName, 0))
            {
                return true;
            }
            AnimatorStateInfo curStateInfo = mC.Visual.CurStateInfo;

            if (curStateInfo.IsName(ANIM_ATTACK1))
            {
                mC.Visual.TriggerAttack(2);
                _owner.CurBool[2] = false;
            }
            else if (curStateInfo.IsName(ANIM_ATTACK2))
            {
                mC.Visual.TriggerAttack(3);
                _owner.CurBool[3] = false;
            }
            else if (curStateInfo.IsName(ANIM_ATTACK3))
            {
                mC.Visual.TriggerAttack(1);
                _owner.CurBool[1] = false;
            }
            return true;
        }

        public override void SSInterruptedExit(string goalState)
        {
            mC.Visual.TriggerAttack(-1);
            mC.Visual.ShowWeapon(false);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // Leaves to SIdle and hides the weapon as soon as the target is dead.
            if (mC.CurTarget.IsDead)
            {
                mC.Visual.TriggerAttack(-1);
                mC.Visual.ShowWeapon(false);
                return "SIdle";
            }
            mC.LookAtPos(mC.CurTarget.transform.position); //针对攻速调整
            AnimatorStateInfo curStateInfo = mC.Visual.CurStateInfo;

            // Only in Auto mode does the state chain by itself. It leaves when the target is
            // outside the attack radius; otherwise it queues the next step, in the same 1→2→3→1
            // order as SStateReset, on each frame the skill is available. In other modes only
            // SStateReset advances the combo.
            if (mC.Mode == UnitController.EMode.Auto)
            {
                if (!GameTool.CheckEnemyInAttackRadius(mC, mC.CurTarget, 1f))
                {
                    mC.Visual.TriggerAttack(-1);
                    mC.Visual.ShowWeapon(false);
                    return "SIdle";
                }

                if (mC.Data.SkillMgr.CheckSkill(this.mStateName, 0))
                {
                    if (curStateInfo.IsName(ANIM_ATTACK1))
                    {
                        mC.Visual.TriggerAttack(2);
                        owner.CurBool[2] = false;
                    }
                    else if (curStateInfo.IsName(ANIM_ATTACK2))
                    {
                        mC.Visual.TriggerAttack(3);
                        owner.CurBool[3] = false;
                    }
                    else if (curStateInfo.IsName(ANIM_ATTACK3))
                    {
                        mC.Visual.TriggerAttack(1);
                        owner.CurBool[1] = false;
                    }
                }
            }


            //消耗技能点要在最后才有效，不然会有问题
            if (curStateInfo.IsName(ANIM_ATTACK1) && owner.Flag(1))
            {
                // Each swing spends the skill once, under the flag slot matching its step;
                // clearing that slot when the step is queued lets it be spent again.
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }
            else if (curStateInfo.IsName(ANIM_ATTACK2) && owner.Flag(2))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }
            else if (curStateInfo.IsName(ANIM_ATTACK3) && owner.Flag(3))
            {
                mC.Data.SkillMgr.ConsumeSkill(mStateName);
            }

            // CurBool[0] records that Attack1 has been reached. After that, a return to Idle means
            // the combo ran out and the state exits, while an Idle seen before Attack1 starts does
            // not end it.
            if (curStateInfo.IsName(ANIM_ATTACK1))
            {
                owner.CurBool[0] = true;
            }
            if (curStateInfo.IsName(ANIM_IDLE) && owner.CurBool[0])
            {
                mC.Visual.TriggerAttack(-1);
                mC.Visual.ShowWeapon(false);
                return "SIdle";
            }
            return mStateName;
        }
    }

    //远程攻击
    public class Skill59 : SkillBase
    {
        public const string ANIM_ATTACK1 = "UpperBody.RangeAttack1";                //动画状态

        public Skill59(UnitController controller, StateProcess owner) : base(owner, controller, "Skill59")
        {
            _useAgi = true;
        }


        /// <summary>
        /// Plays the ranged attack on the upper-body layer by raising layer 1's weight to 1 and
        /// firing RangeAttack1Trigger. It also sets the melee Attack value to -1 and spends the
        /// skill immediately.
        /// </summary>
        public override void SStateEnter(string prevState)
        {
            mC.LookAtPos(mC.GoalPos);

            mC.Visual.TriggerRun(false);
            mC.Visual.ShowWeapon(true);

            mC.Visual.Animator.Play(ANIM_ATTACK1);
            mC.Visual.Animator.SetLayerWeight(1, 1);
            mC.Visual.Animator.SetBool("Aiming", false);
            mC.Visual.Animator.SetTrigger("RangeAttack1Trigger");

            mC.Visual.TriggerAttack(-1);

            mC.Data.SkillMgr.ConsumeSkill(mStateName);
        }

        /// <summary>
        /// Returns true and changes nothing, unlike Skill58, which chains a new step here.
        /// </summary>
        public override bool SStateReset()
        {            
            return true;
        }


        /// <summary>
        /// Drops layer 1's weight to 0 so the upper-body pose no longer overrides the base layer.
        /// </summary>
        public override void SSInterruptedExit(string goalState)
        {
           mC.Visual.Animator.SetLayerWeight(1, 0);
        }

        public override string SStateUpdate(StateProcess owner)
        {
            // Reads layer 1 directly, since that is where the shot plays.
            AnimatorStateInfo curStateInfo = mC.Visual.Animator.GetCurrentAnimatorStateInfo(1);

            // The Flag(0) check has an empty body. The else branch keys the exit on CurBool[0], so
            // the state ends only once that slot is set and layer 1 is no longer in the clip; this
            // keeps the frames before the clip starts from ending the state.
            if (curStateInfo.IsName(ANIM_ATTACK1))
            {
                if (owner.Flag(0))
                {
                }
            }
            else
            {
                if (owner.CurBool[0])
                {
                    mC.Visual.Animator.SetLayerWeight(1, 0);
                    return "SIdle";
                }

            }
          
            return mStateName;
        }
    }


}
