using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace Game
{
    [System.Serializable]
    public class SkillData : BuffContainer, ISaveable
    {
        [HideInInspector]
        public static string[] BUFFSKILLS = {
            "BuffLightningAwake",
            "BuffIceShield",
            "BuffSoulShield",
            "BuffFireAwake",
            "BuffLightningSword",
            "BuffLightningSword",
            "BuffBloodAwake",
            "BuffFireRecover"
        };
        public string PrefId;
        public int Level;
        public bool Locked = false;
        [HideInInspector]
        public bool Triggered;
        protected int mCurGauge;
        protected float mCurCD;
        protected SkillDataPref mDataPref = null;
        protected float _startCD = -1;
        protected UnitController _controller;
        protected int _index;
        public SkillData()
        {
        }

        public override string ToString()
        {
            return PrefId + "|" + Level;
        }
        public UnitController Controller { get { return _controller; } }
        public float StartCD { get { return _startCD; } }
        public int CurGauge { get { return mCurGauge; } }
        public int MaxGauge { get { return DataPref.GetMaxGauge(Level); } }
        public float Power { get { return DataPref.GetPower(Level); } }
        public float Param1 { get { return DataPref.GetParam1(Level); } }
        public float CDTime { get { return DataPref.GetCD(Level); } }
        public float CurCDP { get { return _startCD >= 0 ? 1 - _startCD / DataPref.StartCD : mCurCD / CDTime; } }
        public SkillDataPref DataPref
        {
            get
            {
                if (mDataPref == null)
                {
                    GameObject SkillPref = Resources.Load("Skills/" + PrefId) as GameObject;
                    if (SkillPref == null)
                        return null;
                    mDataPref = SkillPref.GetComponent<SkillDataPref>();
                }
                return mDataPref;
            }
        }
        public void Upgrade()
        {
            Level++;
            if (Level > SkillDataPref.MAX_LEVEL)
            {
                Debug.LogWarning("skill level exceeds max level!");
                Level = SkillDataPref.MAX_LEVEL;
            }
        }
        public void Init(UnitController unit, int index)
        {
            if (mDataPref == null)
            {
                GameObject SkillPref = Resources.Load("Skills/" + PrefId) as GameObject;
                mDataPref = SkillPref.GetComponent<SkillDataPref>();
            }

            mCurGauge = DataPref.GetMaxGauge(Level);
            mCurCD = 0;
            _startCD = DataPref.StartCD;
            _controller = unit;
            _index = index;
            Triggered = false;

            if (_startCD > 0)
            {
                mCurGauge = 0;
            }
        }
        public bool Available(int min = 0)
        {
            if (Locked)
                return false;
            return _startCD < 0 && mCurGauge > min;
        }
        public int Consume()
        {
            mCurGauge--;
            Triggered = true;
            if (mCurGauge < 0)
                mCurGauge = 0;
            return mCurGauge;
        }
        public void RefreshCD()
        {
            mCurGauge = MaxGauge;
            if (_controller == GameManager.BattleMgr.Player && !GameManager.BattleMgr.BattleFinished)
                BattleUIManager.Instance.UISkillBar.RefreshGauge(_index, mCurGauge);
            mCurCD = 0;
        }
        public void UpdateCD()
        {
            if (_startCD > 0)
            {
                _startCD -= Time.deltaTime;
                if (_startCD <= 0)
                    mCurGauge = MaxGauge;
                return;
            }

            for (int i = 0; i < BUFFSKILLS.Length; ++i)
            {
                if(_controller.Data.BuffMgr.HasBuff(BUFFSKILLS[i]) &&
                    DataPref.TriggerType == ESkillTrigger.SelfClick)
                {
                    return;
                }
            }

            if (mCurGauge > 0)
            {
                mCurCD = 0;
                return;
            }
            float cdp = 1 - _controller.Data.CDReduction;
            if (cdp < 0.1f)
                cdp = 0.1f;
            mCurCD += Time.deltaTime / cdp;
            if (mCurCD >= CDTime)
            {
                mCurGauge = MaxGauge;
                if (_controller == GameManager.BattleMgr.Player && !GameManager.BattleMgr.BattleFinished)
                    BattleUIManager.Instance.UISkillBar.RefreshGauge(_index, mCurGauge);
                mCurCD = 0;
            }
        }
        //计算伤害的方法很多种，在具体技能中自己实现
        public int CalculateDamage(UnitController target)
        {
            float power = Power * _controller.Data.Atk;
            //伤害计算 (攻击力+加成%)*（1-减免%）
            int damage = (int)(power * (1 + _controller.Data.DamageAddition) * (1 - target.Data.DamageCut));
            damage = Mathf.RoundToInt(damage * GameDef.DAMAGE_FIX);
            if (Application.isEditor && _controller.ControlType == UnitController.EType.Player)
                damage += damage * GameManager.BattleMgr.PlayerDamageDebug;
            return damage;
        }
        //计算伤害的方法很多种，在具体技能中自己实现
        public int CalculateDamage(UnitController target, float power)
        {
            float Power = power * _controller.Data.Atk;
            //伤害计算 (攻击力+加成%)*（1-减免%）
            int damage = (int)(Power * (1 + _controller.Data.DamageAddition) * (1 - target.Data.DamageCut));
            return damage;
        }
        public override void RetrieveBuffs() { base.RetrieveBuffs(); }
        public void SaveToFile(BinaryWriter bw)
        {

        }
        public void LoadFromFile(BinaryReader br)
        {

        }
    }
    [System.Serializable]
    public class SkillManager
    {
        protected UnitController _controller;
#if UNITY_EDITOR
        [AdvancedInspector.Collection(AlwaysExpanded=true)]
#endif
        public List<SkillData> SkillList = new List<SkillData>();
        public SkillManager()
        {
        }
        public void Init(UnitController uc)
        {
            for (int i = 0; i < SkillList.Count; ++i)
            {
                SkillList[i].Init(uc, i);
            }
            _controller = uc;
        }
        public override string ToString()
        {
            string str = "";
            if (SkillList != null)
            {
                for (int i = 0; i < SkillList.Count; ++i)
                {
                    if(SkillList[i].Locked)
                    {
                        str += (SkillList[i].PrefId + "[Locked]" + "|");
                    }
                    else
                    {
                        str += (SkillList[i].PrefId + ":" + SkillList[i].Level + "|");
                    }
                    
                }
            }
            return str;
        }
        public void RefreshSkills()
        {
            for (int i = 0; i < SkillList.Count; ++i)
            {
                if (SkillList[i].CurGauge < SkillList[i].MaxGauge)
                    SkillList[i].RefreshCD();
            }
        }
        //检测可释放的技能
        public string CheckDoSkill(ESkillTrigger type)
        {
            if (GameManager.BattleMgr.InTutorial && GameManager.BattleMgr.StateProcess.CurrentState != "STutorial")
                return string.Empty;

            if (!CommonUIManager.Instance.InfoFinished())
                return string.Empty;
            if (TutorialUIManager.Instance != null && TutorialUIManager.Instance.Confirm.gameObject.activeSelf)
                return string.Empty;
            if(TutorialUIManager.Instance != null && TutorialUIManager.Instance.CurrentState == "SDashTutorial" && type != ESkillTrigger.PlayerDash)
                return string.Empty;

            if(GameManager.BattleMgr.InTutorial)
            {
                if (TutorialUIManager.Instance.Pics.gameObject.activeSelf)
                    return string.Empty;
                if (TutorialUIManager.Instance.Confirm.gameObject.activeSelf)
                    return string.Empty;
                if (TutorialUIManager.Instance.CurrentState == "SIntro" || TutorialUIManager.Instance.CurrentState == "SHandAdjust"
                    || TutorialUIManager.Instance.CurrentState == "SMoveTutorial" || TutorialUIManager.Instance.CurrentState == "SSummonEnemy")
                    return string.Empty;
                if (TutorialUIManager.Instance.CurrentState == "SAttackTutorial" && type != ESkillTrigger.ShortAttack)
                    return string.Empty;
                if (TutorialUIManager.Instance.CurrentState == "SSlashTutorial" && type != ESkillTrigger.EnemySlash)
                    return string.Empty;
                if (TutorialUIManager.Instance.CurrentState == "SKillEnemy1" && type != ESkillTrigger.EnemySlash && type != ESkillTrigger.ShortAttack)
                    return string.Empty;
                if (TutorialUIManager.Instance.CurrentState == "STapGroundTutorial" && type != ESkillTrigger.GroundClick)
                    return string.Empty;
                if (TutorialUIManager.Instance.CurrentState == "SHoldTutorial" && type != ESkillTrigger.Hold)
                    return string.Empty;                    
            }

            for (int i = 0; i < SkillList.Count; ++i)
            {
                if (SkillList[i].DataPref.TriggerType == type)
                {
                    if(!SkillList[i].Locked && SkillList[i].Available())
                    {
                        if (_controller.ControlType == UnitController.EType.Player)
                        {
                            BattleUIManager.Instance.UISkillBar.ShowAvailable(i);
                        }
                        return SkillList[i].DataPref.gameObject.name;
                    }
                    else if (_controller.ControlType == UnitController.EType.Player)
                        BattleUIManager.Instance.UISkillBar.ShowUnAvailable(i);
                }
            }
            return string.Empty;
        }
        public bool CheckSkill(string name, int gauge = 0)
        {
            for (int i = 0; i < SkillList.Count; ++i)
            {
                if (SkillList[i].DataPref.name == name)
                {
                    return SkillList[i].Available(gauge) && !SkillList[i].Locked;
                }
            }
            return false;
        }
        public bool ContainsSkill(string name)
        {
            for (int i = 0; i < SkillList.Count; ++i)
            {
                if (SkillList[i].DataPref.name == name)
                {
                    return true;
                }
            }
            return false;
        }
        public void ConsumeSkill(string sname)
        {
            if (GameManager.BattleMgr.DebugNoCD)
                return;

            for (int i = 0; i < SkillList.Count; ++i)
            {
                if (SkillList[i].DataPref.name == sname)
                {
                    int gauge = SkillList[i].Consume();
                    if (_controller == GameManager.BattleMgr.Player)
                        BattleUIManager.Instance.UISkillBar.ConsumeGauge(i, gauge+1);

                    return;
                }
            }
            Debug.LogError("can't find properly skill in skill manager:" + sname);
        }
        public SkillData GetSkillData(string name, bool ignoreError = false)
        {
            for (int i = 0; i < SkillList.Count; ++i)
            {
                if (SkillList[i].DataPref.name == name)
                {
                    return SkillList[i];
                }
            }

            if (!ignoreError)
                Debug.LogError("can't find properly skill in skill manager:" + name);
            return null;
        }
        public int GetSkillIndex(SkillData skill)
        {
            for (int i = 0; i < SkillList.Count; ++i)
            {
                if (SkillList[i].PrefId == skill.PrefId)
                {
                    return i;
                }
            }

            return 0;
        }
        public void UpdateCD()
        {
            for (int i = 0; i < SkillList.Count; ++i)
                SkillList[i].UpdateCD();
        }

        public void AddSkill(SkillData skill)
        {
            skill.OnEquip();
            SkillList.Add(skill);
        }

        public void RemoveSkill(SkillData skill)
        {
            skill.OnRemove();
            SkillList.Remove(skill);
        }

        public int AvailableSkillCount()
        {
            int count = 0;
            for(int i = 0; i < SkillList.Count; ++i)
            {
                if (SkillList[i].PrefId == "Skill5" || SkillList[i].Locked)
                    continue;
                if (SkillList[i].Available())
                    count++;
            }
            return count;
        }
    }
}
