// Stand-in for Unity (absent here): ParentConstraint.SetSource, replacing one source (used by RoR2's ParentConstraintSwitcher).
namespace UnityEngine.Animations
{
    public sealed partial class ParentConstraint
    {
        public void SetSource(int index, ConstraintSource source) => sources[index] = source;
    }
}
