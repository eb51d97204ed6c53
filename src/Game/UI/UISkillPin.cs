/*
 * Shows one skill slot of a unit. Init binds the pin to entry skillIndex of the unit's
 * SkillMgr.SkillList, loads its icon from Resources and applies the skill's lock state. Every
 * Update then calls UpdateCD, which redraws the gauge count and fill from CurGauge/MaxGauge and
 * shows the cooldown overlay while the skill can't be used. ShowAvailable and ShowUnAvailable
 * flash the Feedback image white or red, and the red flash also adds a bounce-scale shake.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using TMPro;


namespace Game
{
    public class UISkillPin : MonoBehaviour
    {
        protected UnitData _data;
        protected int _index = 0;
        protected StateProcess mStateProcess = new  StateProcess(false);

        public UIShineBright Icon;
        public Image GargeBack;
        public Image GargeFront;
        public Image CDBack;
        public Image CDFront;
        public Image Frame;
        public Image Feedback;
        public TextMeshProUGUI GargeCount;
        public GameObject Lock;
        public Animator SkillIdentifier;

        protected SkillData _skillData;

        /// <summary>
        /// Cached strings for gauge values 0 through 20, used by UpdateCD each frame instead of
        /// ToString. CurGauge has to stay within 0..20 for that lookup.
        /// </summary>
        string[] intToString = new string[] {
            "0", "1", "2", "3", "4", "5", "6", "7", "8", "9",
            "10", "11", "12", "13", "14", "15", "16", "17", "18", "19", "20"
        };
        public SkillData Skill { get { return _skillData; } }

        protected DG.Tweening.Tweener _shakeTweener;

        public void SetLock(bool flag)
        {
            Lock.gameObject.SetActive(flag);
            // Locking deactivates the pin's own object, and unlocking reactivates it.
            gameObject.SetActive(!flag);
        }

        public void SetIdentifier(bool flag)
        {
            SkillIdentifier.gameObject.SetActive(flag);
        }

        public void ShowAvailable()
        {
            Feedback.color = Color.clear;
            Feedback.DOColor(Color.white, 0.2f).OnComplete(()=>{
                Feedback.DOColor(Color.clear, 0.1f);
            });
        }

        public void ShowUnAvailable()
        {
            Feedback.color = Color.clear;
            Feedback.DOColor(Color.red, 0.2f).OnComplete(()=>{
                Feedback.DOColor(Color.clear, 0.1f);
            });

            // The colour flash always restarts, but the shake is skipped while an earlier one is
            // still playing, so repeated calls don't restart the bounce.
            if (_shakeTweener != null && _shakeTweener.IsPlaying())
            {
                return;
            }

            // The pin jumps to 1.6x scale, then bounces down to 1.2x over 0.3 seconds.
            transform.localScale = Vector3.one * 1.6f;
            _shakeTweener = transform.DOScale(1.2f, 0.3f).SetEase(Ease.OutBounce);
        }

        public void DoBrightShine()
        {
            Icon.DoBrightShine();
        }

        public void Init(UnitData data, int skillIndex)
        {
            _data = data;
            _index = skillIndex;
            _skillData = _data.SkillMgr.SkillList[_index];

            GargeCount.text = _skillData.MaxGauge.ToString();

            string path = string.Empty;
            // The icon path is "UI/" plus the lowercased name of DataPref. A missing asset only
            // logs an error and leaves the current texture in place.
            path = "UI/" + _skillData.DataPref.name.ToLower();
            var texture = Resources.Load(path);
            if (texture == null)
            {
                Debug.LogError("skill icon doesn't exit:" + path);
            }
            else
            {
                var img = Icon.Image as RawImage;
                img.texture = texture as Texture;
            }
            Feedback.gameObject.SetActive(true);
            Feedback.color = Color.clear;

            SetLock(_skillData.Locked);
            SetIdentifier(false);
        }

        public void ConsumeGauge(int curGauge)
        {
            // Shows the gauge as it will be after one unit is spent. For example, curGauge 3 with
            // MaxGauge 5 shows "2" and a 0.4 fill.
            GargeCount.text = (curGauge - 1).ToString();

            var ratio = (curGauge - 1) / (float)_skillData.MaxGauge;
            GargeFront.fillAmount = ratio;
        }

        public void RefreshGauge(int curGauge)
        {
            // curGauge is ignored; the display is set to a full MaxGauge and a sound plays.
            GargeCount.text = _skillData.MaxGauge.ToString();
            GargeFront.fillAmount = 1f;

            SoundManager.Play("audio_info2|Battle");
        }

        public void UpdateCD()
        {
            if(_data == null)
            {
                return;
            }

            // Runs every frame, so it overwrites whatever ConsumeGauge or RefreshGauge set with
            // the live CurGauge.
            GargeCount.text = intToString[_skillData.CurGauge];

            var ratio = (float)_skillData.CurGauge / (float)_skillData.MaxGauge;
            GargeFront.fillAmount = ratio;

            // The skill counts as ready when it has at least one gauge and StartCD is negative. If
            // the cooldown overlay is still visible, the skill has just become ready, so the icon
            // shines once on that change.
            if (_skillData.CurGauge > 0 && _skillData.StartCD < 0f)
            {
                if(CDBack.gameObject.activeSelf)
                {
                    DoBrightShine();
                }
                CDFront.gameObject.SetActive(false);
                CDBack.gameObject.SetActive(false);
                return;
            }
            CDFront.gameObject.SetActive(true);
            CDBack.gameObject.SetActive(true);
            // CurCDP is inverted for the front fill; for example, CurCDP 0.25 gives a fill of
            // 0.75.
            CDFront.fillAmount = 1 - _skillData.CurCDP;
        }

        private void Update()
        {
            mStateProcess.Update();

            UpdateCD();
        }
    }
}
