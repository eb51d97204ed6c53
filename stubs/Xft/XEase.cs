// Stand-in for Xft.XEase (Xffect, asset-store effect plugin): the standard easing curves. EaseByType(type, start,
// distance, t) = start + distance * ease(t), t in 0..1.
using System;

namespace Xft
{
    public static class XEase
    {
        public enum Easing
        {
            Linear,
            InQuad, OutQuad, InOutQuad,
            InCubic, OutCubic, InOutCubic,
            InQuart, OutQuart, InOutQuart,
            InQuint, OutQuint, InOutQuint,
            InSine, OutSine, InOutSine,
            InExpo, OutExpo, InOutExpo,
            InCirc, OutCirc, InOutCirc,
            InElastic, OutElastic, InOutElastic,
            InBack, OutBack, InOutBack,
            InBounce, OutBounce, InOutBounce,
        }

        public static float EaseByType(Easing type, float start, float distance, float t)
        {
            return start + distance * Ease(type, Math.Max(0f, Math.Min(1f, t)));
        }

        public static float Ease(Easing type, float t)
        {
            const double c1 = 1.70158, c2 = c1 * 1.525, c3 = c1 + 1, c4 = 2 * Math.PI / 3, c5 = 2 * Math.PI / 4.5;
            double x = t;
            switch (type)
            {
                case Easing.InQuad: return (float)(x * x);
                case Easing.OutQuad: return (float)(1 - (1 - x) * (1 - x));
                case Easing.InOutQuad: return (float)(x < 0.5 ? 2 * x * x : 1 - Math.Pow(-2 * x + 2, 2) / 2);
                case Easing.InCubic: return (float)(x * x * x);
                case Easing.OutCubic: return (float)(1 - Math.Pow(1 - x, 3));
                case Easing.InOutCubic: return (float)(x < 0.5 ? 4 * x * x * x : 1 - Math.Pow(-2 * x + 2, 3) / 2);
                case Easing.InQuart: return (float)Math.Pow(x, 4);
                case Easing.OutQuart: return (float)(1 - Math.Pow(1 - x, 4));
                case Easing.InOutQuart: return (float)(x < 0.5 ? 8 * Math.Pow(x, 4) : 1 - Math.Pow(-2 * x + 2, 4) / 2);
                case Easing.InQuint: return (float)Math.Pow(x, 5);
                case Easing.OutQuint: return (float)(1 - Math.Pow(1 - x, 5));
                case Easing.InOutQuint: return (float)(x < 0.5 ? 16 * Math.Pow(x, 5) : 1 - Math.Pow(-2 * x + 2, 5) / 2);
                case Easing.InSine: return (float)(1 - Math.Cos(x * Math.PI / 2));
                case Easing.OutSine: return (float)Math.Sin(x * Math.PI / 2);
                case Easing.InOutSine: return (float)(-(Math.Cos(Math.PI * x) - 1) / 2);
                case Easing.InExpo: return (float)(x == 0 ? 0 : Math.Pow(2, 10 * x - 10));
                case Easing.OutExpo: return (float)(x == 1 ? 1 : 1 - Math.Pow(2, -10 * x));
                case Easing.InOutExpo:
                    return (float)(x == 0 ? 0 : x == 1 ? 1 : x < 0.5 ? Math.Pow(2, 20 * x - 10) / 2 : (2 - Math.Pow(2, -20 * x + 10)) / 2);
                case Easing.InCirc: return (float)(1 - Math.Sqrt(1 - x * x));
                case Easing.OutCirc: return (float)Math.Sqrt(1 - Math.Pow(x - 1, 2));
                case Easing.InOutCirc:
                    return (float)(x < 0.5 ? (1 - Math.Sqrt(1 - Math.Pow(2 * x, 2))) / 2 : (Math.Sqrt(1 - Math.Pow(-2 * x + 2, 2)) + 1) / 2);
                case Easing.InElastic: return (float)(x == 0 ? 0 : x == 1 ? 1 : -Math.Pow(2, 10 * x - 10) * Math.Sin((x * 10 - 10.75) * c4));
                case Easing.OutElastic: return (float)(x == 0 ? 0 : x == 1 ? 1 : Math.Pow(2, -10 * x) * Math.Sin((x * 10 - 0.75) * c4) + 1);
                case Easing.InOutElastic:
                    return (float)(x == 0 ? 0 : x == 1 ? 1 : x < 0.5
                        ? -(Math.Pow(2, 20 * x - 10) * Math.Sin((20 * x - 11.125) * c5)) / 2
                        : Math.Pow(2, -20 * x + 10) * Math.Sin((20 * x - 11.125) * c5) / 2 + 1);
                case Easing.InBack: return (float)(c3 * x * x * x - c1 * x * x);
                case Easing.OutBack: return (float)(1 + c3 * Math.Pow(x - 1, 3) + c1 * Math.Pow(x - 1, 2));
                case Easing.InOutBack:
                    return (float)(x < 0.5 ? Math.Pow(2 * x, 2) * ((c2 + 1) * 2 * x - c2) / 2 : (Math.Pow(2 * x - 2, 2) * ((c2 + 1) * (x * 2 - 2) + c2) + 2) / 2);
                case Easing.InBounce: return 1f - Bounce(1 - x);
                case Easing.OutBounce: return Bounce(x);
                case Easing.InOutBounce: return (float)(x < 0.5 ? (1 - Bounce(1 - 2 * x)) / 2 : (1 + Bounce(2 * x - 1)) / 2);
                default: return t;
            }
        }

        static float Bounce(double x)
        {
            const double n1 = 7.5625, d1 = 2.75;
            if (x < 1 / d1)
            {
                return (float)(n1 * x * x);
            }
            if (x < 2 / d1)
            {
                x -= 1.5 / d1;
                return (float)(n1 * x * x + 0.75);
            }
            if (x < 2.5 / d1)
            {
                x -= 2.25 / d1;
                return (float)(n1 * x * x + 0.9375);
            }
            x -= 2.625 / d1;
            return (float)(n1 * x * x + 0.984375);
        }
    }
}
