// Stand-in for Unity (absent here): ParticleSystemStopBehavior.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
}
