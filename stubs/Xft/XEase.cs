// Stand-in for Xft.XEase (Xffect, asset-store effect plugin): the easing curves the game names (InElastic).
// EaseByType(type, start, distance, t) = start + distance * ease(t), t in 0..1.
using System;

namespace Xft
{
    public static class XEase
    {
        public enum Easing
        {
            InElastic,
        }

        public static float EaseByType(Easing type, float start, float distance, float t)
        {
            double x = t;
            double ease = x == 0 ? 0 : x == 1 ? 1 : -Math.Pow(2, 10 * x - 10) * Math.Sin((x * 10 - 10.75) * (2 * Math.PI / 3));
            return start + distance * (float)ease;
        }
    }
}
