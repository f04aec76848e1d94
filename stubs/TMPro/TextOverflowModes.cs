// Stand-in for TextMeshPro (absent here): TextOverflowModes.
namespace TMPro
{
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }
}
