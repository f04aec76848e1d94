// Stand-in for Unity post-processing (absent here): ChromaticAberration settings.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed partial class ChromaticAberration : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
    }
}
