// Stand-in for Unity (absent here): Font made from a font file path (kept so a TMP font asset can read the file).
namespace UnityEngine
{
    public partial class Font : Object
    {
        internal readonly string path;

        public Font() { }
        public Font(string name) { this.name = name; path = name; }
    }
}
