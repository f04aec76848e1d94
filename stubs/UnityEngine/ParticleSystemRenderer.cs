// Stand-in for Unity (absent here): ParticleSystemRenderer holding its render settings.
namespace UnityEngine
{
    public partial class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public float maxParticleSize { get; set; } = 0.5f;
    }
}
