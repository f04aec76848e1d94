// Stand-in for Unity post-processing (absent here): BoolParameter.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed partial class BoolParameter : ParameterOverride<bool> { }
}
