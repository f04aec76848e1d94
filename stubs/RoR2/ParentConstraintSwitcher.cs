// Stand-in for RoR2 (absent here): ParentConstraintSwitcher, which makes one source of each of its parent constraints the active one.
using UnityEngine;
using UnityEngine.Animations;

namespace RoR2
{
    public partial class ParentConstraintSwitcher : MonoBehaviour
    {
        public ParentConstraint[] constraintArray = new ParentConstraint[0];
        public int currentSourceIndex;

        public void SwitchSourceConstraint(int sourceIndex)
        {
            currentSourceIndex = sourceIndex;
            foreach (ParentConstraint constraint in constraintArray)
            {
                if (!constraint) continue;
                for (int i = 0; i < constraint.sourceCount; i++)
                {
                    ConstraintSource source = constraint.GetSource(i);
                    source.weight = i == sourceIndex ? 1f : 0f;
                    constraint.SetSource(i, source);
                }
            }
        }
    }
}
