// Stand-in for Unity (absent here): Texture2D with a real pixel buffer (row by row from the bottom), no upload.
namespace UnityEngine
{
    public partial class Texture2D : Texture
    {
        private Color[] pixels;
        private readonly bool mipChain;
        private static Texture2D white, black, gray;

        private Texture2D() : this(0, 0, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The linear argument is ignored here, whereas Unity uses it to mark the texture's data as
        /// linear rather than sRGB colour.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            this.mipChain = mipChain;
            Reinitialize(width, height);
        }

        public TextureFormat format { get; private set; }
        public bool isReadable { get; private set; } = true;
        public override int mipmapCount
        {
            get
            {
                if (!mipChain) return 1;
                int count = 1;
                for (int size = Mathf.Max(width, height); size > 1; size /= 2) count++;
                return count;
            }
        }

        public static Texture2D whiteTexture => white ? white : white = Filled("UnityWhite", new Color(1f, 1f, 1f, 1f));
        public static Texture2D blackTexture => black ? black : black = Filled("UnityBlack", new Color(0f, 0f, 0f, 1f));
        public static Texture2D grayTexture => gray ? gray : gray = Filled("UnityGrey", new Color(0.5f, 0.5f, 0.5f, 1f));

        private static Texture2D Filled(string name, Color color)
        {
            var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
            for (int i = 0; i < texture.pixels.Length; i++) texture.pixels[i] = color;
            return texture;
        }

        internal void Reinitialize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        private int Index(int x, int y) => Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1);

        /// <summary>
        /// A colour array of any length is copied only up to the shorter of the two lengths here,
        /// whereas Unity throws when the array is smaller than the texture.
        /// </summary>
        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i];
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i];
        }

        /// <summary>
        /// The updateMipmaps argument is ignored and nothing is uploaded here; only the readable
        /// flag can change, unlike Unity, which sends the pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) isReadable = false;
        }

        internal void MarkNonReadable() => isReadable = false;
    }
}
