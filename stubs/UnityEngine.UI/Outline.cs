// Stand-in for Unity (absent here): Outline effect (a Shadow drawn on four sides).
namespace UnityEngine.UI
{
    public partial class Outline : Shadow { }
}
