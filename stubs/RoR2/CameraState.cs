// Stand-in for RoR2 (absent here): CameraState, where a camera is, where it looks and its field of view.
using UnityEngine;

namespace RoR2
{
    public partial struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;

        public static CameraState Lerp(ref CameraState a, ref CameraState b, float t) => new CameraState
        {
            position = Vector3.Lerp(a.position, b.position, t),
            rotation = Quaternion.Slerp(a.rotation, b.rotation, t),
            fov = Mathf.Lerp(a.fov, b.fov, t)
        };
    }
}
