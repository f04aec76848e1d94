// Stand-in for HG (absent here): the HG.Reflection namespace that src/ imports; its attribute marks nothing here.
namespace HG.Reflection
{
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true)]
    public partial class SearchableAttribute : System.Attribute
    {
    }
}
