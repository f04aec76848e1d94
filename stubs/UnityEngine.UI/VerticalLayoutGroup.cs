// Stand-in for Unity (absent here): VerticalLayoutGroup, children top to bottom.
namespace UnityEngine.UI
{
    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int Axis => 1;
    }
}
