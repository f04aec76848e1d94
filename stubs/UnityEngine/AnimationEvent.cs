// Stand-in for Unity (absent here): AnimationEvent holding its time, function and argument.
namespace UnityEngine
{
    public partial class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
    }
}
