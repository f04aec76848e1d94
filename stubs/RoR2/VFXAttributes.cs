// Stand-in for RoR2 (absent here): VFXAttributes, an effect's priority and intensity tags.
using UnityEngine;

namespace RoR2
{
    public partial class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public enum VFXIntensity { Low, Medium, High }
        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
        public bool DoNotPool;
    }
}
