// Stand-in for DG.Tweening ShortcutExtensions / DOTweenModuleUI (DOTween plugin): the DO* shortcuts the game calls on
// Transform, RectTransform, Graphic (Image) and CanvasGroup; each makes a running tween whose target is that component.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static readonly Func<float, float, float, float> LerpF = (a, b, t) => a + (b - a) * t;
        private static readonly Func<Vector3, Vector3, float, Vector3> LerpV3 = (a, b, t) => a + (b - a) * t;

        internal static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            return DOTween.Add(new TweenerCore<float>(target, get, set, LerpF, end, duration));
        }

        internal static Tweener V3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            return DOTween.Add(new TweenerCore<Vector3>(target, get, set, LerpV3, end, duration));
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return V3(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.position.y, y =>
            {
                var p = target.position;
                target.position = new Vector3(p.x, y, p.z);
            }, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localPosition.x, x =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(x, p.y, p.z);
            }, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.x, x =>
            {
                var s = target.localScale;
                target.localScale = new Vector3(x, s.y, s.z);
            }, endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.y, y =>
            {
                var s = target.localScale;
                target.localScale = new Vector3(s.x, y, s.z);
            }, endValue, duration);
        }

        // Shakes localPosition around where it is; ends back there (randomness and snapping are not used).
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato,
            float randomness, bool snapping, bool fadeOut)
        {
            return DOTween.Add(new ShakeTweener(target, () => target.localPosition, v => target.localPosition = v, duration,
                strength, vibrato, fadeOut));
        }

        // Kills the tweens whose target is this component (completing them first when complete).
        public static void DOKill(this Component target, bool complete = false)
        {
            // Returns nothing here, unlike DOTween, where DOKill and DOTween.Kill return how many
            // tweens they killed.
            DOTween.Kill(target, complete);
        }
    }

    public static class DOTweenModuleUI
    {
        private static readonly Func<Color, Color, float, Color> LerpC =
            (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = v,
                (a, b, t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t), endValue, duration));
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<Color>(target, () => target.color, c => target.color = c, LerpC, endValue, duration));
        }

        // Tweens only the alpha of the color.
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.color.a, a =>
            {
                var c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }
    }
}
