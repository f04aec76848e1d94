// Stand-in for TextMeshPro (absent here): TMP_Character, one character entry of a font asset.
namespace TMPro
{
    public partial class TMP_Character
    {
        public uint unicode { get; set; }
        public uint glyphIndex { get; set; }
    }
}
