// Stand-in for DG.Tweening.Ease (DOTween plugin): the ease types the game uses, with the standard (Penner) formulas.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        /// <summary>
        /// Ten eases numbered from 0, unlike DOTween's enum, which starts with Unset and holds many
        /// more, so an ease kept as an int maps differently here.
        /// </summary>
        Linear, InQuad, OutQuad, InQuart, OutQuart, OutExpo, OutCirc, OutBack, OutElastic, OutBounce
    }

    internal static class EaseCurve
    {
        // Eased fraction of a tween's time fraction t in [0, 1].
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.OutCirc: { float u = t - 1f; return (float)Math.Sqrt(Math.Max(0f, 1f - u * u)); }
                case Ease.OutBack: { const float s = 1.70158f; float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                case Ease.OutElastic:
                {
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    const float p = 0.3f;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - p / 4f) * (2 * Math.PI) / p) + 1);
                }
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                default: return -t * (t - 2f); // OutQuad, DOTween's default
            }
        }
    }
}
