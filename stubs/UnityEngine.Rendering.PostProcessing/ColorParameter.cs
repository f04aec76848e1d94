// Stand-in for Unity post-processing (absent here): ColorParameter (blends linearly).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed partial class ColorParameter : ParameterOverride<Color>
    {
        public override void Interp(Color from, Color to, float t) =>
            value = new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
    }
}
