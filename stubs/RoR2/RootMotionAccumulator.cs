// Stand-in for RoR2 (absent here): RootMotionAccumulator, collects an animator's root motion for the body to take.
using UnityEngine;

namespace RoR2
{
    public partial class RootMotionAccumulator : MonoBehaviour
    {
    }
}
