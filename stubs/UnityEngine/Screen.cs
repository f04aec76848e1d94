// Stand-in for Unity (absent here): Screen, a fixed 1920x1080 display.
namespace UnityEngine
{
    public static partial class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
