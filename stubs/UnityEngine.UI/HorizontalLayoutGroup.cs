// Stand-in for Unity (absent here): HorizontalLayoutGroup, children left to right.
namespace UnityEngine.UI
{
    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int Axis => 0;
    }
}
