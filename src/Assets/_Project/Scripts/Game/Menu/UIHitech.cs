/*
 * Shows a unit's info panel: five skill thumbnails, localized name, level and reborn count.
 * Activate fades the panel in, restarts two animators and starts endless blinking loops on every
 * Dots and Pots image. Before it starts new tweens, it kills the ones from an earlier call.
 * OnSkillClicked finds the thumbnail behind the selected UI object and opens its skill detail
 * view.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace Game
{
    public class UIHitech: MonoBehaviour
    {
        public Animator                     CenterAnim;
        public Animator                     BottomAnim;
        public Image[]                      Dots;
        public Image[]                      Pots;
        public CanvasGroup                  Group;
        public RectTransform                InfoRect;
        public UISkillThumb[]               skills;
        public TextMeshProUGUI TName;
        public TextMeshProUGUI TLevel;
        public TextMeshProUGUI TReborn;
        public UISkillDetail                SkillDetail;

        protected UnitData                  _unit;
        protected DG.Tweening.Tweener       _alphaT;
        protected DG.Tweening.Tweener       _posT;

        public void Activate(UnitData unit)
        {
            gameObject.SetActive(true);

            // Exactly five slots are filled, so both skills and the unit's SkillList need at least
            // five entries.
            for (int i = 0; i < 5; i++)
            {
                skills[i].Activate(
                    unit.SkillMgr.SkillList[i]);
            }

            _unit = unit;

            // The localization key is built from the lower-cased PrefId; for example, PrefId "P2"
            // gives "ui_name_p2".
            TName.text = LOCTABLE.GetString("ui_name_" + _unit.PrefId.ToLower());
            TLevel.text = "Lv. " + _unit.Level;
            // For example, Reborn 2 gives the localized reborn label followed by " 2/3".
            TReborn.text = LOCTABLE.GetString("ui_reborn") + " " + _unit.Reborn + "/3";


            // Killing the earlier tweens keeps repeated Activate calls from running two fades or
            // moves on the same target.
            if (_alphaT != null) _alphaT.Kill(false);
            if (_posT != null) _posT.Kill(false);

            Group.alpha = 0.0f;
            // Alpha is reset to zero first, so the panel waits 0.3 s and then fades to fully
            // visible over 0.8 s.
            _alphaT = Group.DOFade(1.0f, 0.8f).SetDelay(0.3f);
            InfoRect.anchoredPosition = new Vector2(0f, 0f);
            _posT = InfoRect.DOAnchorPos(new Vector2(0f, 0f), 0.8f);

            // Both clips restart from normalized time 0 on layer 0 on every activation.
            BottomAnim.Play("HiTechBottom", 0, 0.0f);
            CenterAnim.Play("HiTechClamp", 0, 0.0f);

            foreach (var dot in Dots)
            {
                // These kills find the looping sequences because each sequence is registered with
                // SetTarget on its image; the color is then cleared before the new loop starts.
                DG.Tweening.DOTween.Kill(dot, false);
                dot.color = Color.clear;
            }

            foreach (var p in Pots)
            {
                DG.Tweening.DOTween.Kill(p, false);
                p.color = Color.clear;
            }

            for (int i = 0; i < Dots.Length; i++)
            {
                var sq = DG.Tweening.DOTween.Sequence();
                sq.Append(Dots[i].DOColor(Color.white, 0.15f));
                // The random pause is drawn once per dot when the sequence is built. This
                // desynchronizes the dots; for example, a 0.1 s pause gives a fixed 0.15 + 0.1 +
                // 0.2 = 0.45 s blink cycle that loops forever.
                sq.AppendInterval(Random.Range(0.05f, 0.15f));
                sq.Append(Dots[i].DOColor(Color.clear, 0.2f)).SetLoops(-1).SetTarget(Dots[i]);
            }

            for (int i = 0; i < Pots.Length; i++)
            {
                var sq = DG.Tweening.DOTween.Sequence();
                sq.Append(Pots[i].DOColor(Color.white, 0.15f));
                // Pots blink faster than Dots, with a shorter 0.05 to 0.1 s pause and a 0.15 s
                // fade out.
                sq.AppendInterval(Random.Range(0.05f, 0.1f));
                sq.Append(Pots[i].DOColor(Color.clear, 0.15f)).SetLoops(-1).SetTarget(Pots[i]);
            }
        }

        public void OnSkillClicked()
        {
            // The clicked button is expected to sit directly under a UISkillThumb, whose Skill is
            // then shown in the detail view.
            var obj = EventSystem.current.currentSelectedGameObject;

            if (obj == null || obj.transform.parent == null)
            {
                return;
            }
            var thumb = obj.transform.parent.GetComponent<UISkillThumb>();
            SkillDetail.Activate(thumb.Skill, true);
        }

        void Update()
        {}
    }
}
