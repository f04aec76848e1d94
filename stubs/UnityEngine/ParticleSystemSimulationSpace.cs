// Stand-in for Unity (absent here): ParticleSystemSimulationSpace.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
}
