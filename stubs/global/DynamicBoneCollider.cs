// Stand-in for DynamicBone (absent here): a sphere or capsule collider for cloth chains.
public partial class DynamicBoneCollider : DynamicBoneColliderBase
{
    public float m_Radius = 0.5f;
    public float m_Height;
}
