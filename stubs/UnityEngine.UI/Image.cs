// Stand-in for Unity (absent here): Image holding its sprite and fill settings.
namespace UnityEngine.UI
{
    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        private Sprite overrideValue;
        private float fill = 1f;

        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => overrideValue ? overrideValue : sprite; set => overrideValue = value; }
        public Type type { get; set; } = Type.Simple;
        public bool fillCenter { get; set; } = true;
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        /// <summary>
        /// With no sprite this gives null; Unity falls back to a white texture instead.
        /// </summary>
        public override Texture mainTexture => overrideSprite ? overrideSprite.texture : null;
    }
}
