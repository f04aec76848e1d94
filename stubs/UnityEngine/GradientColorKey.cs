// Stand-in for Unity (absent here): GradientColorKey, a colour key of a Gradient.
namespace UnityEngine
{
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }
}
