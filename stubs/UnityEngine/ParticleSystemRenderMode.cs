// Stand-in for Unity (absent here): ParticleSystemRenderMode.
namespace UnityEngine
{
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
}
