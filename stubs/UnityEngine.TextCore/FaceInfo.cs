// Stand-in for Unity (absent here): TextCore FaceInfo, the names and sizes of a font face.
namespace UnityEngine.TextCore
{
    public partial struct FaceInfo
    {
        public string familyName { get; set; }
        public string styleName { get; set; }
        public float pointSize { get; set; }
    }
}
