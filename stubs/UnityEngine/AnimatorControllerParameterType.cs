// Stand-in for Unity (absent here): AnimatorControllerParameterType.
namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
}
