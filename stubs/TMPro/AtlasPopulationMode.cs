// Stand-in for TextMeshPro (absent here): AtlasPopulationMode.
namespace TMPro
{
    public enum AtlasPopulationMode { Static, Dynamic, DynamicOS }
}
