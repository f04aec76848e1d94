// Stand-in for Unity post-processing (absent here): FloatParameter (blends linearly).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed partial class FloatParameter : ParameterOverride<float>
    {
        public override void Interp(float from, float to, float t) => value = from + (to - from) * t;
    }
}
