// Stand-in for Unity post-processing (absent here): ColorGrading settings (the parameters the mod reads and writes; the channel mixer is the identity by default).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed partial class ColorGrading : PostProcessEffectSettings
    {
        /// <summary>
        /// Unity's ColorGrading has further parameters, such as tint and hueShift, that this stub's
        /// parameters and GetSettings never see.
        /// </summary>
        public GradingModeParameter gradingMode = new GradingModeParameter { value = GradingMode.HighDefinitionRange };
        public TonemapperParameter tonemapper = new TonemapperParameter { value = Tonemapper.None };
        public FloatParameter postExposure = new FloatParameter { value = 0f };
        public FloatParameter temperature = new FloatParameter { value = 0f };
        public ColorParameter colorFilter = new ColorParameter { value = Color.white };
        public FloatParameter saturation = new FloatParameter { value = 0f };
        public FloatParameter contrast = new FloatParameter { value = 0f };
        public FloatParameter mixerRedOutRedIn = new FloatParameter { value = 100f };
        public FloatParameter mixerRedOutGreenIn = new FloatParameter { value = 0f };
        public FloatParameter mixerRedOutBlueIn = new FloatParameter { value = 0f };
        public FloatParameter mixerGreenOutRedIn = new FloatParameter { value = 0f };
        public FloatParameter mixerGreenOutGreenIn = new FloatParameter { value = 100f };
        public FloatParameter mixerGreenOutBlueIn = new FloatParameter { value = 0f };
        public FloatParameter mixerBlueOutRedIn = new FloatParameter { value = 0f };
        public FloatParameter mixerBlueOutGreenIn = new FloatParameter { value = 0f };
        public FloatParameter mixerBlueOutBlueIn = new FloatParameter { value = 100f };
    }
}
