// Stand-in for Unity (absent here): AnimationEvent holding its time, function and argument.
namespace UnityEngine
{
    public partial class AnimationEvent
    {
        public float time { get; set; }
    }
}
