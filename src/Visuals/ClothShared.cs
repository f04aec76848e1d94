using System.Collections.Generic;
using UnityEngine;
using static PhainonMod.Modules.Prefabs;

namespace PhainonMod.Visuals
{
    /// <summary>
    /// The spring-bone plumbing both rigs' cloth setups share: capsule colliders along the legs, one
    /// DynamicBone per chain root, and writing a tuning onto a chain.
    /// </summary>
    internal static class ClothShared
    {
        /// <summary>
        /// One chain group's spring settings, in DynamicBone's terms. radius is the particle radius in
        /// metres, used against the leg capsules; 0 means the chain never collides.
        /// </summary>
        internal sealed class Tuning
        {
            internal float damping;
            internal float elasticity;
            internal float stiffness;
            internal float inert;
            internal float endLength;
            internal float radius;
        }

        /// <summary>Chains are simulated at this rate, independent of the frame rate.</summary>
        internal const float UpdateRate = 60f;

        /// <summary>
        /// One capsule collider per (start bone, end bone, radius in metres), placed on the start
        /// bone and running to the end bone. A segment whose bones are missing is skipped and both
        /// names go into the missing list. Returns the colliders made.
        /// </summary>
        internal static List<DynamicBoneColliderBase> AddLegCapsules(Transform rig, Transform root,
            (string owner, string end, float radius)[] capsules, List<string> missing)
        {
            var colliders = new List<DynamicBoneColliderBase>();
            foreach (var (ownerName, endName, radius) in capsules)
            {
                // Legs hang off Root_M; the whole rig is the second place to look.
                Transform owner = FindDeep(root, ownerName) ?? FindDeep(rig, ownerName);
                Transform end = FindDeep(root, endName) ?? FindDeep(rig, endName);
                if (!owner || !end)
                {
                    if (!owner && !missing.Contains(ownerName)) missing.Add(ownerName);
                    if (!end && !missing.Contains(endName)) missing.Add(endName);
                    continue;
                }
                // The capsule is authored in the owner's local space. The bone's own scale (often
                // 0.01 on centimetre rigs) shrinks it, so the metre radius is divided by it.
                Vector3 toEnd = owner.InverseTransformPoint(end.position);
                float scale = Mathf.Abs(owner.lossyScale.x) > 1e-6f ? Mathf.Abs(owner.lossyScale.x) : 1f;
                float localRadius = radius / scale;
                var collider = owner.gameObject.AddComponent<DynamicBoneCollider>();
                collider.m_Direction = AxisOf(toEnd, out float length);
                collider.m_Center = toEnd * 0.5f;
                collider.m_Radius = localRadius;
                // DynamicBone's capsule height includes both end caps.
                collider.m_Height = length + 2f * localRadius;
                colliders.Add(collider);
            }
            return colliders;
        }

        /// <summary>The local axis the segment mostly runs along, and its length along that axis.</summary>
        private static DynamicBoneColliderBase.Direction AxisOf(Vector3 v, out float length)
        {
            float x = Mathf.Abs(v.x), y = Mathf.Abs(v.y), z = Mathf.Abs(v.z);
            if (x >= y && x >= z) { length = x; return DynamicBoneColliderBase.Direction.X; }
            if (y >= z) { length = y; return DynamicBoneColliderBase.Direction.Y; }
            length = z;
            return DynamicBoneColliderBase.Direction.Z;
        }

        /// <summary>
        /// A DynamicBone on the host for the chain under chainRoot; legColliders (null = none) are
        /// the capsules it collides with. The tuning is written separately with <see cref="Write"/>.
        /// </summary>
        internal static DynamicBone AddChain(GameObject host, Transform chainRoot, List<DynamicBoneColliderBase> legColliders)
        {
            var bone = host.AddComponent<DynamicBone>();
            bone.m_Root = chainRoot;
            bone.m_UpdateRate = UpdateRate;
            // A copy, so one chain's list never aliases another's.
            bone.m_Colliders = legColliders != null ? new List<DynamicBoneColliderBase>(legColliders) : new List<DynamicBoneColliderBase>();
            return bone;
        }

        /// <summary>
        /// Writes a tuning onto a chain. radius is passed separately so a caller can zero it for a
        /// chain that should not collide.
        /// </summary>
        internal static void Write(DynamicBone bone, Tuning tuning, float radius)
        {
            if (!bone || tuning == null) return;
            bone.m_Damping = tuning.damping;
            bone.m_Elasticity = tuning.elasticity;
            bone.m_Stiffness = tuning.stiffness;
            bone.m_Inert = tuning.inert;
            bone.m_EndLength = tuning.endLength;
            bone.m_Radius = radius;
        }
    }
}
