using UnityEngine;
using System.Collections.Generic;

namespace Game
{
    [System.Serializable]
    public class UnitAttribute
    {
        public float AgiSpeed;
        public int Hp;
        public int Atk;
        public float DamageAddition;    //额外增加的伤害值
        public float DamageCut;         //伤害减免值
        public float AnimSpeedMultiplier;
        public float CDReduction;
        public void CloneTo(UnitAttribute ret)
        {
            ret.AgiSpeed = AgiSpeed;
            ret.Hp = Hp;
            ret.Atk = Atk;
            ret.DamageAddition = DamageAddition;
            ret.DamageCut = DamageCut;
            ret.AnimSpeedMultiplier = AnimSpeedMultiplier;
            ret.CDReduction = CDReduction;
        }
    }
    [System.Serializable]
    public class UnitData
    {
        [HideInInspector]
        public const int MAX_LEVEL = 99;
        [HideInInspector]
        public const int REBORN_LEVEL = 60;
        #region Config Parameter
#if UNITY_EDITOR
        [AdvancedInspector.Title("GetTitle")]
#endif
        public bool isBoss;
        public ESpec Spec = ESpec.Normal;
        public string PrefId = "P1";
        public string SoulId = "S1";
        public int CurStage;
        public bool CurStageFailed;
        public int Exp;
        public int Reborn;
        public int Level = 1;
        public int PosIndex = -1;
        public int AILevel = 0;
        public bool IsLocked = false;
        public bool MustExplode;
        public bool UseEmote;
#if UNITY_EDITOR
        [AdvancedInspector.Inspect("InspectEmote")]
#endif
        public float ProvokeP = 1;
#if UNITY_EDITOR
        [AdvancedInspector.Inspect("InspectEmote")]
#endif
        public float HurtP = 1;
#if UNITY_EDITOR
        [AdvancedInspector.Inspect("InspectEmote")]
#endif
        public float AngryP = 1;
        public bool DropHeart;
#if UNITY_EDITOR
        [AdvancedInspector.Group("Managers")]
#endif
        public SkillManager SkillMgr = new SkillManager();
#if UNITY_EDITOR
        [AdvancedInspector.Group("Managers")]
#endif
        public ItemManager ItemMgr = new ItemManager();
#if UNITY_EDITOR
        [AdvancedInspector.Group("Managers")]
#endif
        public BuffManager BuffMgr = new BuffManager();

#if UNITY_EDITOR
        [AdvancedInspector.Group("Debug", 1, 0.5f, 0, Priority=2)]
#endif
		public bool AIPaused;

#if UNITY_EDITOR
		[AdvancedInspector.Group("Debug")]
#endif
        public bool NoTakeDamage;
        #endregion
        #region fix parameter
        public bool UseFixData = false;
#if UNITY_EDITOR
        [AdvancedInspector.Inspect("InspectFixData", Priority = 3)]
        [AdvancedInspector.Background(1, 0, 1f)]
#endif
        public UnitDataFix FixData;
#if UNITY_EDITOR
        private AdvancedInspector.TitleAttribute GetTitle()
        {
            GameObject unit = null;
            if (Spec == ESpec.Normal)
            {
               
                unit = Resources.Load("Units/" + Spec.ToString() + "_" + Reborn.ToString()) as GameObject;
            }
            else
            {
                unit = Resources.Load("Units/" + Spec.ToString()) as GameObject;
            }

            mDataPref = unit.GetComponent<UnitDataPref>();
            return new AdvancedInspector.TitleAttribute(FontStyle.Normal, "Spec");
        }
#endif
        //字段绘制并不属于游戏配置数据中 但又不是调试信息 所有暂给优先级设定0
#if UNITY_EDITOR
        [AdvancedInspector.Inspect(Priority=0)]
#endif
		public void LoadSkillData()
		{	
			string ctrlprefid = "C" + PrefId;
			ControllerSlot slot = (Resources.Load("Controllers/" + (ctrlprefid)) as GameObject).GetComponent<ControllerSlot>();
			SoulId = slot.Data.SoulId;
			SkillMgr.SkillList = new List<SkillData>();
			foreach(SkillData sd in slot.Data.SkillMgr.SkillList)
			{
				SkillData newsd = new SkillData();
				newsd.PrefId = sd.PrefId;
				if(sd.PrefId == "Skill9")
					newsd.Level = 0;
				else
					newsd.Level = 0;
				SkillMgr.SkillList.Add(newsd);
			}
		}
#if UNITY_EDITOR
        private bool InspectFixData()
        {
            return UseFixData;
        }
        private bool InspectEmote()
        {
            return UseEmote;
        }
#endif
        public Dictionary<string, int> ResourceDic
        {
            get
            {
                return _resourceDic;
            }
            set
            {
                _resourceDic = value;
            }
        }
        public bool AllStageFinished { get { return CurStage >= GameManager.Instance.StageCount; } }
        #endregion
        #region fields
        protected UnitDataPref mDataPref;
        protected UnitController mController;
        protected int mCurHp;
        protected Dictionary<string, int> _resourceDic;
        protected bool _rebornTriggered = false;
        #endregion

        [HideInInspector]
        public float OriMaxHp = 0;
        #region constructors
        /// <summary>
        /// Constructor for Template.
        /// </summary>
        public UnitData()
        {
        }
        public override string ToString()
        {
            if (!Application.isPlaying)
            {
                ResetStatus();
            }

            return PrefId + ":" + Level + "|HP:" + MaxHP + "|ATK:" + Atk + "|AGI:" + AgiSpeed + "|Damage:" + GetTotalDamage();
        }
        public float GetTotalDamage()
        {
            float totalDamagePerSkill = 0;
            for (int i = 0; i < SkillMgr.SkillList.Count; ++i)
            {
                SkillData skillSlot = SkillMgr.SkillList[i];
                if (skillSlot.DataPref == null) continue;

                float damagePerSkill = skillSlot.MaxGauge * skillSlot.Power * Atk;
                totalDamagePerSkill += damagePerSkill;
            }

            return totalDamagePerSkill * (1 + DamageAddition);
        }
        public float GetDPS()
        {
            float totalDPS = 0;
            for (int i = 0; i < SkillMgr.SkillList.Count; ++i)
            {
                SkillData skillSlot = SkillMgr.SkillList[i];
                if (skillSlot.DataPref == null || skillSlot.Power == 0) continue;

                float damagePerSkill = skillSlot.MaxGauge * skillSlot.Power * Atk;
                damagePerSkill *= (1 + DamageAddition);
                totalDPS += damagePerSkill / (skillSlot.CDTime + 2 * skillSlot.MaxGauge);
            }

            return totalDPS;
        }
        #endregion
        #region Additional Attribute
        public UnitController Controller
        {
            get
            {
                return mController;
            }
        }
        public UnitAttribute NudeAttribute { get { return mNudeAttribute; } }
        protected UnitAttribute mNudeAttribute = new UnitAttribute();
        protected UnitAttribute mTempAttribute = new UnitAttribute();
        /// <summary>
        /// 单位被定义好后赋于初始属性值的设定
        /// </summary>
        protected UnitDataPref DataPref
        {
            get
            {
                if (mDataPref == null)
                {
                    GameObject unit = null;
                    if (Spec == ESpec.Normal)
                    {

                        unit = Resources.Load("Units/" + Spec.ToString() + "_" + Reborn.ToString()) as GameObject;
                    }
                    else
                    {
                        unit = Resources.Load("Units/" + Spec.ToString()) as GameObject;
                    }

                    mDataPref = unit.GetComponent<UnitDataPref>();
                }
                return mDataPref;
            }
        }
        public void RefreshDataPref()
        {
            GameObject unit = null;
            if (Spec == ESpec.Normal)
            {

                unit = Resources.Load("Units/" + Spec.ToString() + "_" + Reborn.ToString()) as GameObject;
            }
            else
            {
                unit = Resources.Load("Units/" + Spec.ToString()) as GameObject;
            }

            mDataPref = unit.GetComponent<UnitDataPref>();
        }
        public bool RebornTriggered { get { return _rebornTriggered; } set { _rebornTriggered = value; } }
        public UnitAttribute GetAdditionAttribute()
        {
            mNudeAttribute.CloneTo(mTempAttribute);

            BuffMgr.ApplyAttribute(mTempAttribute);
            if (UseFixData) FixData.ApplyAttribute(mTempAttribute);
            ItemMgr.ApplyAttribute(mTempAttribute);

            return mTempAttribute;
        }
        public float AgiSpeed
        {
            get
            {
                UnitAttribute ret = GetAdditionAttribute();
                return ret.AgiSpeed;
            }
        }
        public float DamageAddition
        {
            get
            {
                UnitAttribute ret = GetAdditionAttribute();
                return ret.DamageAddition;
            }
        }
        public float DamageCut
        {
            get
            {
                UnitAttribute ret = GetAdditionAttribute();
                return ret.DamageCut;
            }
        }
        public float AnimSpeedMultiplier
        {
            get
            {
                UnitAttribute ret = GetAdditionAttribute();
                if (ret.AnimSpeedMultiplier < 0)
                    ret.AnimSpeedMultiplier = 0;
                return ret.AnimSpeedMultiplier;
            }
        }
        public float CDReduction
        {
            get
            {
                UnitAttribute ret = GetAdditionAttribute();
                if (ret.CDReduction < 0)
                    ret.CDReduction = 0;
                if (ret.CDReduction > 0.99f)
                    ret.CDReduction = 0.99f;
                return ret.CDReduction;
            }
        }
        /// <summary>
        /// 属性通用算法
        /// </summary>
        public int Atk
        {
            get
            {
                UnitAttribute ret = GetAdditionAttribute();
                return ret.Atk;
            }
        }
        public int MaxHP
        {
            get
            {
                UnitAttribute ret = GetAdditionAttribute();
                return ret.Hp;
            }
        }
        public int CurHp
        {
            get
            {
                return mCurHp;
            }
            set
            {
                if (NoTakeDamage && value < mCurHp)
                    return;

                if (value < mCurHp && Controller != null)
                    Controller.TakedDamage += mCurHp - value;

                mCurHp = value;

                mCurHp = Mathf.Clamp(mCurHp, 0, MaxHP);
            }
        }
        public float PHP { get { return (float)CurHp / MaxHP; } }
        public float PHPOri {get { return CurHp / OriMaxHp; } }
        #endregion
        #region Method
        /// <summary>
        /// upgrade, reset some or all levels.
        /// refresh some value.
        /// </summary>
        public void Upgrade()
        {
            Level++;
            if (Level > MAX_LEVEL)
            {
                Debug.LogWarning("exceed max level!");
                Level = MAX_LEVEL;
            }
            KTGameCenter.SharedCenter().SubmitScore(Level, "highest_level");
        }
        public void Init(UnitController unit)
        {
            mController = unit;
            SkillMgr.Init(unit);
            BuffMgr.Init(unit);
            ItemMgr.Init(unit);
        }
        public void Update()
        {
            SkillMgr.UpdateCD();
            BuffMgr.Update();
        }
        /// <summary>
        /// 关卡建模
        /// </summary>
        public void Build(ChallengeData.CUnit cunit, UnitData refer)
        {
            string ctrlprefid = "C" + cunit.Pref;
            ControllerSlot slot = (Resources.Load("Controllers/" + (ctrlprefid)) as GameObject).GetComponent<ControllerSlot>();
            PrefId = cunit.Pref;
            SoulId = slot.Data.SoulId;
			
            Level = refer.Level;
            Reborn = refer.Reborn;
            AILevel = slot.AILevels.Length - 1;
            Level = refer.Level;

            UseFixData = true;

            FixData = new UnitDataFix();
            FixData.FixData = cunit.GetAttr();
            int maxLevel = -1;
            foreach(SkillData sda in refer.SkillMgr.SkillList)
            {
                if(sda.Level > maxLevel)
                {
                    maxLevel = sda.Level;
                }
            }

            SkillMgr.SkillList = new List<SkillData>();
            for (int i = 0; i < slot.Data.SkillMgr.SkillList.Count; ++i)
            {
                SkillData skill = slot.Data.SkillMgr.SkillList[i];
                SkillData newskill = new SkillData();
                newskill.PrefId = skill.PrefId;
                newskill.Level = maxLevel;
                SkillMgr.SkillList.Add(newskill);
            }

            BuffMgr.BuffList = new List<BuffData>();
            BuffMgr.BuffList.Add(cunit.GetBuff());
            ItemMgr.ItemList = new List<ItemData>();

            RefreshDataPref();
        }

        public void ResetStatus()
        {
            DataPref.ResetAttribute(ref mNudeAttribute, Level);
            CurHp = MaxHP;
            OriMaxHp = MaxHP;
            _rebornTriggered = false;
        }
        #endregion
        public enum ESpec
        { 
            Normal,
            Weak,
            Strong,
        }
    }
}
