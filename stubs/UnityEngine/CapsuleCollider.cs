// Stand-in for Unity (absent here): CapsuleCollider, a capsule of centre, radius, height and axis in local space.
using System;

namespace UnityEngine
{
    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal void WorldSegment(out Vector3 a, out Vector3 b, out float worldRadius)
        {
            Vector3 s = transform.lossyScale;
            float axisScale = Math.Abs(s[direction]);
            float sideScale = Math.Max(Math.Abs(s[(direction + 1) % 3]), Math.Abs(s[(direction + 2) % 3]));
            worldRadius = radius * sideScale;
            Vector3 axis = Vector3.zero;
            axis[direction] = 1f;
            float half = Math.Max(0f, height * axisScale * 0.5f - worldRadius);
            Vector3 c = transform.TransformPoint(center), dir = transform.TransformDirection(axis).normalized;
            a = c - dir * half;
            b = c + dir * half;
        }

        public override Bounds bounds
        {
            get
            {
                WorldSegment(out var a, out var b, out float r);
                var box = new Bounds(a, Vector3.one * 2f * r);
                box.Encapsulate(new Bounds(b, Vector3.one * 2f * r));
                return box;
            }
        }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            WorldSegment(out var a, out var b, out float r);
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(position - a, ab) / ab.sqrMagnitude) : 0f;
            Vector3 c = a + ab * t, d = position - c;
            return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
        }
    }
}
