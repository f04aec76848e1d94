// Stand-in for Unity (absent here): RectOffset (left, right, top, bottom).
namespace UnityEngine
{
    public partial class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}
