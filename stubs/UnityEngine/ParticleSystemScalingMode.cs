// Stand-in for Unity (absent here): ParticleSystemScalingMode.
namespace UnityEngine
{
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
}
