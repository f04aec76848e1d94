// Stand-in for Unity (absent here): AnimationClip holding its name, length, frame rate and events.
namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }
}
