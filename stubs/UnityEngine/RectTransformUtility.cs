// Stand-in for Unity (absent here): RectTransformUtility; with no camera a world point is already a screen point.
namespace UnityEngine
{
    public static partial class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            Vector3 screen = cam ? cam.WorldToScreenPoint(worldPoint) : worldPoint;
            return new Vector2(screen.x, screen.y);
        }
    }
}
