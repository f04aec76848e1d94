// Stand-in for Unity (absent here): TrailRenderer holding its trail settings (Clear drops the recorded points; none are recorded).
namespace UnityEngine
{
    public partial class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Gradient colorGradient { get; set; } = new Gradient();
        public int positionCount { get; private set; }

        public void Clear() => positionCount = 0;
    }
}
