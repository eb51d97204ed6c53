/*
 * Shows a hint popup that starts hidden, slides in with a bounce when activated, and on close
 * records in PlayerData that the hint should no longer show.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UIHint : MonoBehaviour
    {
        public UIShineBright Shine;
        public RectTransform Rect;

        private void Start()
        {
            gameObject.SetActive(false);
        }

        public void Activate()
        {
            gameObject.SetActive(true);
            Shine.DoShine();

            // The start position is reset before the tween, so every Activate replays the full 0.5
            // s slide from x 148.12 to -134.4.
            Rect.anchoredPosition = new Vector3(148.12f, 0);
            Rect.DOAnchorPos(new Vector3(-134.4f, 0), 0.5f).SetEase(Ease.OutBounce);
        }

        public void OnClose()
        {
            gameObject.SetActive(false);
            // Clearing the flag and saving it under "ShowHint" keeps the dismissal across
            // sessions.
            GameManager.Instance.PlayerData.ShowHint = false;
            GameManager.Instance.PlayerData.Save("ShowHint");
        }
    }
}
