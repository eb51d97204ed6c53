/*
 * Flies a missile forward with growing speed after Activate, damaging or stunning overlapped units
 * of the chosen party, each unit at most once per activation. Update moves the object by OriSpeed
 * + Acceleration * elapsed per 60 fps frame and keeps the particle effects on its position. It
 * calls Deactivate after 3 seconds, or on the first hit when DestroyOnCollide is set. Once
 * inactive, Update waits until the sub-missile's object turns inactive (or the main missile's
 * object, if there is no sub-missile) and then hides this object.
 */
using System;
using System.Collections.Generic;
using PP;
using UnityEngine;
namespace Game
{
    public class MissileController : SkillObj
    {
        public PhantomParticle Missile;
        public PhantomParticle SubMissile;
        public string ExplodeEffect;

        public string BuffName;
        public int BuffLevel;
        public bool LookDirection;

        protected bool mActivated = false;
        protected float mElapsedTime = 0;

        protected SkillData mSkill;

        public float OriSpeed = 1;
        public float Acceleration = 5;

        public float Radius = 5;
        public GameObject MissileObj;

        public bool DoStun = false;

        public string CollisionParty = GameDef.Party2Tag;
        public float CollideOffset = 2;
        public string HitEffect = string.Empty;
        public string HitSound = string.Empty;

        public bool DestroyOnCollide = true;

        /// <summary>
        /// Holds the units already hit during the current activation; Activate replaces it with a
        /// new list, so a unit can be hit again on a later launch.
        /// </summary>
        protected List<UnitController> _collidedUnits = new List<UnitController>();

        public float BackStrength = -1; // self-defined backstrength

        public override void OnPreInit()
        {
            if (Missile != null)
            {
                Missile.Initialize(false);
            }
            if (SubMissile != null)
            {
                SubMissile.Initialize(false);
            }
        }

        public override void OnPreview()
        {
            if (Missile != null)
            {
                Missile.Reset();
            }
            if (SubMissile != null)
            {
                SubMissile.Reset();
            }
        }

        /// <summary>
        /// With resetEffect false, the main missile's effect is left running, while the sub-missile
        /// always restarts; the object, the flag and the timer are reset either way.
        /// </summary>
        public void Activate(SkillData skill, bool resetEffect = true)
        {
            this.gameObject.SetActive(true);
            mActivated = true;
            mElapsedTime = 0;
            mSkill = skill;

            if (MissileObj != null)
                MissileObj.SetActive(true);
            if (Missile != null)
            {
                if (resetEffect) Missile.Reset();
            }
            if (SubMissile != null)
            {
                SubMissile.Reset();
            }
            _collidedUnits = new List<UnitController>();
        }

        /// <summary>
        /// Clears the active flag without stopping either effect, so Update stops moving and
        /// hitting and only checks each frame whether the effect object has turned inactive.
        /// </summary>
        public void StopMove()
        {
            mActivated = false;
        }

        /// <summary>
        /// The main missile is stopped outright, but the sub-missile only stops emitting, so this
        /// object stays active until the sub-missile's object goes inactive.
        /// </summary>
        public void Deactivate()
        {
            mActivated = false;
            if (MissileObj != null)
                MissileObj.SetActive(false);

            Missile.Stop();

            if (SubMissile != null)
                SubMissile.StopEmit();
        }

        void Update()
        {
            if (!mActivated)
            {
                if (SubMissile != null)
                {
                    if (!SubMissile.gameObject.activeSelf)
                    {
                        this.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (!Missile.gameObject.activeSelf)
                    {
                        this.gameObject.SetActive(false);
                    }
                }
                return;
            }

            Missile.transform.position = this.transform.position;
            if (SubMissile != null)
            {
                SubMissile.transform.position = this.transform.position;
            }
            // The lifetime is a fixed 3 seconds, whatever the speed settings.
            mElapsedTime += Time.deltaTime;
            if (mElapsedTime > 3)
            {
                Deactivate();
                return;
            }

            // Example: with OriSpeed 1 and Acceleration 5, at 0.5 s elapsed the speed is 3.5 units
            // per 60 fps frame, which is about 210 units per second once multiplied by deltaTime *
            // 60.
            float curSpeed = Acceleration * mElapsedTime;
            float tarSpeed = OriSpeed + curSpeed;

            this.transform.position += this.transform.forward * tarSpeed * Time.deltaTime * 60;    // the speeds are per frame at 60 fps (Application.targetFrameRate)

            // Any CollisionParty other than Party1Tag scans Party2.
            List<UnitController> targets = (CollisionParty == GameDef.Party1Tag) ? GameManager.BattleMgr.Party1 :
                GameManager.BattleMgr.Party2;
            for (int i = 0; i < targets.Count; i++)
            {
                // Target and caster positions are flattened to the missile's height, so the hit
                // test is horizontal.
                Vector3 point = targets[i].Visual.transform.position;
                point.y = this.transform.position.y;
                Vector3 caster = mSkill.Controller.Visual.transform.position;
                caster.y = this.transform.position.y;
                Vector3 tmp = this.transform.position - caster;
                // toIn is measured from a point CollideOffset behind the missile, so units
                // slightly behind its tip still count; while the missile is within CollideOffset
                // of the caster, the missile's own position is used instead.
                Vector3 toIn = point - (this.transform.position - this.transform.forward * CollideOffset);
                if (tmp.sqrMagnitude <= CollideOffset * CollideOffset)
                {
                    toIn = point - this.transform.position;
                }
                float angle = Vector3.Angle(toIn, this.transform.forward);

                float disSqr = targets[i].Visual.RVORadius + Radius;
                disSqr *= disSqr;
                // A hit needs the target within 90 degrees of the flight direction and closer than
                // Radius plus the target's RVORadius; for example, Radius 5 and RVORadius 1 give a
                // squared limit of 36.
                if (angle < 90 && toIn.sqrMagnitude < disSqr)
                {
                    UnitController tar = targets[i];
                    if (!_collidedUnits.Contains(tar))
                    {
                        _collidedUnits.Add(tar);
                    }
                    else
                    {
                        continue;
                    }
                    // The effect name gets '|' plus the skill prefab name and the sound gets '|'
                    // plus the caster's PrefId; an empty HitEffect is passed on unchanged.
                    string fxName = HitEffect;
                    if (!string.IsNullOrEmpty(HitEffect))
                    {
                        fxName = fxName + "|" + this.mSkill.DataPref.name;
                    }
                    if (!String.IsNullOrEmpty(HitSound))
                    {
                       SoundManager.Play(HitSound+"|"+this.mSkill.Controller.Data.PrefId);
                    }
                    if (!DoStun)
                    {
                        
                    tar.Hurt(mSkill.Controller, mSkill.CalculateDamage(targets[i]), transform.forward,
                        fxName, EHitDir.Forward,BackStrength,0.4f,mSkill.PrefId);
                    }
                    else
                    {
						// With DoStun set, Stun replaces Hurt and receives mSkill.Param1 ahead of
						// the damage.
						tar.Stun(mSkill.Controller, mSkill.Param1,mSkill.CalculateDamage(targets[i]), transform.forward,
						fxName, EHitDir.Forward,BackStrength,0.4f,mSkill.PrefId);
                    }

                    if (!String.IsNullOrEmpty(ExplodeEffect))
                    {
                        // The explode effect comes from the shared pool, is placed at the target's
                        // CenterSlot and restarted; with LookDirection it faces opposite the
                        // flight direction.
                        PhantomParticle explode = ResourceCache.Pool.GetObject(
                         ExplodeEffect + "|" + this.mSkill.DataPref.name, true).GetComponent<PhantomParticle>();
                        explode.transform.position = tar.Visual.CenterSlot.position;
                        if (LookDirection)
                        {
                            explode.transform.rotation = Quaternion.LookRotation(-this.transform.forward);
                        }
                        explode.Reset();
                    }
					// Dead targets get no buff.
					if (tar.IsDead)
					{
						i--;    // its death took it out of targets
					}
                    else if (!string.IsNullOrEmpty(BuffName))
                    {
                        targets[i].Data.BuffMgr.AddBuff(BuffName, BuffLevel, mSkill.Controller);
                    }
                    // Without DestroyOnCollide, the missile keeps flying and can hit several
                    // units, each once.
                    if (DestroyOnCollide)
                    {
                        Deactivate();
                        return;
                    }
                }
            }

        }

        void OnDrawGizmosSelected()
        {
        }
    }

}
