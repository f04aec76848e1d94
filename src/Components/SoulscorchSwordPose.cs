using PhainonMod.Visuals;
using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// Turns a sword prop so its blade axis points along the horizontal projection of a target line,
    /// pitched up by a given angle and rolled about the aim direction, blended against the prop's
    /// rest pose by weight. The rest pose is restored whenever the weight is zero or the line is
    /// vertical, and when the component is disabled.
    /// </summary>
    public class SoulscorchSwordPose : MonoBehaviour
    {
        internal float weight;
        internal Vector3 line;
        /// <summary>
        /// Static, so one roll value applies to every sword pose at once.
        /// </summary>
        internal static float roll;
        internal float pitch = 90f;                  // degrees above the horizontal line

        private Vector3 axisLocal = Vector3.left;   // blade axis in prop local space
        private Vector3 widthLocal = Vector3.up;    // blade cross vector in prop local space
        private Quaternion savedLocal;
        private bool saved;

        /// <summary>Adds the pose to a sword prop, reading the blade axes from the melt material when it
        /// exists, and returns a status description.</summary>
        internal static string AddTo(Transform prop)
        {
            if (!prop) return "no sword prop";
            SoulscorchSwordPose pose = prop.gameObject.AddComponent<SoulscorchSwordPose>();
            Material melt = SoulscorchSwordMelt.material;
            if (melt)
            {
                pose.axisLocal = ((Vector3)melt.GetVector("_Axis")).normalized;
                pose.widthLocal = ((Vector3)melt.GetVector("_WidthAxis")).normalized;
            }
            return "blade axis " + pose.axisLocal.ToString("F3") +
                ((melt) ? "" : " (default: no melt material)");
        }

        /// <summary>
        /// The rest pose is captured only once. OnDisable restores it, so a later enable cannot
        /// capture a posed rotation.
        /// </summary>
        private void OnEnable() { if (!saved) { savedLocal = transform.localRotation; saved = true; } }
        private void OnDisable() { weight = 0f; if (saved) transform.localRotation = savedLocal; }

        private void LateUpdate()
        {
            Transform grip = transform.parent;
            Vector3 target = Vector3.ProjectOnPlane(line, Vector3.up);
            // A squared length under 1e-6 means the line is zero or nearly vertical and has no
            // usable horizontal heading.
            if (!saved || !grip || weight <= 0f || target.sqrMagnitude < 1e-6f)
            {
                transform.localRotation = savedLocal;
                return;
            }
            float pitchRad = pitch * Mathf.Deg2Rad;
            Vector3 bladeDir = target.normalized;
            // Pitch 0 aims along the line and pitch 90 aims straight up. crossDir is the matching
            // perpendicular, turned by roll about the aim.
            Vector3 aimDir = Mathf.Cos(pitchRad) * bladeDir + Mathf.Sin(pitchRad) * Vector3.up;
            Vector3 crossDir = Quaternion.AngleAxis(roll, aimDir) *
                (-Mathf.Sin(pitchRad) * bladeDir + Mathf.Cos(pitchRad) * Vector3.up);
            // Target frame times the inverse of the blade's local frame, so the prop's axis lands
            // on aimDir and its width vector lands on crossDir.
            Quaternion posed = Quaternion.LookRotation(aimDir, crossDir) * Quaternion.Inverse(Quaternion.LookRotation(axisLocal, widthLocal));
            // Blends in world space from the rest pose under the grip; the weight is clamped to
            // 0..1.
            transform.rotation = Quaternion.Slerp(grip.rotation * savedLocal, posed, Mathf.Clamp01(weight));
        }
    }
}
