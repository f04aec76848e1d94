// Stand-in for Unity post-processing (absent here): Vignette settings.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed partial class Vignette : PostProcessEffectSettings
    {
        /// <summary>
        /// Unity's Vignette also has mode, center and roundness.
        /// </summary>
        public ColorParameter color = new ColorParameter { value = new Color(0f, 0f, 0f, 1f) };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter smoothness = new FloatParameter { value = 0.2f };
    }
}
