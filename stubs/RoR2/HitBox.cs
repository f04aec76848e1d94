// Stand-in for RoR2 (absent here): HitBox, a box (its transform's position, rotation and lossy scale) that melee attacks hit inside.
using UnityEngine;

namespace RoR2
{
    public partial class HitBox : MonoBehaviour
    {
        public bool Contains(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            Vector3 half = transform.lossyScale * 0.5f;
            return Mathf.Abs(local.x) <= Mathf.Abs(half.x) && Mathf.Abs(local.y) <= Mathf.Abs(half.y) && Mathf.Abs(local.z) <= Mathf.Abs(half.z);
        }
    }
}
