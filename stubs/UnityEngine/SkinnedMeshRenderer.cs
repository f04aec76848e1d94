// Stand-in for Unity (absent here): SkinnedMeshRenderer holding its mesh, bones and root bone; its local bounds are the mesh's.
namespace UnityEngine
{
    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }

        public override Bounds localBounds => sharedMesh ? sharedMesh.bounds : base.localBounds;
    }
}
