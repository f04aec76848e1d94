// Stand-in for TextMeshPro (absent here): TMP_FontAsset holding its face, atlas settings, character table and fallbacks; a dynamic asset adds characters that its font file maps.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;

namespace TMPro
{
    public partial class TMP_FontAsset : TMP_Asset
    {
        private FontFile file;

        public FaceInfo faceInfo { get; set; }
        public AtlasPopulationMode atlasPopulationMode { get; set; } = AtlasPopulationMode.Static;
        public int atlasWidth { get; set; }
        public int atlasHeight { get; set; }
        public Texture2D[] atlasTextures { get; set; } = new Texture2D[0];
        public Texture2D atlasTexture => atlasTextures != null && atlasTextures.Length > 0 ? atlasTextures[0] : null;
        public List<TMP_Character> characterTable { get; set; } = new List<TMP_Character>();
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new List<TMP_FontAsset>();

        // Null when the font's file is missing or is not a TrueType/OpenType font.
        public static TMP_FontAsset CreateFontAsset(Font font, int samplingPointSize, int atlasPadding, GlyphRenderMode renderMode, int atlasWidth, int atlasHeight,
            AtlasPopulationMode atlasPopulationMode = AtlasPopulationMode.Dynamic, bool enableMultiAtlasSupport = true)
        {
            var file = font ? FontFile.Read(font.path) : null;
            if (file == null) return null;
            // The renderMode, atlasPadding and enableMultiAtlasSupport arguments are ignored, and
            // faceInfo gets only the names and point size. TextMeshPro reads line metrics such as
            // ascent and line height from the font, and picks the shader by render mode.
            var atlas = new Texture2D(atlasWidth, atlasHeight, TextureFormat.Alpha8, false) { name = file.familyName + " Atlas" };
            var asset = new TMP_FontAsset
            {
                file = file,
                faceInfo = new FaceInfo { familyName = file.familyName, styleName = file.styleName, pointSize = samplingPointSize },
                atlasPopulationMode = atlasPopulationMode,
                atlasWidth = atlasWidth,
                atlasHeight = atlasHeight,
                atlasTextures = new[] { atlas },
                material = new Material(ShaderUtilities.ShaderRef_MobileSDF) { name = file.familyName + " Atlas Material" },
            };
            asset.material.SetTexture(ShaderUtilities.ID_MainTex, atlas);
            return asset;
        }

        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            foreach (var entry in characterTable) if (entry.unicode == character) return true;
            if (tryAddCharacter && atlasPopulationMode == AtlasPopulationMode.Dynamic && file != null && file.glyphs.TryGetValue(character, out uint glyph))
            {
                characterTable.Add(new TMP_Character { unicode = character, glyphIndex = glyph });
                return true;
            }
            if (searchFallbacks && fallbackFontAssetTable != null)
                foreach (var fallback in fallbackFontAssetTable)
                    if (fallback && fallback != this && fallback.HasCharacter(character, false, tryAddCharacter)) return true;
            return false;
        }
    }
}
