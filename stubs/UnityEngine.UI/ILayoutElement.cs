// Stand-in for Unity (absent here): ILayoutElement, the sizes a layout reads from a component.
namespace UnityEngine.UI
{
    public partial interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
}
