// Stand-in for Unity (absent here): RawImage holding its texture and uv rect.
namespace UnityEngine.UI
{
    public partial class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture => texture;
    }
}
