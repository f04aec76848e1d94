using PhainonMod.Modules;
using R2API;
using R2API.Networking;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace PhainonMod.Visuals {
    /// <summary>
    /// The melt over the form 2 sword (Soulscorch): a closed box mesh around the blade, drawn
    /// with a shared copy of the bundled matPhainonSwordMelt material. The box spans the
    /// material's sword range and half extents plus a cover margin on every side. The fade is
    /// set per renderer through a property block.
    /// </summary>
    internal static class SoulscorchSwordMelt {
        /// <summary>The child under the sword prop.</summary>
        internal const string ChildName = "SwordMelt";
        internal const string MaterialAsset = "matPhainonSwordMelt";

        /// <summary>
        /// Margin added to the material's sword range and box half extents for the cover mesh;
        /// also written into the material's _Range.w.
        /// </summary>
        internal const float CoverMargin = 0.7f;

        /// <summary>Material values set on the shared copy.</summary>
        internal const float Edge = 0.02f;
        internal const float Inner = 0.25f;
        internal const float Width = 2.5f;
        internal const float Intensity = 0.2f;
        internal static Material material;

        /// <summary>The shader's fade property, set per renderer.</summary>
        internal static readonly int FadeId = Shader.PropertyToID("_Fade");

        internal const float GuardFade = 0.25f;

        /// <summary>
        /// Adds the melt child under the sword prop and returns a description of it (shader,
        /// sword range, half extents, axis, cover margin), or the reason it could not be added.
        /// The material is created once and shared by every sword.
        /// </summary>
        internal static string AttachTo(Transform prop) {
            if (!prop) {
                return "no sword prop";
            }

            // The material is built once per process. Each failure returns a reason without
            // caching anything, so a later call tries again.
            if (!material) {
                if (!Asset.HasBundleAsset(MaterialAsset)) {
                    return "matPhainonSwordMelt not in the bundle";
                }

                Material template = Asset.LoadBundleAsset<Material>(MaterialAsset);
                if (!template || !template.shader) {
                    return "matPhainonSwordMelt did not load";
                }

                if (!template.shader.isSupported) {
                    return $"{template.shader.name} not supported on this GPU API";
                }

                // Works on a copy so the bundled template keeps its own values.
                material = new Material(template) { name = template.name + " (Phainon)" };

                // Tune the copy.
                material.SetFloat("_Edge", Edge);
                material.SetFloat("_Inner", Inner);
                material.SetFloat("_Width", Width);
                material.SetFloat("_Intensity", Intensity);
                Vector4 blade = material.GetVector("_Blade");
                // The blade's y component is kept equal to Inner.
                blade.y = Inner;
                material.SetVector("_Blade", blade);
            }

            // Written on every call even though the material is shared; the value is always
            // CoverMargin, so repeats change nothing.
            Vector4 range = material.GetVector("_Range");
            range.w = CoverMargin;
            material.SetVector("_Range", range);

            Vector4 box = material.GetVector("_Box");
            // Width is projected off the axis before normalizing, so the box edges are
            // perpendicular. If _WidthAxis is parallel to _Axis, this becomes zero and the box is
            // flat.
            Vector3 axis = ((Vector3)material.GetVector("_Axis")).normalized;
            Vector3 width = Vector3.ProjectOnPlane((Vector3)material.GetVector("_WidthAxis"), axis).normalized;

            // Copies the sword's layer so the same cameras draw the melt.
            var child = new GameObject(ChildName) { layer = prop.gameObject.layer };
            // Parented without keeping world position, so the box is built in the prop's local
            // space.
            child.transform.SetParent(prop, false);
            child.AddComponent<MeshFilter>().sharedMesh =
                BoxMesh(axis, width, range.x - CoverMargin, range.y + CoverMargin, box.x + CoverMargin, box.y + CoverMargin);
            MeshRenderer renderer = child.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            return
                $"{material.shader.name}, sword s {range.x:0.###}..{range.y:0.###} units, half extents " +
                $"{box.x:0.###} x {box.y:0.###}, axis {axis.ToString("F3")}, cover margin {CoverMargin}";
        }

        /// <summary>
        /// Sets the child renderer's fade (clamped to 0..1) through a property block, leaving the
        /// shared material untouched.
        /// </summary>
        internal static void SetFade(Transform prop, float fade, MaterialPropertyBlock block) {
            Transform child = prop ? prop.Find(ChildName) : null;
            Renderer renderer = child ? child.GetComponent<Renderer>() : null;
            // A prop without the melt child is left alone.
            if (!renderer) {
                return;
            }

            // Reads the renderer's current block first so other per-renderer properties survive.
            // The caller's block is overwritten.
            renderer.GetPropertyBlock(block);
            block.SetFloat(FadeId, Mathf.Clamp01(fade));
            renderer.SetPropertyBlock(block);
        }

        /// <summary>
        /// A box from s0 to s1 along the axis with the given half width and half thickness,
        /// closed on all six sides, each triangle wound to face away from the box center.
        /// </summary>
        private static Mesh BoxMesh(Vector3 axis, Vector3 width, float s0, float s1, float halfWidth, float halfThickness) {
            // Both inputs are unit length and perpendicular, so this is a unit vector too.
            Vector3 thickness = Vector3.Cross(axis, width);
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++) {
                // Bit 0 picks s0 or s1, bit 1 the width sign, and bit 2 the thickness sign. For
                // example, i = 6 is s0, +halfWidth, +halfThickness.
                corners[i] = axis * ((i & 1) == 0 ? s0 : s1) + width * ((i & 2) == 0 ? -halfWidth : halfWidth) +
                             thickness * ((i & 4) == 0 ? -halfThickness : halfThickness);
            }

            // The width and thickness offsets cancel, so the center lies on the axis.
            Vector3 center = axis * (0.5f * (s0 + s1));
            var quads = new[] {
                new[] { 0, 2, 6, 4 }, new[] { 1, 3, 7, 5 }, // s0 and s1 caps
                new[] { 0, 1, 5, 4 }, new[] { 2, 3, 7, 6 }, // width sides
                new[] { 0, 1, 3, 2 }, new[] { 4, 5, 7, 6 }  // thickness sides
            };
            var triangles = new System.Collections.Generic.List<int>();
            foreach (var quad in quads) {
                Vector3 quadCenter = (corners[quad[0]] + corners[quad[1]] + corners[quad[2]] + corners[quad[3]]) * 0.25f;
                foreach (var pair in new[] { (quad[0], quad[1], quad[2]), (quad[0], quad[2], quad[3]) }) {
                    var (a, b, c) = pair;
                    // Winding is chosen per triangle against the direction from the center, so the
                    // quad lists need no consistent corner order.
                    bool outward = Vector3.Dot(Vector3.Cross(corners[b] - corners[a], corners[c] - corners[a]), quadCenter - center) > 0f;
                    triangles.AddRange(outward ? new[] { a, b, c } : new[] { a, c, b });
                }
            }

            // Eight corners are shared by all faces. No normals or UVs are set, and the bounds are
            // recomputed from the corners.
            var mesh = new Mesh { name = "meshPhainonSwordMeltCover", vertices = corners, triangles = triangles.ToArray() };
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
