// Stand-in for Unity (absent here): Shadow effect holding its colour and distance.
namespace UnityEngine.UI
{
    public partial class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
}
