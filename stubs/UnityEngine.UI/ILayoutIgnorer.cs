// Stand-in for Unity (absent here): ILayoutIgnorer.
namespace UnityEngine.UI
{
    public partial interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }
}
