/*
 * Shows a hidden letter element on demand, playing its shine and sliding it right with a bouncing
 * ease.
 */
using UnityEngine;
using DG.Tweening;

namespace Game
{
    public class UIChallengeLetter : MonoBehaviour
    {
        public UIShineBright Shine;

        public RectTransform Rect;
 
        void Start()
        {
            gameObject.SetActive(false);
        }

        public void Activate()
        {
            gameObject.SetActive(true);

            Shine.DoShine();

            // Resetting the start point first makes the slide replay on every call.
            Rect.anchoredPosition = new Vector3(-29,0);
            Rect.DOAnchorPos(new Vector3(25,0), 0.5f).SetEase(Ease.OutBounce);
        }
    }

}
