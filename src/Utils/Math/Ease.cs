/*
 * Provides easing functions that remap a normalized time between 0 and 1 onto a shaped progress
 * value, and DoEase picks one by EasingType. Each family writes its In curve directly. Out mirrors
 * it as 1 - In(1 - t), InOut runs In and then Out on the two halves of the range, and OutIn does
 * the reverse. Most functions are float extension methods, so calls like 0.3f.CubicIn() work. No
 * function clamps its input time.
 */
using UnityEngine;
namespace Utils.Math
{
    public static class Ease
    {
        /// <summary>
        /// One value per easing method in this class; DoEase maps each to the method of the same
        /// name.
        /// </summary>
        [System.Serializable]
        public enum EasingType
        {
            Linear,
            QuadraticIn,
            QuadraticOut,
            QuadraticInOut,
            QuadraticOutIn,
            CubicIn,
            CubicOut,
            CubicInOut,
            CubicOutIn,
            QuarticIn,
            QuarticOut,
            QuarticInOut,
            QuarticOutIn,
            QuinticIn,
            QuinticOut,
            QuinticInOut,
            QuinticOutIn,
            ExponentialIn,
            ExponentialOut,
            ExponentialInOut,
            ExponentialOutIn,
            ElasticIn,
            ElasticOut,
            ElasticInOut,
            ElasticOutIn,
            BackIn,
            BackOut,
            BackInOut,
            BackOutIn,
            BounceIn,
            BounceOut,
            BounceInOut,
            BounceOutIn,
            SineIn,
            SineOut,
            SineInOut,
            SineOutIn,
        }

        public static float DoEase(this float normalizedTime, EasingType type)
        {
            // The exponential, elastic, back and bounce families run with their defaults here:
            // exponent 10, 1 oscillation with springiness 0.01, amplitude 1, and 4 bounces with
            // bounciness 1.001. Other settings need a direct call.
            switch (type)
            {
                case EasingType.Linear:
                    return normalizedTime;
                case EasingType.QuadraticIn:
                    return QuadraticIn(normalizedTime);
                case EasingType.QuadraticOut:
                    return QuadraticOut(normalizedTime);
                case EasingType.QuadraticInOut:
                    return QuadraticInOut(normalizedTime);
                case EasingType.QuadraticOutIn:
                    return QuadraticOutIn(normalizedTime);
                case EasingType.CubicIn:
                    return CubicIn(normalizedTime);
                case EasingType.CubicOut:
                    return CubicOut(normalizedTime);
                case EasingType.CubicInOut:
                    return CubicInOut(normalizedTime);
                case EasingType.CubicOutIn:
                    return CubicOutIn(normalizedTime);
                case EasingType.QuarticIn:
                    return QuarticIn(normalizedTime);
                case EasingType.QuarticOut:
                    return QuarticOut(normalizedTime);
                case EasingType.QuarticInOut:
                    return QuarticInOut(normalizedTime);
                case EasingType.QuarticOutIn:
                    return QuarticOutIn(normalizedTime);
                case EasingType.QuinticIn:
                    return QuinticIn(normalizedTime);
                case EasingType.QuinticOut:
                    return QuinticOut(normalizedTime);
                case EasingType.QuinticInOut:
                    return QuinticInOut(normalizedTime);
                case EasingType.QuinticOutIn:
                    return QuinticOutIn(normalizedTime);
                case EasingType.ExponentialIn:
                    return ExponentialIn(normalizedTime);
                case EasingType.ExponentialOut:
                    return ExponentialOut(normalizedTime);
                case EasingType.ExponentialInOut:
                    return ExponentialInOut(normalizedTime);
                case EasingType.ExponentialOutIn:
                    return ExponentialOutIn(normalizedTime);
                case EasingType.ElasticIn:
                    return ElasticIn(normalizedTime);
                case EasingType.ElasticOut:
                    return ElasticOut(normalizedTime);
                case EasingType.ElasticInOut:
                    return ElasticInOut(normalizedTime);
                case EasingType.ElasticOutIn:
                    return ElasticOutIn(normalizedTime);
                case EasingType.BackIn:
                    return BackIn(normalizedTime);
                case EasingType.BackOut:
                    return BackOut(normalizedTime);
                case EasingType.BackInOut:
                    return BackInOut(normalizedTime);
                case EasingType.BackOutIn:
                    return BackOutIn(normalizedTime);
                case EasingType.BounceIn:
                    return BounceIn(normalizedTime);
                case EasingType.BounceOut:
                    return BounceOut(normalizedTime);
                case EasingType.BounceInOut:
                    return BounceInOut(normalizedTime);
                case EasingType.BounceOutIn:
                    return BounceOutIn(normalizedTime);
                case EasingType.SineIn:
                    return SineIn(normalizedTime);
                case EasingType.SineOut:
                    return SineOut(normalizedTime);
                case EasingType.SineInOut:
                    return SineInOut(normalizedTime);
                case EasingType.SineOutIn:
                    return SineOutIn(normalizedTime);
            }
            // Reached only by a value outside the declared members, such as a cast integer, which
            // then behaves like Linear.
            return normalizedTime;
        }
        public static float Nrm(float start, float end, float current)
        {
            // Maps current into the start–end range as a fraction: start 2, end 6 and current 3
            // give 0.25. Equal start and end divide by zero in float, giving infinity or NaN
            // instead of an exception.
            return (current - start) / (end - start);
        }
        public static float Inverse(this float normalizedTime)
        {
            return 1f - normalizedTime;
        }
        public static float QuadraticIn(this float normalizedTime)
        {
            // Slow start: 0.5 gives 0.25.
            return normalizedTime * normalizedTime;
        }
        public static float QuadraticOut(this float normalizedTime)
        {
            // Mirror of In: 0.5 gives 1 - 0.25 = 0.75, a fast start that settles into 1.
            return 1f - QuadraticIn(1f - normalizedTime);
        }
        public static float QuadraticInOut(this float normalizedTime)
        {
            // Runs In on the first half at double speed, scaled into [0, 0.5], then Out on the
            // second half shifted into [0.5, 1]. Both halves meet at 0.5 because In(1) = 1 and
            // Out(0) = 0. For example, 0.25 gives 0.125 and 0.75 gives 0.875.
            if (normalizedTime < 0.5f)
                return 0.5f * QuadraticIn(normalizedTime * 2f);
            else
                return 0.5f + 0.5f * QuadraticOut((normalizedTime - 0.5f) * 2f);
        }
        public static float QuadraticOutIn(this float normalizedTime)
        {
            // Swaps the halves so the curve rises fast, flattens around 0.5, then rises fast
            // again: 0.25 gives 0.5 * 0.75 = 0.375.
            if (normalizedTime < 0.5f)
                return 0.5f * QuadraticOut(normalizedTime * 2f);
            else
                return 0.5f + 0.5f * QuadraticIn((normalizedTime - 0.5f) * 2f);
        }
        public static float CubicIn(this float normalizedTime)
        {
            // Same pattern with t³: CubicIn(0.5) = 0.125, and the mirrored CubicOut(0.5) = 0.875.
            return normalizedTime * normalizedTime * normalizedTime;
        }
        public static float CubicOut(this float normalizedTime)
        {
            return 1f - CubicIn(1f - normalizedTime);
        }
        public static float CubicInOut(this float normalizedTime)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * CubicIn(normalizedTime * 2f);
            else
                return 0.5f + 0.5f * CubicOut((normalizedTime - 0.5f) * 2f);
        }
        public static float CubicOutIn(this float normalizedTime)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * CubicOut(normalizedTime * 2f);
            else
                return 0.5f + 0.5f * CubicIn((normalizedTime - 0.5f) * 2f);
        }
        public static float QuarticIn(this float normalizedTime)
        {
            // t⁴: QuarticIn(0.5) = 0.0625 and QuarticOut(0.5) = 0.9375.
            return normalizedTime * normalizedTime * normalizedTime * normalizedTime;
        }
        public static float QuarticOut(this float normalizedTime)
        {
            return 1f - QuarticIn(1f - normalizedTime);
        }
        public static float QuarticInOut(this float normalizedTime)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * QuarticIn(normalizedTime * 2f);
            else
                return 0.5f + 0.5f * QuarticOut((normalizedTime - 0.5f) * 2f);
        }
        public static float QuarticOutIn(this float normalizedTime)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * QuarticOut(normalizedTime * 2f);
            else
                return 0.5f + 0.5f * QuarticIn((normalizedTime - 0.5f) * 2f);
        }
        public static float QuinticIn(this float normalizedTime)
        {
            // t⁵: QuinticIn(0.5) = 0.03125 and QuinticOut(0.5) = 0.96875.
            return normalizedTime * normalizedTime * normalizedTime * normalizedTime * normalizedTime;
        }
        public static float QuinticOut(this float normalizedTime)
        {
            return 1f - QuinticIn(1f - normalizedTime);
        }
        public static float QuinticInOut(this float normalizedTime)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * QuinticIn(normalizedTime * 2f);
            else
                return 0.5f + 0.5f * QuinticOut((normalizedTime - 0.5f) * 2f);
        }
        public static float QuinticOutIn(this float normalizedTime)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * QuinticOut(normalizedTime * 2f);
            else
                return 0.5f + 0.5f * QuinticIn((normalizedTime - 0.5f) * 2f);
        }
        /// <summary>
        /// This family takes a plain float, not an extension receiver, so it is called as
        /// Ease.ExponentialIn(t).
        /// </summary>
        public static float ExponentialIn(float normalizedTime, float exponent = 10)
        {
            // Dividing by e^exponent - 1 pins the ends to 0 and 1. With exponent 10, t = 0.5 gives
            // 147.4 / 22025.5 ≈ 0.0067. An exponent of 0 makes both terms 0, giving NaN.
            return (Mathf.Exp(exponent * normalizedTime) - 1f) / (Mathf.Exp(exponent) - 1f);
        }
        public static float ExponentialOut(float normalizedTime, float exponent = 10)
        {
            return 1f - ExponentialIn(1f - normalizedTime, exponent);
        }
        public static float ExponentialInOut(float normalizedTime, float exponent = 10)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * ExponentialIn(normalizedTime * 2f, exponent);
            else
                return 0.5f + 0.5f * ExponentialOut((normalizedTime - 0.5f) * 2f, exponent);
        }
        public static float ExponentialOutIn(float normalizedTime, float exponent = 10)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * ExponentialOut(normalizedTime * 2f, exponent);
            else
                return 0.5f + 0.5f * ExponentialIn((normalizedTime - 0.5f) * 2f, exponent);
        }
        public static float ElasticIn(this float normalizedTime, float oscillations = 1, float springiness = 0.01f)
        {
            float n = oscillations;
            float s = springiness;
            // k is the same normalized exponential with the small default springiness 0.01, so it
            // stays close to t and only gently bends the envelope.
            float k = (Mathf.Exp(s * normalizedTime) - 1f) / (Mathf.Exp(s) - 1f);
            // The angle runs from 0 to 2πn + π/2, so t = 1 gives sin = 1 and the result 1 only for
            // whole-number oscillations. With n = 1 the sine is negative between t = 0.4 and 0.8;
            // at t = 0.6 the result is about -0.6.
            return k * Mathf.Sin((2f * Mathf.PI * n + Mathf.PI / 2f) * normalizedTime);
        }
        public static float ElasticOut(this float normalizedTime, float oscillations = 1, float springiness = 0.01f)
        {
            return 1f - ElasticIn(1f - normalizedTime, oscillations, springiness);
        }
        public static float ElasticInOut(this float normalizedTime, float oscillations = 1, float springiness = 0.01f)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * ElasticIn(normalizedTime * 2f, oscillations, springiness);
            else
                return 0.5f + 0.5f * ElasticOut((normalizedTime - 0.5f) * 2f, oscillations, springiness);
        }
        public static float ElasticOutIn(this float normalizedTime, float oscillations = 1, float springiness = 0.01f)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * ElasticOut(normalizedTime * 2f, oscillations, springiness);
            else
                return 0.5f + 0.5f * ElasticIn((normalizedTime - 0.5f) * 2f, oscillations, springiness);
        }
        public static float BackIn(this float normalizedTime, float amplitude = 1)
        {
            // Subtracts a sine bump so the curve dips below 0 before climbing; with amplitude 1, t
            // = 0.5 gives 0.125 - 0.5 = -0.375, while t = 0 and t = 1 still give 0 and 1.
            return normalizedTime * normalizedTime * normalizedTime - normalizedTime * amplitude * Mathf.Sin(normalizedTime * Mathf.PI);
        }
        public static float BackOut(this float normalizedTime, float amplitude = 1)
        {
            return 1f - BackIn(1f - normalizedTime, amplitude);
        }
        public static float BackInOut(this float normalizedTime, float amplitude = 1)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * BackIn(normalizedTime * 2f, amplitude);
            else
                return 0.5f + 0.5f * BackOut((normalizedTime - 0.5f) * 2f, amplitude);
        }
        public static float BackOutIn(this float normalizedTime, float amplitude = 1)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * BackOut(normalizedTime * 2f, amplitude);
            else
                return 0.5f + 0.5f * BackIn((normalizedTime - 0.5f) * 2f, amplitude);
        }
        public static float BounceIn(this float normalizedTime, float bounces = 4, float bounciness = 1.001f)
        {
            float n = bounces;
            float k = bounciness;
            // Any bounciness at or below 1.000001 is replaced with 1.001, because 1 - k is a
            // divisor and log base k needs k above 1.
            if (k <= 1.000001f) k = 1.001f; // Prevent divide-by-zero
            float kN = Mathf.Pow(k, n);
            float statA = 1f - k;
            // Total length in bounce units: n bounces of lengths 1, k, …, k^(n-1) plus half of the
            // next, k^n / 2; with defaults 4 and 1.001 it is about 4.51.
            float statB = ((1f - kN) / statA) + (kN * 0.5f);
            float time1 = normalizedTime * statB;
            float inLog = (-time1 * (1.0f - k)) + 1.0f;
            // Inverts the geometric sum: the floor of this log is the index of the bounce that
            // time1 falls in, reaching n only in the final half bounce.
            float bounceNumber = Mathf.Log(inLog, k);
            float floorNext = Mathf.Floor(bounceNumber) + 1.0f;
            // floor0 and floor1 are that bounce's start and end in normalized time, found as
            // partial geometric sums divided by statB.
            float floor0 = (1f - Mathf.Pow(k, Mathf.Floor(bounceNumber))) / (statA * statB);
            float floor1 = (1f - Mathf.Pow(k, floorNext)) / (statA * statB);
            float floorMid = (floor1 + floor0) * 0.5f;
            float radius = normalizedTime - floorMid;
            float end = floorMid - floor0;
            // k^(floor - n): earlier bounces peak lower, and the last one peaks at 1; with
            // bounciness 1.001 all the peaks are nearly equal.
            float offset = Mathf.Pow(1f / k, n - Mathf.Floor(bounceNumber));
            // A parabola that is 0 at floor0 and floor1 and reaches offset at their midpoint. The
            // final half bounce is centred exactly on t = 1, so BounceIn gives 0 at t = 0 and 1 at
            // t = 1.
            return -offset / (end * end) * (radius - end) * (radius + end);
        }
        public static float BounceOut(this float normalizedTime, float bounces = 4, float bounciness = 1.001f)
        {
            return 1f - BounceIn(1f - normalizedTime, bounces, bounciness);
        }
        public static float BounceInOut(this float normalizedTime, float bounces = 4, float bounciness = 1.001f)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * BounceIn(normalizedTime * 2f, bounces, bounciness);
            else
                return 0.5f + 0.5f * BounceOut((normalizedTime - 0.5f) * 2f, bounces, bounciness);
        }
        public static float BounceOutIn(this float normalizedTime, float bounces = 4, float bounciness = 1.001f)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * BounceOut(normalizedTime * 2f, bounces, bounciness);
            else
                return 0.5f + 0.5f * BounceIn((normalizedTime - 0.5f) * 2f, bounces, bounciness);
        }
        public static float SineIn(this float normalizedTime)
        {
            // Equals 1 - cos(πt/2): 0 gives 0, 1 gives 1, and 0.5 gives about 0.293.
            return 1f - Mathf.Sin((Mathf.PI / 2f) * (1f - normalizedTime));
        }
        public static float SineOut(this float normalizedTime)
        {
            // Mirror of SineIn, giving sin(πt/2): 0.5 gives about 0.707.
            return 1f - SineIn(1f - normalizedTime);
        }
        public static float SineInOut(this float normalizedTime)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * SineIn(normalizedTime * 2f);
            else
                return 0.5f + 0.5f * SineOut((normalizedTime - 0.5f) * 2f);
        }
        public static float SineOutIn(this float normalizedTime)
        {
            if (normalizedTime < 0.5f)
                return 0.5f * SineOut(normalizedTime * 2f);
            else
                return 0.5f + 0.5f * SineIn((normalizedTime - 0.5f) * 2f);
        }
    }
}
