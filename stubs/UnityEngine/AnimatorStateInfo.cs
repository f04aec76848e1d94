// Stand-in for Unity (absent here): AnimatorStateInfo, a snapshot of a layer's current or next state.
namespace UnityEngine
{
    public partial struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public int nameHash => fullPathHash;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public float speedMultiplier { get; internal set; }
    }
}
