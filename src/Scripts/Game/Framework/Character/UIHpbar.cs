using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// hp bar over a unit's head: HP shows the hp left, Damage the hp just lost draining down to it.
    /// party 1 always shows its bars, an enemy's bar shows for a while after its hp changes.
    /// </summary>
    public class UIHpbar : MonoBehaviour
    {
        public RectTransform CanvasRect;
        public RectTransform MyRectTransform;
        public GameObject Bar;
        public Image HP;
        public Image Damage;

        public float DrainSpeed = 0.6f;
        public float ShowTime = 2f;

        protected UnitVisual _visual;
        protected float _showTime;

        protected float Percent
        {
            get { return Mathf.Clamp01(_visual.Controller.Data.PHP); }
        }

        public void Initialize(UnitVisual visual)
        {
            _visual = visual;
            HP.fillAmount = Percent;
            Damage.fillAmount = Percent;
            _showTime = 0f;
            Bar.SetActive(_visual.AlwaysShowHpBar);
            UpdatePosition();
        }

        public void ReduceHP(float prevPercent)
        {
            Damage.fillAmount = Mathf.Max(Damage.fillAmount, prevPercent);
            HP.fillAmount = Percent;
            Show();
        }

        public void AddHP(float prevPercent)
        {
            HP.fillAmount = Mathf.Min(prevPercent, Percent);
            Show();
        }

        void Show()
        {
            _showTime = ShowTime;
            Bar.SetActive(true);
        }

        void LateUpdate()
        {
            float percent = Percent;
            HP.fillAmount = HP.fillAmount > percent ? percent : Mathf.MoveTowards(HP.fillAmount, percent, DrainSpeed * Time.deltaTime);
            Damage.fillAmount = Damage.fillAmount < HP.fillAmount ? HP.fillAmount : Mathf.MoveTowards(Damage.fillAmount, HP.fillAmount, DrainSpeed * Time.deltaTime);

            if (!_visual.AlwaysShowHpBar && _showTime > 0f)
            {
                _showTime -= Time.deltaTime;
                if (_showTime <= 0f)
                {
                    Bar.SetActive(false);
                }
            }

            UpdatePosition();
        }

        void UpdatePosition()
        {
            MyRectTransform.anchoredPosition = WorldToCanvas(CanvasRect, _visual.HeadSlot.position);
        }

        // a world position on the canvas (anchored to its centre), as UIStatus places itself; UIHPNumber uses it too
        public static Vector2 WorldToCanvas(RectTransform canvas, Vector3 world_position)
        {
            Camera camera = Camera.main;
            Vector3 viewportPosition = camera.WorldToViewportPoint(world_position);
            return new Vector2((viewportPosition.x * canvas.sizeDelta.x) - (canvas.sizeDelta.x * 0.5f),
                               (viewportPosition.y * canvas.sizeDelta.y) - (canvas.sizeDelta.y * 0.5f));
        }
    }
}
