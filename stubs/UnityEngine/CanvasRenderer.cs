// Stand-in for Unity (absent here): CanvasRenderer holding the alpha and colour a graphic draws with.
namespace UnityEngine
{
    public partial class CanvasRenderer : Component
    {
        private Color color = Color.white;

        public void SetAlpha(float alpha) => color = new Color(color.r, color.g, color.b, alpha);
        public float GetAlpha() => color.a;
        public void SetColor(Color value) => color = value;
        public Color GetColor() => color;
    }
}
