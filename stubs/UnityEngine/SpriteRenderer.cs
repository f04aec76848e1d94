// Stand-in for Unity (absent here): SpriteRenderer holding its sprite and colour; local bounds are the sprite's.
namespace UnityEngine
{
    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        public override Bounds localBounds => sprite ? sprite.bounds : base.localBounds;
    }
}
