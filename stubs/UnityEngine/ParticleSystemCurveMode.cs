// Stand-in for Unity (absent here): ParticleSystemCurveMode.
namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
}
