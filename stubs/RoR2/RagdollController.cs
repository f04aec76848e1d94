// Stand-in for RoR2 (absent here): RagdollController, a model's ragdoll bones (no physics here: starting it only records the force).
using UnityEngine;

namespace RoR2
{
    public partial class RagdollController : MonoBehaviour
    {
        public Transform[] bones = System.Array.Empty<Transform>();
    }
}
