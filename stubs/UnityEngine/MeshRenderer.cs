// Stand-in for Unity (absent here): MeshRenderer; its local bounds are the MeshFilter's mesh bounds.
namespace UnityEngine
{
    public partial class MeshRenderer : Renderer
    {
        public override Bounds localBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter && filter.sharedMesh ? filter.sharedMesh.bounds : base.localBounds;
            }
        }
    }
}
