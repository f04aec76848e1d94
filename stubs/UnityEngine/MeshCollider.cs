// Stand-in for Unity (absent here): MeshCollider, a mesh shape tested by its mesh's transformed bounds.
namespace UnityEngine
{
    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null) return TransformBox(transform, Vector3.zero, Vector3.one);
                var local = sharedMesh.bounds;
                return TransformBox(transform, local.center, local.size);
            }
        }
    }
}
