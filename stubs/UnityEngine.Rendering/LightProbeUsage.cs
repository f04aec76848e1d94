// Stand-in for Unity (absent here): LightProbeUsage.
namespace UnityEngine.Rendering
{
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume = 2, CustomProvided = 4 }
}
