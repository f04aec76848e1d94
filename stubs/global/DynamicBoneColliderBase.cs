// Stand-in for DynamicBone (absent here): the base of a cloth collider (direction and centre).
using UnityEngine;

public partial class DynamicBoneColliderBase : MonoBehaviour
{
    public enum Direction { X, Y, Z }

    public Direction m_Direction = Direction.Y;
    public Vector3 m_Center = Vector3.zero;
}
