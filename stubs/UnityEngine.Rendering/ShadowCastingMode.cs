// Stand-in for Unity (absent here): ShadowCastingMode.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
