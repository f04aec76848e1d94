// Stand-in for Unity (absent here): GlyphRenderMode.
namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SMOOTH_HINTED = 4121, SMOOTH = 4117, RASTER_HINTED = 4169, RASTER = 4165, SDF = 4118, SDF8 = 8214, SDF16 = 16406, SDF32 = 32790, SDFAA_HINTED = 4137, SDFAA = 4133 }
}
