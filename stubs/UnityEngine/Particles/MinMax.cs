// Stand-in for the Unity engine (UnityEngine): the curve and gradient values of particle system modules.
using System;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public partial class ParticleSystem
    {
        [Serializable]
        public struct MinMaxCurve
        {
            /// <summary>
            /// Public fields here; in Unity the mode, constants, multiplier and curves are
            /// properties over private fields, so ref access and reflection behave differently.
            /// </summary>
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curveMin, curveMax;

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; curveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this() { mode = ParticleSystemCurveMode.TwoCurves; curveMultiplier = multiplier; curveMin = min; curveMax = max; }

            public float constant { get { return constantMax; } set { constantMax = value; } }
            public AnimationCurve curve { get { return curveMax; } set { curveMax = value; } }

            /// <summary>The constant in constant mode, the curves' multiplier otherwise (as the modules' "...Multiplier").</summary>
            internal float Multiplier
            {
                get { return mode == ParticleSystemCurveMode.Constant || mode == ParticleSystemCurveMode.TwoConstants ? constantMax : curveMultiplier; }
                set { if (mode == ParticleSystemCurveMode.Constant) constantMin = constantMax = value; else if (mode == ParticleSystemCurveMode.TwoConstants) constantMax = value; else curveMultiplier = value; }
            }

            public float Evaluate(float time) { return Evaluate(time, 1f); }
            public float Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.Constant: return constantMax;
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return curveMax == null ? 0f : curveMax.Evaluate(time) * curveMultiplier;
                    default: return Mathf.Lerp(curveMin == null ? 0f : curveMin.Evaluate(time), curveMax == null ? 0f : curveMax.Evaluate(time), lerpFactor) * curveMultiplier;
                }
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin, colorMax;
            public Gradient gradientMin, gradientMax;

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }

            public Color color { get { return colorMax; } set { colorMax = value; } }
            public Gradient gradient { get { return gradientMax; } set { gradientMax = value; } }

            public Color Evaluate(float time) { return Evaluate(time, 1f); }
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemGradientMode.Color: return colorMax;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, lerpFactor);
                    case ParticleSystemGradientMode.TwoGradients:
                        return Color.Lerp(gradientMin == null ? Color.white : gradientMin.Evaluate(time), gradientMax == null ? Color.white : gradientMax.Evaluate(time), lerpFactor);
                    default: return gradientMax == null ? Color.white : gradientMax.Evaluate(mode == ParticleSystemGradientMode.RandomColor ? lerpFactor : time);
                }
            }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }
    }
}
