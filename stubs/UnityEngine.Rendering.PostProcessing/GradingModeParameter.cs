// Stand-in for Unity post-processing (absent here): GradingModeParameter and the GradingMode values.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum GradingMode { LowDefinitionRange, HighDefinitionRange, External }

    public sealed partial class GradingModeParameter : ParameterOverride<GradingMode> { }
}
