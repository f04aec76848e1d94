// Stand-in for Unity post-processing (absent here): TonemapperParameter and the Tonemapper values.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum Tonemapper { None, Neutral, ACES, Custom }

    public sealed partial class TonemapperParameter : ParameterOverride<Tonemapper> { }
}
