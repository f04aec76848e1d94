// Stand-in for RoR2 (absent here): HitBoxGroup, a named set of hit boxes on a model.
using UnityEngine;

namespace RoR2
{
    public partial class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = System.Array.Empty<HitBox>();
    }
}
