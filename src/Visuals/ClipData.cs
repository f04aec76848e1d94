using System.Collections.Generic;
using System.Text;
using RoR2;
using RoR2.Audio;
using UnityEngine;

namespace PhainonMod.Visuals
{
    /// <summary>One authored clip event: a clip-relative time (seconds) plus its tag.</summary>
    internal struct ClipMark
    {
        public float time;
        public string tag;
        public ClipMark(float time, string tag) { this.time = time; this.tag = tag; }
    }

    /// <summary>Per-frame root-motion sample: cumulative authored root displacement from the clip start
    /// (meters) plus an absolute yaw in degrees.</summary>
    internal struct MotionSample
    {
        public float dx;
        public float dz;
        public float yaw;       // degrees, absolute

        public MotionSample(float dx, float dz, float yaw) { this.dx = dx; this.dz = dz; this.yaw = yaw; }
        /// <summary>
        /// dz maps to world z, and y is always zero.
        /// </summary>
        public Vector3 Planar => new Vector3(dx, 0f, dz);
    }

    /// <summary>Root-motion stream of one clip: sample times with their <see cref="MotionSample"/>s, or a
    /// declared net displacement over the clip length.</summary>
    internal sealed class ClipMotion
    {
        public readonly List<float> times = new List<float>();
        public readonly List<MotionSample> samples = new List<MotionSample>();
        public string source;
        public float length;
        /// <summary>
        /// x is the x displacement and y is the z displacement, matching dx/dz.
        /// </summary>
        public Vector2 Net { get; internal set; }      // authored net displacement

        /// <summary>Cumulative authored displacement at a clip time, samples lerped, t beyond the extremes
        /// clamped. No per-frame stream falls back to the declared <see cref="Net"/> scaled linearly over
        /// <see cref="length"/>.</summary>
        public MotionSample DisplacementAt(float t)
        {
            int count = times.Count;
            if (count == 0)
            {
                // With no samples, Net is scaled by elapsed fraction. For example, Net (2, 4),
                // length 1 and t 0.25 give (0.5, 1). A zero length returns the full Net.
                float f = length > 0f ? Mathf.Clamp01(t / length) : 1f;
                return new MotionSample(Net.x * f, Net.y * f, 0f);
            }
            // Binary search needs times ascending, with samples index-aligned to times.
            if (t <= times[0]) return samples[0];
            if (t >= times[count - 1]) return samples[count - 1];
            int lo = 0, hi = count - 1;
            // Keeps times[lo] <= t < times[hi] until the two indices are adjacent.
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (times[mid] <= t) lo = mid; else hi = mid;
            }
            float span = times[hi] - times[lo];
            // Duplicate times give a zero span and resolve to the lo sample.
            float f2 = span > 0f ? (t - times[lo]) / span : 0f;
            var a = samples[lo];
            var b = samples[hi];
            // LerpAngle is used only when the gap exceeds 180 degrees, so 350 to 10 passes through
            // 0 rather than 180.
            float yaw = Mathf.Abs(b.yaw - a.yaw) > 180f ? Mathf.LerpAngle(a.yaw, b.yaw, f2) : Mathf.Lerp(a.yaw, b.yaw, f2);
            return new MotionSample(Mathf.Lerp(a.dx, b.dx, f2), Mathf.Lerp(a.dz, b.dz, f2), yaw);
        }

        /// <summary>Authored displacement between two clip times.</summary>
        public MotionSample Delta(float from, float to)
        {
            var a = DisplacementAt(from);
            var b = DisplacementAt(to);
            // Yaw is a plain subtraction and is not wrapped: 350 to 10 gives -340.
            return new MotionSample(b.dx - a.dx, b.dz - a.dz, b.yaw - a.yaw);
        }
    }

    /// <summary>Runtime sidecar for one exported clip: length and frame rate, the authored hit marks and
    /// other events, the weapon hide flag, an optional trim window and the clip's root motion.</summary>
    internal sealed class ClipInfo
    {
        public string name;
        public float length;            // seconds
        public float frameRate = 60f;
        public bool loop;
        public string source;           // action it was baked from
        public readonly List<ClipMark> hits = new List<ClipMark>();     // connect frames
        public readonly List<ClipMark> events = new List<ClipMark>();   // every other tag, any number
        /// <summary>
        /// Only "hide", in any letter case, stows the weapon; see hideWeapon.
        /// </summary>
        public string weapon = "clip";  // hide = keep the blade stowed through the clip
        /// <summary>Optional trim window of the clip; null when none was authored.</summary>
        public System.Nullable<Vector2> trim;
        /// <summary>Root motion sampled across the clip; null when the clip has none.</summary>
        public ClipMotion motion;

        public float HitTime(string tag, float fallback = float.NaN)
        {
            // Returns the first match in list order, which is not necessarily the earliest time.
            // HitTimes sorts its results.
            foreach (var h in hits)
                if (h.tag == tag) return h.time;
            return fallback;
        }

        /// <summary>Every authored time carrying a tag, ascending.</summary>
        public List<float> HitTimes(string tag)
        {
            var times = new List<float>();
            foreach (var h in hits)
                if (h.tag == tag) times.Add(h.time);
            times.Sort();
            return times;
        }

        /// <summary>Tag time as a 0-1 fraction of the clip; the fallback when the tag is absent or the
        /// clip has no length.</summary>
        public float HitFraction(string tag, float fallbackFraction)
        {
            // The length guard keeps the division below off zero.
            if (length <= 0f) return fallbackFraction;
            // NaN marks an absent tag, so a mark at 0 s still counts.
            float t = HitTime(tag, float.NaN);
            // A mark past the clip end reads as 1.
            return float.IsNaN(t) ? fallbackFraction : Mathf.Clamp01(t / length);
        }

        public bool hideWeapon => string.Equals(weapon, "hide", System.StringComparison.OrdinalIgnoreCase);

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append($"{name}: {length:0.####} s @ {frameRate:0} fps{(loop ? ", loop" : "")}");
            if (hits.Count > 0)
            {
                sb.Append(", hits [");
                for (int i = 0; i < hits.Count; i++) sb.Append(i > 0 ? ", " : "").Append($"{hits[i].tag} {hits[i].time:0.####}");
                sb.Append("]");
            }
            if (events.Count > 0) sb.Append($", {events.Count} event(s)");
            if (hideWeapon) sb.Append(", weapon hide");
            if (motion != null) sb.Append($", motion net ({motion.Net.x:0.###}, {motion.Net.y:0.###}) m over {motion.times.Count} frames");
            return sb.ToString();
        }
    }

}
