// Stand-in for Unity (absent here): MeshFilter holding its mesh.
namespace UnityEngine
{
    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
