// Stand-in for RoR2 (absent here): RagdollController, a model's ragdoll bones (no physics here: starting it only records the force).
using UnityEngine;

namespace RoR2
{
    public partial class RagdollController : MonoBehaviour
    {
        public Transform[] bones = System.Array.Empty<Transform>();
        public bool ragdollActive { get; private set; }
        public Vector3 lastForce { get; private set; }
        public void BeginRagdoll(Vector3 force) { ragdollActive = true; lastForce = force; }
    }
}
