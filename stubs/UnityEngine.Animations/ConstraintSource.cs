// Stand-in for Unity (absent here): ConstraintSource, a source transform and its weight.
namespace UnityEngine.Animations
{
    public partial struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }
}
