// Stand-in for Unity (absent here): Gradient, colour and alpha keys evaluated by blending or fixed steps.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_ColorKeys.Clone(); set { m_ColorKeys = Sorted(value, k => k.time); } }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_AlphaKeys.Clone(); set { m_AlphaKeys = Sorted(value, k => k.time); } }
        public GradientMode mode { get; set; }

        static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            var copy = (T[])keys.Clone();
            Array.Sort(copy, (a, b) => time(a).CompareTo(time(b)));
            return copy;
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        public Color Evaluate(float time)
        {
            Color c = Sample(m_ColorKeys, time, k => k.time, k => (Vector4)k.color);
            float a = Sample(m_AlphaKeys, time, k => k.time, k => new Vector4(k.alpha, 0f, 0f, 0f)).x;
            return new Color(c.r, c.g, c.b, a);
        }

        Vector4 Sample<T>(T[] keys, float time, Func<T, float> keyTime, Func<T, Vector4> keyValue)
        {
            if (keys.Length == 0) return Vector4.one;
            if (time <= keyTime(keys[0])) return keyValue(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keyTime(keys[i])) continue;
                if (mode == GradientMode.Fixed) return keyValue(keys[i]);
                float t0 = keyTime(keys[i - 1]), t1 = keyTime(keys[i]);
                float t = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                // PerceptualBlend takes this same linear Lerp in this stub, whereas Unity blends
                // that mode in a perceptual colour space.
                return Vector4.Lerp(keyValue(keys[i - 1]), keyValue(keys[i]), t);
            }
            return keyValue(keys[keys.Length - 1]);
        }
    }

    public enum GradientMode { Blend = 0, Fixed = 1, PerceptualBlend = 2 }
}
