// Stand-in for Unity (absent here): ImageConversion.LoadImage, which reads a PNG's size from its header (pixels are not decoded).
namespace UnityEngine
{
    public static partial class ImageConversion
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24) return false;
            // Non-PNG data such as a JPEG is rejected here, while Unity's LoadImage also accepts
            // JPEG.
            for (int i = 0; i < PngSignature.Length; i++) if (data[i] != PngSignature[i]) return false;
            if (data[12] != (byte)'I' || data[13] != (byte)'H' || data[14] != (byte)'D' || data[15] != (byte)'R') return false;
            int width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            if (width <= 0 || height <= 0) return false;
            tex.Reinitialize(width, height);
            if (markNonReadable) tex.MarkNonReadable();
            return true;
        }
    }
}
